using System;
using Ozeki.Common.Logger;
using Ozeki.Media;
using Ozeki.Media.MediaHandlers;
using Ozeki.VoIP;
using Ozeki.VoIP.Media;

namespace VELVENIX
{
    /// <summary>
    /// This way all data is sent over the server. Mixed audio is encoded with the codec selected for the channel
    /// and sent to the server, and the audio data received on the same channel is decoded and passed on.
    /// </summary>
    internal class OPSAudioMixer : AudioMixerMediaHandler
    {
        private readonly OpsClient _client;
        private readonly object sync;
        private readonly object encoderSync;
        private readonly object decoderSync;
        private Codec encoder;
        private Codec decoder;
        private int disposed;
        private SByte codecType;
        private bool codecIsAlreadySet;

        public OPSAudioMixer(OpsClient client)
        {
            _client = client;
            // Every decoded packet is passed on in this format (8000 Hz, mono, 16-bit), whatever
            // codec the packet used.
            MediaFormat = new AudioFormat(8000, 1, 16);
            sync = new object();
            encoderSync = new object();
            decoderSync = new object();
            ChannelId = IdGenerator.GenerateId();
        }
              
        public int ChannelId { get; private set; }
        public int ConnectedHandlerCount { get; private set; }

        /// <returns>Returns number of audio producers which connected to the mixer including the new connection.</returns>
        public int IncrementConnection()
        {
            lock (sync)
            {
                // Read back inside the lock, so each caller gets the value its own increment
                // produced.
                ConnectedHandlerCount++;
                return ConnectedHandlerCount;
            }
        }

        /// <returns>Returns number of audio producers which connected to the mixer minus the removed connection.</returns>
        public int DecrementConnection()
        {
            lock (sync)
            {
                ConnectedHandlerCount--;
                // Extra decrements stop at zero, so the count never goes negative.
                if (ConnectedHandlerCount < 0)
                {
                    ConnectedHandlerCount = 0;
                }
                return ConnectedHandlerCount;
            }
        }

        protected override void DataReceived(object sender, VoIPEventArgs<AudioData> e)
        {
            // Encoding and sending happen under one lock, so frames are not encoded or sent
            // concurrently.
            lock (encoderSync)
            {
                var encoded = Encode(e.Item.Data);
                if (encoded == null)
                {
                    return;
                }
                _client.SendMediaData(ChannelId, codecType, encoded);
            }
        }

        private byte[] Encode(byte[] audioData)
        {
            // Until OnEncoderChange has named a codec for this channel, outgoing audio is dropped:
            // null makes DataReceived skip sending.
            if (!codecIsAlreadySet)
            {
                codecType = 0;
                return null;
            }
            if (encoder == null)
            {
                encoder = CodecFactory.CreateAudioCodec(codecType);
            }
            else if (encoder.CodecType != codecType)
            {
                encoder.Dispose();
                encoder = CodecFactory.CreateAudioCodec(codecType);
            }
            return encoder.Encode(audioData);
        }

        private byte[] Decode(SByte codecType, byte[] data)
        {
            // The decoder follows the codec type of each incoming packet, independently of the
            // encoder.
            if (decoder == null)
            {
                decoder = CodecFactory.CreateAudioCodec(codecType);
            }
            else if (decoder.CodecType != codecType)
            {
                decoder.Dispose();
                decoder = CodecFactory.CreateAudioCodec(codecType);
            }
            return decoder.Decode(data);
        }

        public bool MediaPacketReceived(Int32 channelId, SByte codecType, byte[] mediaData)
        {
            // Packets for other channels are left untouched and reported as not handled.
            if (ChannelId != channelId)
            {
                return false;
            }
            byte[] decoded;
            lock (decoderSync)
            {
                decoded = Decode(codecType, mediaData);
            }
      
            // Decoded audio is passed on outside the decoder lock.
            SendData(new AudioData(MediaFormat, decoded, 0));
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // Interlocked.Exchange lets only the first Dispose call release the codecs, even when
            // calls overlap.
            if (System.Threading.Interlocked.Exchange(ref disposed, 1) != 0)
            {
                return;
            }
            if (disposing)
            {
                // Under their locks, so a frame being encoded or decoded finishes first.
                lock (encoderSync)
                {
                    if (encoder != null)
                    {
                        encoder.Dispose();
                    }
                }
                lock (decoderSync)
                {
                    if (decoder != null)
                    {
                        decoder.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }


        internal bool OnEncoderChange(Int32 channelId, SByte codecType)
        {
            if (channelId != ChannelId)
            {
                return false;
            }
            // This flag enables sending in Encode, and the new codec type takes effect on the next
            // encoded frame; a frame being encoded is sent with the type it was encoded with.
            lock (encoderSync)
            {
                codecIsAlreadySet = true;
                this.codecType = codecType;
            }
            return true;
        }
    }
}
