/*
 * Creates iLBC codecs in a mode set at construction or parsed from an fmtp string. It describes
 * them as payload type 98 at 8000 Hz mono with a "mode=" fmtp.
 */
using Ozeki.Media.Session;

namespace Ozeki.Media.Codec.iLBC
{
    internal class CodecFactoryiLBC : ICodecFactory
    {
        private int _mode;

        public CodecFactoryiLBC(int mode) {
            _mode = mode;
        }

        public ICodec CreateCodec() {
            return new CodeciLBC(_mode);
        }

        public ICodec CreateCodec(string fmtpString) {
            var newMode = ParseFmtpString(fmtpString);
            // Only modes 20 and 30 yield a codec; a missing or unparsable mode parses to 0 and
            // gives null.
            if (newMode == 20 || newMode == 30) {
                return new CodeciLBC(newMode);
            }
            return null;
        }

        public CodecDescription CreateDescription() {
            return new CodecDescription(98, "iLBC", 8000, 1, GetMediaType(), 0, 0, null, null);
        }

        public MediaType GetMediaType() {
            return MediaType.Audio;
        }

        public string GetFmtpValue() {
            return string.Format("mode=" + _mode);
        }

        /// <summary>
        /// Needs the exact form "mode=N": "mode=30" gives 30, while "mode = 30" fails the key check
        /// and "mode=30;x=1" fails the integer parse, so both give 0.
        /// </summary>
        public static int ParseFmtpString(string fmtpString) {
            int mode = 0;
            var split = fmtpString.Split('=');
            if (split.Length < 2) {
                return mode;
            }
            if (split[0] == "mode") {
                int.TryParse(split[1], out mode);
            }
            return mode;
        }
    }
}
