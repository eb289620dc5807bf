/*
 * Wraps a native iLBC codec handle that runs in 20 ms or 30 ms mode and can switch modes mid-call.
 * ReInit releases any existing handle, creates a new one, and sets the packetization time and
 * bitrate from the mode. Decode calls ReInit when an incoming payload size belongs to the other
 * mode. Encoding and decoding use separate locks, and a mode switch holds both. The handle is
 * released once, from Dispose or the finalizer.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Ozeki.Common;
using Ozeki.Common.Exceptions;
using Ozeki.IPPWrapper;

namespace Ozeki.Media.Codec.iLBC
{
    public class CodeciLBC : ICodec
    {
        /// <summary>
        /// 19 and 25 two-byte words make 38 and 50 bytes, the payload sizes Decode switches on.
        /// </summary>
        public const int NO_OF_WORDS_20MS = 19;
        public const int NO_OF_WORDS_30MS = 25;

        private IntPtr instance;
        private readonly object _encSync;
        private readonly object _decSync;
        private int _mode;
        private bool _initialized;
        private int disposed;

        public CodeciLBC(int mode) {
            ReInit(mode);
            _encSync = new object();
            _decSync = new object();
        }

        ~CodeciLBC() {
            Dispose(false);
        }

        /// <summary>
        /// Mode 20 gives 20 ms at 15200 bps, and any other value gives 30 ms at 13300 bps, though
        /// the native codec is still created with the raw value.
        /// </summary>
        private void ReInit(int mode) {
            if (_initialized) {
                Destroy();
            }
            _mode = mode;
            if (mode == 20) {
                PacketizationTime = 20;
                Bitrate = 15200;
            } else {
                PacketizationTime = 30;
                Bitrate = 13300;
            }
            int result = NativeAPI.CreateiLBCCodec(out instance, mode);
            if (result != 0) {
                throw new VoIPException(ExceptionType.CodecError , "iLBC codec initialization has failed.");
            }
            _initialized = true;
        }

        public byte[] Encode(byte[] data) {
            lock (_encSync) {
                // The native encoder takes 16-bit samples, so the PCM bytes are converted to
                // shorts first; a zero or negative length from it gives null.
                short[] shortData = Ozeki.Common.Converters.ToShortArray(data);

                IntPtr encodedPtr;
                int length = NativeAPI.ILBCEncode(instance, shortData, out encodedPtr);

                if (length > 0) {
                    var encodedData = new byte[length];
                    Marshal.Copy(encodedPtr, encodedData, 0, length);
                    return encodedData;
                }
                return null;
            }
        }

        public byte[] Decode(byte[] data) {
            lock (_decSync) {
                // The decoder follows the sender's mode. A 50-byte payload in 20 ms mode switches
                // to 30 ms, and a 38-byte payload in 30 ms mode switches to 20 ms. The switch also
                // changes the mode Encode uses, so it waits for an Encode in progress.
                if (_mode == 20 && data.Length == 50) {
                    lock (_encSync) ReInit(30);
                } else if (_mode == 30 && data.Length == 38) {
                    lock (_encSync) ReInit(20);
                }
                IntPtr decodedPtr;
                int length = NativeAPI.ILBCDecode(instance, data, data.Length, out decodedPtr);

                if (length > 0) {
                    // The native length counts 16-bit samples, which are copied out as shorts and
                    // converted back to a byte array.
                    var decodedData = new short[length];
                    Marshal.Copy(decodedPtr, decodedData, 0, decodedData.Length);
                    return Ozeki.Common.Converters.ToByteArray(decodedData);
                }
                return null;
            }
        }

        public string Description {
            get { return "iLBC"; }
        }

        public int SampleRate {
            get { return 8000; }
        }

        public CodecPayloadType PayloadType {
            get { return CodecPayloadType.iLBC; }
        }

        public MediaType MediaType {
            get { return MediaType.Audio; }
        }

        public string EncodingName {
            get { return "iLBC"; }
        }

        public int Channels {
            get { return 1; }
        }

        /// <summary>
        /// Set by ReInit from the current mode, so it changes when Decode switches mode.
        /// </summary>
        public int PacketizationTime { get; private set; }
        public int Bitrate { get; private set; }

        public string GetFmtp() {
            return "mode=" + _mode;
        }

        /// <summary>
        /// The native handle is released on both the Dispose and finalizer paths; the exchange
        /// stops a second call from releasing it again.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (Interlocked.Exchange(ref disposed, 1) != 0)
                return;
            Destroy();
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Destroy() {
            NativeAPI.ReleaseiLBCCodec(instance);
            _initialized = false;
        }
    }
}
