/*
 * Wraps a native G.729 codec at a fixed 8000 bps in the shared IPP codec base, with 160-byte
 * encoder blocks and 10-byte decoder blocks. Construction throws a VoIPException on a nonzero
 * native status. The codec advertises "annexb=no" as its fmtp, matching its factory.
 */
using Ozeki.Common;
using Ozeki.Common.Exceptions;
using Ozeki.IPPWrapper;

namespace Ozeki.Media.Codec.G729
{
    /// <summary>
    /// G.729 (bitrate = 8kbps)
    /// </summary>
    public class CodecG729 : IPPCodecBase
    {
        #region Init

        /// <summary>
        /// Constructor
        /// </summary>
        public CodecG729() {
            Bitrate = 8000;
            int status = NativeAPI.CreateG729(out instance);
            if (status != 0) {
                throw new VoIPException(ExceptionType.CodecError, "G729 codec initialization has failed.");
            }
        }

        #endregion

        #region Public Properties
        protected override int EncoderDataSize {
            get { return 160; }
        }

        protected override int DecoderDataSize {
            get { return 10; }
        }

        public override string Description {
            get { return "G729"; }
        }

        public override CodecPayloadType PayloadType {
            get { return CodecPayloadType.G729; }
        }

        public override string EncodingName {
            get { return "G729"; }
        }

        /// <summary>
        /// string.Format with no arguments returns the literal unchanged.
        /// </summary>
        public override string GetFmtp() {
            return string.Format("annexb=no");
        }
        #endregion
    }
}
