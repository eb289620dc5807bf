/*
 * Produces G.729 codecs and describes them as payload type 18 at 8000 Hz mono. Any fmtp string
 * passed in is ignored, and the advertised fmtp is always "annexb=no", the same value
 * CodecG729.GetFmtp returns.
 */
using Ozeki.Common;
using Ozeki.Media.Session;

namespace Ozeki.Media.Codec.G729
{
    internal class CodecFactoryG729 : ICodecFactory
    {
        public ICodec CreateCodec() {
            return new CodecG729();
        }

        public ICodec CreateCodec(string fmtpString) {
            return CreateCodec();
        }

        public CodecDescription CreateDescription() {
            return new CodecDescription(18, "G729", 8000, 1, GetMediaType(), 0, 0, null, null);
        }

        public MediaType GetMediaType() {
            return MediaType.Audio;
        }

        public string GetFmtpValue() {
            return string.Format("annexb=no");
        }
         
        public int DefaultPacketizationTime() {
            return 20;
        }
    }
}
