using System;

namespace Ozeki.Media.Video
{
    /// <summary>
    /// Encodes uncompressed video frames into a codec's format; null while there is nothing to
    /// give yet.
    /// </summary>
    public interface IVideoEncoder : IDisposable
    {
        VideoData Encode(VideoData data);
    }

    /// <summary>
    /// Decodes a codec's video frames into uncompressed frames.
    /// </summary>
    public interface IVideoDecoder : IDisposable
    {
        VideoData Decode(VideoData data);
    }
}
