namespace Ozeki.Media.Session
{
    /// <summary>
    /// Describes a codec of a media channel as SDP names it: payload type, encoding name, clock
    /// rate and channels.
    /// </summary>
    public class CodecDescription
    {
        public int CodecPayloadType { get; private set; }
        public string Name { get; private set; }
        public int SampleRate { get; private set; }
        public int Channels { get; private set; }
        public MediaType MediaType { get; private set; }
        public int BitsPerSample { get; private set; }
        public int PacketizationTime { get; private set; }

        /// <summary>
        /// The encoding parameters of the rtpmap entry, or null.
        /// </summary>
        public string EncodingParameters { get; private set; }

        /// <summary>
        /// The format parameters of the codec, or null.
        /// </summary>
        public string Fmtp { get; private set; }

        public CodecDescription(int payloadType, string name, int sampleRate, int channels, MediaType mediaType, string encodingParameters)
            : this(payloadType, name, sampleRate, channels, mediaType, 0, 0, encodingParameters, null)
        {
        }

        public CodecDescription(int payloadType, string name, int sampleRate, int channels, MediaType mediaType, int bitsPerSample, int packetizationTime, string encodingParameters, string fmtp)
        {
            CodecPayloadType = payloadType;
            Name = name;
            SampleRate = sampleRate;
            Channels = channels;
            MediaType = mediaType;
            BitsPerSample = bitsPerSample;
            PacketizationTime = packetizationTime;
            EncodingParameters = encodingParameters;
            Fmtp = fmtp;
        }

        /// <summary>
        /// Descriptions are equal when payload type, name, clock rate, channels and media type
        /// match; the name is compared without case, as SDP does.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as CodecDescription;
            return other != null && other.CodecPayloadType == CodecPayloadType &&
                   string.Equals(other.Name, Name, System.StringComparison.OrdinalIgnoreCase) &&
                   other.SampleRate == SampleRate && other.Channels == Channels && other.MediaType == MediaType;
        }

        public override int GetHashCode()
        {
            return CodecPayloadType * 397 ^ SampleRate;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}/{2}", CodecPayloadType, Name, SampleRate);
        }
    }
}
