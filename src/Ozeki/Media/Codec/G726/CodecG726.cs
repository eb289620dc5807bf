/*
 * Wraps a native G.726 codec and picks its per-rate settings from the bitrate given at
 * construction. Only 16000, 24000, 32000 and 40000 bps are accepted, and each maps to an encoding
 * name such as "G726-32", a decoder frame size and a matching payload type. Any other rate throws
 * before a native instance is created. Encoding always takes 160-byte input blocks, while the
 * decoder block size grows by 10 bytes with each 8000 bps step.
 */
using System;
using Ozeki.Common;
using Ozeki.Common.Exceptions;
using Ozeki.IPPWrapper;

namespace Ozeki.Media.Codec.G726
{
    public class CodecG726:IPPCodecBase
    {
        private int bitrate;
        private int frameSize;
        private string encodingName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bitrate"></param>
        public CodecG726(int bitrate) {
            this.bitrate = bitrate;
            Bitrate = bitrate;
            // Example: 24000 passes the outer switch, creates the native codec, and the inner
            // switch then sets "G726-24" and a 30-byte decoder frame; 12000 goes straight to the
            // default case and throws.
            switch (bitrate) {
                case 16000:
                case 24000:
                case 32000:
                case 40000:
                    int status = NativeAPI.CreateG726(out instance, bitrate);
                    // A nonzero native status aborts construction, so the name and frame size are
                    // set only after a successful create.
                    if (status != 0) {
                        throw new VoIPException(ExceptionType.CodecError , "G726 codec initialization has failed.");
                    }
                    switch (bitrate) {
                        case 16000:
                            encodingName = "G726-16";
                            frameSize = 20;
                            break;
                        case 24000:
                            encodingName = "G726-24";
                            frameSize = 30;
                            break;
                        case 32000:
                            encodingName = "G726-32";
                            frameSize = 40;
                            break;
                        case 40000:
                            encodingName = "G726-40";
                            frameSize = 50;
                            break;
                    }
                    break;
                default:
                    throw new Exception("CodecG726: Not supported bitrate");
            }
        }

        #region Public Properties
        protected override int EncoderDataSize {
            get { return 160; }
        }

        /// <summary>
        /// Set by the constructor to 20, 30, 40 or 50 bytes for 16, 24, 32 and 40 kbps.
        /// </summary>
        protected override int DecoderDataSize {
            get { return frameSize; }
        }

        public override string Description {
            get { return EncodingName; }
        }

        public override CodecPayloadType PayloadType {
            get {
                switch (bitrate) {
                    case 16000:
                        return CodecPayloadType.G726_16;
    
                    case 24000:
                        return CodecPayloadType.G726_24;
                    
                    case 32000:
                        return CodecPayloadType.G726_32;

                    case 40000:
                        return CodecPayloadType.G726_40;

                    default:
                        return CodecPayloadType.Dynamic;
                }
            }
        }

        public override string EncodingName {
            get { return encodingName; }
        }
         
         #endregion
    }
}
