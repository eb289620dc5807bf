namespace Ozeki.VoIP.Media
{
    using System;
    using Ozeki.Media;
    using System.Collections.Generic;
    using Ozeki.VoIP.RTP.RTPPackets;

    /// <summary>
    /// Represents a general media data.
    /// </summary>
    public abstract class VoIPMediaData : EventArgs
    {
        /// <summary>
        /// Holds the RTP packets this data was built from; it is filled through VoIPMediaDataEx.
        /// </summary>
        internal List<RTPPacket> RtpPackets { get; private set; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        public byte[] Data { get; protected set; }

        /// <summary>
        /// Gets the media type of the package. <see cref="Ozeki.Media.MediaType"/>
        /// </summary>
        public MediaType MediaType { get; protected set; }

        /// <summary>
        /// Gets the timestamp of the data.
        /// </summary>      
        public double TimeStamp { get; protected set; }

        /// <summary>
        /// Initiates the inner RTP packet list
        /// </summary>
        protected VoIPMediaData()
        {
            // The list is created in the base constructor, so it is never null for any data type.
            this.RtpPackets = new List<RTPPacket>();
        }

    }

    /// <summary>
    /// Represents an audio media data.
    /// </summary>
    public sealed class AudioData : VoIPMediaData
    {
        /// <summary>
        /// Gets the media format of the audio data. <see cref="Ozeki.VoIP.Media.AudioFormat"/>
        /// </summary>
        public AudioFormat MediaFormat { get; private set; }

        /// <summary>
        /// Gets the <see cref="Ozeki.VoIP.Media.AudioType"/> of AudioData
        /// </summary>
        public AudioType Type { get; private set; }

        /// <summary>
        /// Constructs a new audio data with the given media format, audio data
        /// and timestamp.
        /// </summary>
        /// <param name="format">Media format of the audio data.</param>
        /// <param name="data">Raw audio data.</param>
        /// <param name="timeStamp">Timestamp.</param>
        public AudioData(AudioFormat format, byte[] data, double timeStamp = 0)
            : this(format,data,AudioType.PCM,timeStamp)
        {
        }

        /// <summary>
        /// Constructs an AudioData with the given AudioFormat, Data, AudioType and TimeStamp
        /// </summary>
        /// <param name="format">media format</param>
        /// <param name="data">media bytes</param>
        /// <param name="audioType">the type of bytes (PCM, G711, G722 etc.)</param>
        /// <param name="timeStamp">timestamp of the data</param>
        public AudioData(AudioFormat format, byte[] data, AudioType audioType, double timeStamp = 0)
        {
            this.MediaFormat = format;
            this.Data = data;
            this.TimeStamp = timeStamp;
            this.MediaType = MediaType.Audio;
            this.Type = audioType;
        }
    }

    /// <summary>
    /// Represents a video media data.
    /// </summary>
    public class VideoData : VoIPMediaData
    {
        /// <summary>
        /// Gets the media format of the video data.
        /// </summary>
        public VideoFormat MediaFormat { get; private set; }

        public VideoType Type { get; private set; }

        /// <summary>
        /// Constructs a new video data with the given media format, video data and
        /// timestamp.      
        /// </summary>
        /// <param name="format">Format of the data.</param>
        /// <param name="data">Raw video data.</param>
        /// <param name="timeStamp">Timestamp.</param>
        public VideoData(VideoFormat format, byte[] data, double timeStamp = 0) :
            this(format, data, VideoType.Uncompressed, timeStamp)
        {

        }

        public VideoData(VideoFormat format, byte[] data, VideoType type, double timeStamp = 0)
        {
            this.MediaFormat = format;
            this.Data = data;
            this.Type = type;
            this.MediaType = MediaType.Video;
            this.TimeStamp = timeStamp;
        }
    }

    /// <summary>
    /// Represents the video media format
    /// </summary>
    public class VideoFormat
    {
        public int Width { get; private set; }

        public int Height { get; private set; }

        public int SampleRate { get; private set; }

        public double FrameRate { get; private set; }

        /// <summary>
        /// The sample rate defaults to 90000.
        /// </summary>
        public VideoFormat(int width, int height, double frameRate)
            : this(width, height, 90000, frameRate)
        {

        }

        public VideoFormat(int width, int height, int sampleRate, double frameRate)
        {
            this.Width = width;
            this.Height = height;
            this.SampleRate = sampleRate;
            this.FrameRate = frameRate;
        }

        /// <summary>
        /// Compares size, sample rate and frame rate; GetHashCode is not overridden to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as VideoFormat;
            if (other == null) return false;

            if (other.Width != this.Width) return false;
            if (other.Height != this.Height) return false;
            if (other.SampleRate != this.SampleRate) return false;
            if (other.FrameRate != this.FrameRate) return false;

            return true;
        }
    }

    public static class VoIPMediaDataEx
    {
        #region RTPPacket Handling

        /// <summary>
        /// Sets the collection of RTP packets which are bound to the media data
        /// </summary>
        /// <param name="data">VoIPMediaData object</param>
        /// <param name="packets">IEnumerable of RTPPacket objects</param>
        public static void SetRtpPackets(this VoIPMediaData data, IEnumerable<RTPPacket> packets)
        {
            // Adds to the packets already there and does not replace them; a null collection
            // throws.
            data.RtpPackets.AddRange(packets);
        }

        /// <summary>
        /// Get Rtp packets
        /// </summary>
        public static List<RTPPacket> GetRtpPackets(this VoIPMediaData data)
        {
            // Returns the list itself, so changes made by callers show up in the data.
            return data.RtpPackets;
        }

        #endregion
    }
}
