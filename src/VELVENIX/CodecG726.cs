using Ozeki.IPPWrapper;
using System;
using System.Threading;

namespace VELVENIX
{
    public class CodecG726 : IDisposable
    {
        #region Private variables

        /// <summary>
        /// Fixed by the bitrate in the constructor to bitrate / 800 bytes, e.g. 16000 / 800 = 20.
        /// Decode uses it as the input chunk size.
        /// </summary>
        int bitrate = 0;
        int frameSize = 0;
        IntPtr instance;
        object encSync;
        object decSync;
        int disposed = 0;

        #endregion

        #region Public interface

        /// <summary>
        /// Initializes a new instance of G726
        /// </summary>
        /// <param name="bitrate">bitrate in bit/sec.
        /// G726 provides different encoding options as a function of bit rate:
        /// 16 kbit/s, 24 kbit/s, 32 kbit/s, 40 kbit/s  
        /// </param>
        public CodecG726(int bitrate)
        {
            // Only 16000, 24000, 32000 and 40000 bit/s are accepted. Any other value throws before
            // a native codec is created.
            this.bitrate = bitrate;

            switch (bitrate)
            {
                case 16000:
                case 24000:
                case 32000:
                case 40000:

                    if (NativeAPI.CreateG726(out instance, bitrate) != 0)
                        throw new Exception("G726 codec initialization has failed");

                    switch (bitrate)
                    {
                        case 16000: frameSize = 20; break;
                        case 24000: frameSize = 30; break;
                        case 32000: frameSize = 40; break;
                        case 40000: frameSize = 50; break;
                    }

                    // Encoding and decoding have separate locks. One encode and one decode can run
                    // at the same time, but calls of the same kind are serialised.
                    encSync = new object();
                    decSync = new object();

                    break;

                default:
                    throw new Exception("CodecG726: Not supported bitrate");
            }
        }

        ~CodecG726()
        {
            Dispose(false);
        }

        /// <summary>
        /// Encodes an 8 kHz G.711 A-law encoded sound packet to G.726 format
        /// </summary>
        /// <param name="data">data to encode which is a 8 kHz G.711 A-law encoded sound packet</param>
        public byte[] Encode(byte[] data)
        {
            // Only 320-byte packets are encoded; any other length returns null. Each packet is
            // encoded as two 160-byte halves.
            if (data.Length != 320)
                return null;

            var arrays = VELVENIXCommon.Codec.ArrayUtil.Split(data, 160);

            var result = new System.Collections.Generic.List<byte[]>();

            foreach (var array in arrays)
            {
                var enc = InternalEncode(array);

                // A half that fails to encode is dropped without notice, so the result can be
                // shorter than expected or empty.
                if (enc != null)
                    result.Add(enc);
            }

            return VELVENIXCommon.Codec.ArrayUtil.Aggregate(result);
        }

        /// <summary>
        /// Decodes a G.726 encoded sound packet to 8 kHz G.711 A-law format
        /// </summary>
        /// <param name="data">data to decode which is a G.726 encoded sound packet</param>
        public byte[] Decode(byte[] data)
        {
            // Input is cut into frameSize-byte pieces. Pieces that fail to decode are skipped, not
            // reported.
            var arrays = VELVENIXCommon.Codec.ArrayUtil.Split(data, frameSize);

            var result = new System.Collections.Generic.List<byte[]>();

            foreach (var array in arrays)
            {
                var dec = InternalDecode(array);

                if (dec != null)
                    result.Add(dec);
            }

            return VELVENIXCommon.Codec.ArrayUtil.Aggregate(result);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // Interlocked exchange releases the native codec only once, even if Dispose and the
            // finalizer both run or Dispose is called again.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
                return;

            NativeAPI.ReleaseSpeechCodec(instance);
        }

        #endregion

        #region Private interface

        private byte[] InternalEncode(byte[] data)
        {
            lock (encSync)
            {
                IntPtr outBuffPtr;
                int outBuffSize;

                if (NativeAPI.SpeechCodecEncode(instance, data, data.Length, out outBuffPtr, out outBuffSize) == 0)
                {
                    // The native output is copied into a managed array while the lock is still
                    // held.
                    byte[] retVal = new byte[outBuffSize];
                    System.Runtime.InteropServices.Marshal.Copy(outBuffPtr, retVal, 0, outBuffSize);

                    return retVal;
                }
                else
                    return null;
            }
        }

        private byte[] InternalDecode(byte[] data)
        {
            lock (decSync)
            {
                IntPtr outBuffPtr;
                int outBuffSize;

                if (NativeAPI.SpeechCodecDecode(instance, data, data.Length, out outBuffPtr, out outBuffSize) == 0)
                {
                    byte[] retVal = new byte[outBuffSize];
                    System.Runtime.InteropServices.Marshal.Copy(outBuffPtr, retVal, 0, outBuffSize);

                    return retVal;
                }
                else
                    return null;
            }
        }

        #endregion

        /// <summary>
        /// Converts between signed and unsigned G711 PCMA data
        /// </summary>
        /// <param name="data">Signed / Unsigned G711 PCMA data</param>
        /// <returns>Unsigned / Signed G711 PCMA data</returns>
        public static byte[] ConvertSignedUnsigned(byte[] data)
        {
            byte[] retVal = new byte[data.Length];

            // Subtracting 128 wraps in the byte cast, e.g. 0 becomes 128 and 200 becomes 72.
            // Applying it twice returns the original data.
            for (int i = 0; i < data.Length; ++i)
                retVal[i] = (byte)(data[i] - 128);

            return retVal;
        }
    }
}
