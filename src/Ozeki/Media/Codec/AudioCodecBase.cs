namespace Ozeki.Media.Codec
{
    /// <summary>
    /// Base of the audio codecs that hand on to a codec library: the fixed SDP properties of
    /// the codec; 16-bit mono PCM goes in and out.
    /// </summary>
    public abstract class AudioCodecBase : ICodec
    {
        protected AudioCodecBase(CodecPayloadType payloadType, string encodingName, int sampleRate, int bitrate)
        {
            PayloadType = payloadType;
            EncodingName = encodingName;
            SampleRate = sampleRate;
            Bitrate = bitrate;
        }

        public abstract byte[] Encode(byte[] data);
        public abstract byte[] Decode(byte[] data);

        public int Bitrate { get; protected set; }
        public CodecPayloadType PayloadType { get; private set; }
        public string EncodingName { get; private set; }
        public int SampleRate { get; private set; }

        public string Description
        {
            get { return EncodingName; }
        }

        public MediaType MediaType
        {
            get { return MediaType.Audio; }
        }

        public virtual int Channels
        {
            get { return 1; }
        }

        public virtual int PacketizationTime
        {
            get { return 20; }
        }

        public virtual string GetFmtp()
        {
            return null;
        }

        public virtual void Dispose()
        {
        }
    }
}
