/*
 * A media component that can be started and stopped.
 */
namespace Ozeki.Media {
    public interface IMediaControl
    {
        void Start();
        void Stop();
    }
}
