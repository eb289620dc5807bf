/*
 * Produces GSM codecs and describes them as payload type 3 at 8000 Hz mono. It ignores any fmtp
 * string it is given, advertises none, and reports a default packetization time of 20 ms.
 */
using Ozeki.Common;
using Ozeki.Media.Session;

namespace Ozeki.Media.Codec.GSM
{
    internal class CodecFactoryGSM : ICodecFactory
    {
        public ICodec CreateCodec() {
            return new CodecGSM();
        }

        public ICodec CreateCodec(string fmtpString) {
            return CreateCodec();
        }

        public CodecDescription CreateDescription() {
            return new CodecDescription(3, "GSM", 8000, 1, GetMediaType(), 0, 0, null, null);
        }

        public MediaType GetMediaType() {
            return MediaType.Audio;
        }

        public string GetFmtpValue() {
            return null;
        }

        public int DefaultPacketizationTime() {
            return 20;
        }
    }
}
