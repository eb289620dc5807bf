/*
 * Builds a media packet type from a channel ID and a payload type number.
 */
namespace Ozeki.Media
{
    public interface IMediaPacketTypeFactory
    {
        MediaPacketType CreateMediaPacketType(int channelID, int payloadType);
    }
}
