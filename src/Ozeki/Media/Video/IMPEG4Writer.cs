/*
 * Declares a disposable writer that takes audio, video or both formats through Init overloads and
 * raw byte buffers for each stream.
 */
using System;


namespace Ozeki.Media.Video
{
    interface IMPEG4Writer : IDisposable
    {
        void Init(AudioInfo audioInfo);
        void Init(VideoInfo videoInfo);
        void Init(AudioInfo audioInfo, VideoInfo videoInfo);
        void WriteAudioData(byte[] data);
        void WriteVideoData(byte[] data);
    }
}
