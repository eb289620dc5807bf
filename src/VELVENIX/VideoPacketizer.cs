/*
 * Turns a video frame into bytes for transfer. It writes the format's width, height and maximum
 * framerate, then the timestamp, then the frame data, in that order, using BinaryWriter's fixed
 * little-endian encoding.
 */
using System.IO;
using Ozeki.Media;

namespace VELVENIX
{
    /// <summary>
    /// This class is responsible to transfer video frames between source and destination over OPS
    /// </summary> 
    internal class VideoPacketizer
    {
        public static byte[] Packetize(VideoData videoData)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memoryStream))
                {
                    VideoFormat mediaFormat = videoData.Format;
                    writer.Write(mediaFormat.Width);
                    writer.Write(mediaFormat.Height);
                    writer.Write(mediaFormat.MaxFramerate);
                    writer.Write(videoData.Timestamp);
                    // No length prefix is written, so a reader must take the frame bytes as the
                    // rest of the buffer.
                    writer.Write(videoData.Data);

                    return memoryStream.ToArray();
                }
            }
        }

    }
}
