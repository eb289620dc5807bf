using Ozeki.Media.Session;

namespace Ozeki.Media.Codec
{
    /// <summary>
    /// Creates one kind of codec and its SDP description.
    /// </summary>
    public interface ICodecFactory
    {
        ICodec CreateCodec();

        /// <summary>
        /// Creates the codec for the given SDP format parameters, or null when they are not
        /// supported.
        /// </summary>
        ICodec CreateCodec(string fmtpString);

        CodecDescription CreateDescription();
        MediaType GetMediaType();
        string GetFmtpValue();
    }
}
