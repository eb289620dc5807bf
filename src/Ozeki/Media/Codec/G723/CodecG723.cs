/*
 * Wraps a native G.723 codec handle in the shared IPP codec base, always running at 6300 bps
 * because the constructor replaces whatever bitrate it is given. Construction fails with a
 * VoIPException when the native create call reports a nonzero status. Decoding runs under the
 * base's decoder lock and returns null for payloads shorter than four bytes.
 */
using Ozeki.Common;
using Ozeki.Common.Exceptions;
using Ozeki.IPPWrapper;

namespace Ozeki.Media.Codec.G723
{
    /// <summary>
    /// G.723 (bitrate = 6.3kbps)
    /// </summary>
    public class CodecG723:IPPCodecBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CodecG723(int bitrate) {
            bitrate = 6300;
            int status = NativeAPI.CreateG723(out instance, bitrate);
            // A nonzero status means no usable native instance exists, so construction stops here.
            if (status != 0) {
                throw new VoIPException(ExceptionType.CodecError , "G723 codec initialization has failed.");
            }
            Bitrate = bitrate;
        }

        protected override int EncoderDataSize {
            get { return 480; }
        }

        protected override int DecoderDataSize {
            get { return 10;}
        }

        public override byte[] Decode(byte[] data) {
            if (data.Length < 4) {
                return null;
            }
            lock (decSync) {
                return InternalDecode(data);
            }
        }

        public override string Description {
            get { return "G723"; }
        }

        public override CodecPayloadType PayloadType {
            get { return CodecPayloadType.G723; }
        }

        public override string EncodingName {
            get { return "G723"; }
        }

        public override int PacketizationTime {
            get { return 30; }
        }
    }
}
