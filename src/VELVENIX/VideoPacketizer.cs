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
                using (BinaryWriter bw = new BinaryWriter(memoryStream))
                {
                    // Throws InvalidCastException if the frame's format is not a VideoFormat.
                    VideoFormat mediaFormat = (VideoFormat)videoData.Format;
                    // The receiver must read width, height, frame rate and timestamp in this
                    // order.
                    bw.Write(mediaFormat.Width);
                    bw.Write(mediaFormat.Height);
                    bw.Write(mediaFormat.MaxFramerate);
                    bw.Write(videoData.Timestamp);
                    // The frame bytes are written without a length prefix, so they run to the end
                    // of the buffer.
                    bw.Write(videoData.Data);

                    return memoryStream.ToArray();
                }
            }
        }

    }
}
