/*
 * Category of media content, from audio and video to text and messages, with Unknown as 0.
 */
namespace Ozeki.Media
{
    public enum MediaType
    {
        Unknown = 0,
        Audio = 1,
        Video = 2,
        Application = 3,
        Data = 4,
        Control = 5,
        Text = 6,
        Message = 7
    }
}
