/*
 * Builds L16 audio codecs and their session description from a sample rate and channel count fixed
 * at construction; both factory methods return a new CodecL16 with those values, any fmtp string
 * is ignored, and no fmtp value is offered.
 */
using Ozeki.Common;
using Ozeki.Media.Session;

namespace Ozeki.Media.Codec
{
    internal class CodecFactoryL16 : ICodecFactory
    {
        private int _sampleRate;

        private int _channels;



        public CodecFactoryL16(int sampleRate, int channels) {
            _sampleRate = sampleRate;

            _channels = channels;
        }

        public ICodec CreateCodec() {
            return new L16.CodecL16(_sampleRate, _channels);
        }

        public ICodec CreateCodec(string fmtpString) {
            return CreateCodec();
        }

        public CodecDescription CreateDescription() {
            return new CodecDescription(103, "L16", _sampleRate, _channels, GetMediaType(), 16, 20, "1", null);
        }

        public MediaType GetMediaType() {
            return MediaType.Audio;
        }

        public string GetFmtpValue() {
            return null;
        }
    }
}
