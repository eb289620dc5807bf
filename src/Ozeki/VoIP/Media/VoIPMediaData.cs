namespace Ozeki.Media
{
    using System;
    using Ozeki.Media.Video;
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
        public double Timestamp { get; protected set; }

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
        /// Gets the media format of the audio data. <see cref="Ozeki.Media.AudioFormat"/>
        /// </summary>
        public AudioFormat Format { get; private set; }

        /// <summary>
        /// Gets the <see cref="Ozeki.Media.AudioType"/> of AudioData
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
            this.Format = format;
            this.Data = data;
            this.Timestamp = timeStamp;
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
        /// Gets or sets the media format of the video data.
        /// </summary>
        public VideoFormat Format { get; set; }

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
            this.Format = format;
            this.Data = data;
            this.Type = type;
            this.MediaType = MediaType.Video;
            this.Timestamp = timeStamp;
        }
    }

    /// <summary>
    /// Represents the video media format
    /// </summary>
    public class VideoFormat
    {
        /// <summary>
        /// Set by the constructors from the property values; subclasses set their own.
        /// </summary>
        protected int hashCode;

        public VideoType CodecType { get; private set; }

        /// <summary>
        /// Null when the format does not fix a resolution.
        /// </summary>
        public Resolution Resolution { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int SampleRate { get; private set; }

        public double MaxFramerate { get; private set; }

        public int MaxBitrate { get; private set; }

        /// <summary>
        /// The sample rate defaults to 90000.
        /// </summary>
        public VideoFormat(int width, int height, double frameRate)
            : this(width, height, 90000, frameRate)
        {

        }

        public VideoFormat(int width, int height, int sampleRate, double frameRate)
            : this(VideoType.Uncompressed, frameRate, new Resolution(width, height), 0)
        {
            this.SampleRate = sampleRate;
        }

        /// <summary>
        /// A format of the codec with no resolution, frame rate or bitrate fixed.
        /// </summary>
        public VideoFormat(VideoType codecType)
            : this(codecType, 0, null, 0)
        {
        }

        public VideoFormat(VideoType codecType, double maxFramerate, Resolution resolution, int maxBitrate)
        {
            this.CodecType = codecType;
            this.MaxFramerate = maxFramerate;
            this.Resolution = resolution;
            this.Width = resolution == null ? 0 : resolution.Width;
            this.Height = resolution == null ? 0 : resolution.Height;
            this.SampleRate = 90000;
            this.MaxBitrate = maxBitrate;
            this.hashCode = string.Format("{0}{1}{2}{3}{4}", CodecType, Width, Height, MaxFramerate, MaxBitrate).GetHashCode();
        }

        /// <summary>
        /// True when a stream of this format suits a receiver of the given format: the same codec,
        /// and the receiver's resolution, frame rate and bitrate either unset or met by this one.
        /// </summary>
        public virtual bool Supports(VideoFormat format)
        {
            if (format == null || format.CodecType != this.CodecType)
                return false;

            if (format.Resolution != null && format.Resolution != this.Resolution)
                return false;

            if (format.MaxFramerate != 0 && format.MaxFramerate < this.MaxFramerate)
                return false;

            return format.MaxBitrate == 0 || format.MaxBitrate >= this.MaxBitrate;
        }

        /// <summary>
        /// Gives a format of the same codec with the given resolution, frame rate and bitrate.
        /// </summary>
        public virtual VideoFormat Modify(Resolution resolution, double framerate, int bitrate)
        {
            return new VideoFormat(this.CodecType, framerate, resolution, bitrate);
        }

        /// <summary>
        /// Compares codec, size, sample rate, frame rate and bitrate.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as VideoFormat;
            if (other == null) return false;

            if (other.CodecType != this.CodecType) return false;
            if (other.Width != this.Width) return false;
            if (other.Height != this.Height) return false;
            if (other.SampleRate != this.SampleRate) return false;
            if (other.MaxFramerate != this.MaxFramerate) return false;
            if (other.MaxBitrate != this.MaxBitrate) return false;

            return true;
        }

        public override int GetHashCode()
        {
            return this.hashCode;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}x{2}@{3}FPS Bitrate {4}", CodecType, Width, Height, MaxFramerate, MaxBitrate);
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
