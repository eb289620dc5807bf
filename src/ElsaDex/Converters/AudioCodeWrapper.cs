/*
 * Adapts one ICodec to both the audio encoder and decoder interfaces and labels every output with
 * the format given at construction. Encoding accepts PCM only, collects it in a packet queue and
 * codes one packet whenever the queue yields one; decoding passes the data straight to the codec.
 * Dispose releases the queue and the codec.
 */
namespace ElsaDex.Converters {
    using System;
    using System.Threading;
    using Ozeki.Common;
    using Ozeki.Media;
    using Ozeki.Media.Codec;
    using Ozeki.Media.Audio;

    class AudioCodeWrapper : DisposableClass, IAudioEncoder, IAudioDecoder {
        private ICodec codec;
        private AudioFormat format;
        private IMediaBuffer mediaBuffer;
        private int disposed;

        public AudioCodeWrapper(ICodec codec, AudioFormat format) {
            this.format = format;
            this.codec = codec;
            // The packet size comes from the given format's byte size.
            this.mediaBuffer = MediaBuffer.Create(MediaBufferType.PacketQueue, format.GetByteSize());
        }

        public AudioData Encode(AudioData data) {
            if (this.disposed == 1) {
                return null;
            }

            try {
                // Non-PCM input and any exception give null rather than an error.
                if (data.Format.AudioCodecType != AudioType.PCM) {
                    return null;
                }

                this.mediaBuffer.Put(data.Data);
                var buffer = this.mediaBuffer.Get();
                // When the queue yields nothing, the call returns null and no output is produced
                // for this input.
                if (buffer == null) {
                    return null;
                }

                var encoded = this.codec.Encode(buffer);
                if (encoded == null) {
                    return null;
                }

                return new AudioData(this.format, encoded, data.Timestamp);
            } catch {
                return null;
            }
        }

        public AudioData Decode(AudioData data) {
            // Unlike Encode, there is no disposed check or catch here, so codec errors reach the
            // caller.
            var decoded = this.codec.Decode(data.Data);
            return new AudioData(this.format, decoded, data.Timestamp);
        }

        protected override void Dispose(bool disposing) {
            if (Interlocked.Exchange(ref this.disposed, 1) != 0) {
                return;
            }

            this.mediaBuffer.Dispose();
            var disposableCodec = this.codec as IDisposable;
            if (disposableCodec != null) {
                disposableCodec.Dispose();
            }
        }
    }
}
