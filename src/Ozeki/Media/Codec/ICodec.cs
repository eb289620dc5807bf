using System;

namespace Ozeki.Media.Codec
{
    /// <summary>
    /// A codec: encodes raw media into its payload and decodes it back.
    /// </summary>
    public interface ICodec : IDisposable
    {
        byte[] Encode(byte[] data);
        byte[] Decode(byte[] data);

        /// <summary>
        /// Bits per second of the encoded stream.
        /// </summary>
        int Bitrate { get; }
        string Description { get; }
        int SampleRate { get; }
        CodecPayloadType PayloadType { get; }
        MediaType MediaType { get; }
        string EncodingName { get; }
        int Channels { get; }

        /// <summary>
        /// Milliseconds of media in one packet.
        /// </summary>
        int PacketizationTime { get; }

        /// <summary>
        /// The SDP format parameters of the codec, or null.
        /// </summary>
        string GetFmtp();
    }
}
