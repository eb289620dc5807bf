/*
 * Lets subclasses supply the frame sizes and the codec identity while it runs the native speech
 * codec behind the handle in instance. Encode and Decode split their input with the frame size for
 * their direction and code each piece natively. A frame whose native call returns nonzero is
 * dropped, so the output can be shorter than the input suggests. Encoding and decoding take
 * separate locks. Dispose and the finalizer both go through Dispose(bool).
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Ozeki.IPPWrapper;
using VELVENIXCommon.Codec;

namespace Ozeki.Media.Codec
{
    /// <summary>
    /// Base of the speech codecs of the native codec layer: the input is cut into the codec's
    /// frames, each frame goes through the native codec, and the results are joined. The native
    /// codec is released once.
    /// </summary>
    public abstract class IPPCodecBase : ICodec
    {
        /// <summary>
        /// This is the native codec handle that Dispose(bool) passes to ReleaseSpeechCodec.
        /// </summary>
        protected IntPtr instance;
        /// <summary>
        /// Encode and decode lock different objects, so one encode may run alongside one decode,
        /// but two encodes never run at once.
        /// </summary>
        protected readonly object encSync = new object();
        protected readonly object decSync = new object();
        /// <summary>
        /// This flag is 0 until the first Dispose(bool) call and 1 after it.
        /// </summary>
        private int disposed;

        /// <summary>
        /// The finalizer releases the native codec when Dispose was never called.
        /// </summary>
        ~IPPCodecBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Bytes of PCM in one frame.
        /// </summary>
        protected abstract int EncoderDataSize { get; }

        /// <summary>
        /// Bytes of one encoded frame.
        /// </summary>
        protected abstract int DecoderDataSize { get; }

        public abstract string Description { get; }
        public abstract CodecPayloadType PayloadType { get; }
        public abstract string EncodingName { get; }

        public int Bitrate { get; protected set; }

        public virtual int SampleRate
        {
            get { return 8000; }
        }

        public virtual int Channels
        {
            get { return 1; }
        }

        public MediaType MediaType
        {
            get { return MediaType.Audio; }
        }

        public virtual int PacketizationTime
        {
            get { return 20; }
        }

        public virtual string GetFmtp()
        {
            return null;
        }

        public virtual byte[] Encode(byte[] data)
        {
            lock (encSync)
                return Process(data, EncoderDataSize, InternalEncode);
        }

        public virtual byte[] Decode(byte[] data)
        {
            lock (decSync)
                return Process(data, DecoderDataSize, InternalDecode);
        }

        /// <summary>
        /// Frames that the native codec refuses are left out.
        /// </summary>
        private static byte[] Process(byte[] data, int frameSize, Func<byte[], byte[]> codeFrame)
        {
            var result = new List<byte[]>();
            foreach (byte[] frame in ArrayUtil.Split(data, frameSize))
            {
                byte[] coded = codeFrame(frame);
                // A null result marks a frame the native codec refused; it is skipped, and the
                // remaining frames are joined in order.
                if (coded != null)
                    result.Add(coded);
            }
            return ArrayUtil.Aggregate(result);
        }

        protected virtual byte[] InternalEncode(byte[] data)
        {
            IntPtr outBuffPtr;
            int outBuffSize;
            // A nonzero return is taken as failure, and the null that results makes Process drop
            // this frame.
            if (NativeAPI.SpeechCodecEncode(instance, data, data.Length, out outBuffPtr, out outBuffSize) != 0)
                return null;
            return Copy(outBuffPtr, outBuffSize);
        }

        protected virtual byte[] InternalDecode(byte[] data)
        {
            IntPtr outBuffPtr;
            int outBuffSize;
            if (NativeAPI.SpeechCodecDecode(instance, data, data.Length, out outBuffPtr, out outBuffSize) != 0)
                return null;
            return Copy(outBuffPtr, outBuffSize);
        }

        private static byte[] Copy(IntPtr buffer, int size)
        {
            byte[] result = new byte[size];
            // The native output is copied into a managed array of the reported size.
            Marshal.Copy(buffer, result, 0, size);
            return result;
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose, the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Exchange sets the flag and returns its old value, so only the first caller, whether
            // Dispose or the finalizer and on whatever thread, releases the native codec.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
                return;
            NativeAPI.ReleaseSpeechCodec(instance);
        }
    }
}
