/*
 * Wraps a native G.728 codec at a fixed 16000 bps in the shared IPP codec base, reporting 160-byte
 * encoder blocks and 20-byte decoder blocks to it. The constructor throws a VoIPException if the
 * native create call returns a nonzero status.
 */
using Ozeki.Common;
using Ozeki.Common.Exceptions;
using Ozeki.IPPWrapper;

namespace Ozeki.Media.Codec.G728
{
    /// <summary>
    /// G.728 (bitrate = 16kbps)
    /// </summary>
    public class CodecG728 : IPPCodecBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CodecG728() {
            Bitrate = 16000;
            int status = NativeAPI.CreateG728(out instance);
            if (status != 0) {
                throw new VoIPException(ExceptionType.CodecError, "G728 codec initialization has failed.");
            }
        }

        #region Public Properties
        protected override int EncoderDataSize {
            get { return 160; }
        }

        protected override int DecoderDataSize {
            get { return 20; }
        }

        public override string Description {
            get { return "G728"; }
        }

        public override CodecPayloadType PayloadType {
            get { return CodecPayloadType.G728; }
        }

        public override string EncodingName {
            get { return "G728"; }
        }
        #endregion
    }
}
