/*
 * Wraps a native GSM codec at 13000 bps in the shared IPP codec base, taking 320-byte encoder
 * blocks and 33-byte decoder blocks. Encoding goes through the base encoder and then overwrites
 * the high four bits of the first output byte with a fixed marker. Null results are passed on
 * untouched.
 */
using Ozeki.IPPWrapper;
using Ozeki.Common;
using Ozeki.Common.Exceptions;

namespace Ozeki.Media.Codec.GSM
{
    public class CodecGSM : IPPCodecBase
    {
        private const byte MAGIC_BITS = 0xD;

        #region Init

        /// <summary>
        /// Constructor
        /// </summary>
        public CodecGSM() {
            Bitrate = 13000;
            int status = NativeAPI.CreateGSM(out instance);
            if (status != 0) {
                throw new VoIPException(ExceptionType.CodecError, "GSM codec initialization has failed.");
            }
        }

        #endregion

        #region Properties

        protected override int EncoderDataSize {
            get { return 320; }
        }

        protected override int DecoderDataSize {
            get { return 33; }
        }

        public override string Description {
            get { return "GSM"; }
        }

        public override CodecPayloadType PayloadType {
            get { return CodecPayloadType.GSM; }
        }

        public override string EncodingName {
            get { return "GSM"; }
        }
        #endregion

        #region Encoding
        protected override byte[] InternalEncode(byte[] data) {
            byte[] ret = base.InternalEncode(data);
            // A null result is returned before marking, since it has no first byte to change.
            if (ret == null) {
                return null;
            }
            AddMagicBits(ret);
            return ret;
        }

        /// <summary>
        /// Keeps the low nibble and puts MAGIC_BITS in the high nibble; for example, a first byte
        /// of 0x3A becomes 0xDA.
        /// </summary>
        private void AddMagicBits(byte[] encodedData) {
            int lowBits = encodedData[0] & 0xF;
            int markedBits = lowBits | (MAGIC_BITS << 4);
            encodedData[0] = (byte)markedBits;
        }

        private void RemoveMagicBits(byte[] encodedData) {
            int lowBits = encodedData[0] & 0xF;
            encodedData[0] = (byte)lowBits;
        }

        #endregion
    }
}
