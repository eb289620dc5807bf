/*
 * Declares how codecs and audio formats are found by channel id and payload type, and how a
 * per-channel strategy is added or replaced.
 */
using System.Collections.Generic;
using Ozeki.Media.Codec;
using Ozeki.Media.Session;

namespace Ozeki.Media.MediaStrategies
{
    /// <summary>
    /// Provides codecs and formats for media channels.
    /// </summary>
    public interface IMediaStrategy : IMediaPacketTypeFactory
    {
        /// <summary>
        /// Remote and local codecs are looked up separately, so each direction of one channel may
        /// use its own codec.
        /// </summary>
        ICodec GetRemoteCodec(int channelId, int payloadType);
        ICodec GetLocalCodec(int channelId, int payloadType);
        IEnumerable<CodecDescription> GetCodecDescriptions();
        AudioFormat GetAudioFormat(int payloadType);
        void AddOrUpdateChannel(int channelId, ChannelMediaStrategy mediaStrategy);
    }
}
