/*
 * Wraps a native H.264 decoder that is fed one NAL unit at a time. Decode(byte[]) takes a unit
 * without a start code and holds back all output until both an SPS and a PPS have been seen, then
 * sets the native decoder up from that pair. After that it resets the decoder when a later SPS/PPS
 * pair carries a different picture size, and it prepends a 00 00 00 01 start code to every unit.
 * Decode(VideoData) splits an Annex B access unit at its start codes, passes each unit through
 * Decode(byte[]) in order and keeps the last picture produced. All decoder state is guarded by one
 * lock.
 */
namespace Ozeki.Media.Codec.H264
{
    using System;
    using System.Text;
    using System.Threading;
    using Ozeki.IPPWrapper;
    using Ozeki.IPPWrapper.Util;
    using Ozeki.Media.Video;
    using System.Runtime.InteropServices;
    using System.IO;

    /// <summary>
    /// H264 Decoder
    /// </summary>
    public class H264Decoder : IVideoDecoder, IDisposable
    {
        public int CurrentWidth
        {
            get;
            private set;
        }

        public int CurrentHeight
        {
            get;
            private set;
        }

        public double CurrentFramerate
        {
            get;
            private set;
        }
        /// <summary>
        /// Current SPS
        /// </summary>
        private H264Sps sps = null;
        /// <summary>
        /// Current PPS
        /// </summary>
        private byte[] pps = null;

        /// <summary>
        /// Parameter sets seen after setup; once both are present they are compared with the
        /// current pair and then cleared, whether or not the decoder is reset.
        /// </summary>
        private H264Sps nextSps = null;
        private byte[] nextPps = null;

        private IntPtr instance;
        private object sync;
        private int cleanedUp;
        /// <summary>
        /// False until native setup succeeds, and set back to false by a failed reset; while false,
        /// Decode returns null.
        /// </summary>
        private bool initialized;

        public H264Decoder()
        {
            this.instance = NativeAPI.CreateH264Decoder();
            this.sync = new object();
        }

        ~H264Decoder()
        {
            CleanUp();
        }

        public void Dispose()
        {
            this.CleanUp();
            GC.SuppressFinalize(this);
        }

        private void CleanUp()
        {
            // Only the first caller, Dispose or the finalizer, releases the native handle.
            if (Interlocked.Exchange(ref this.cleanedUp, 1) != 0) return;

            if (this.instance != IntPtr.Zero)
            {
                NativeAPI.ReleaseH264Decoder(this.instance);
            }
        }

        public byte[] Decode(byte[] data)
        {
            if (data.Length == 0) return null;

            lock (this.sync)
            {
                // The low five bits of the first byte are the NAL unit type; 7 is an SPS and 8 is
                // a PPS.
                var nalType = data[0] & 31;
                //check if it is the first SPS / PPS
                if (!this.initialized)
                {
                    //store SPS
                    if (nalType == 7)
                    {
                        sps = new H264Sps(data);
                    }

                    //store PPS
                    if (nalType == 8)
                    {
                        pps = data;
                    }

                    //if SPS and PPS is arrived then initilalize decoder
                    if (sps != null && pps != null)
                    {
                        // Runs on every call while both are stored and setup has not yet
                        // succeeded, so a failed setup, including one after a size change, is
                        // retried on the next unit.
                        Init();
                    }
                }

                //still not initialized
                if (!this.initialized) return null;

                //SPS data received
                if (nalType == 7)
                {
                    // The unit that completed setup also lands here, so it is held as a pending
                    // set until its partner arrives.
                    nextSps = new H264Sps(data);
                }

                //store PPS data if arrives
                if (nalType == 8)
                {
                    nextPps = data;
                }

                //if PPS and SPS is arrived
                if (nextPps != null && nextSps != null)
                {
                    // Only a change of width or height resets the decoder; a pair with the same
                    // size is dropped and the current pair stays. Example: SPS then PPS complete
                    // setup and the PPS becomes nextPps; the next SPS pairs with it, and with
                    // unchanged size both are cleared without a reset.
                    if (sps.Width != nextSps.Width || sps.Height != nextSps.Height)
                    {
                        pps = nextPps;
                        sps = nextSps;
                        nextSps = null;
                        nextPps = null;
                        Init();
                    }
                    else
                    {
                        nextSps = null;
                        nextPps = null;
                    }
                }

                //prepare data for decodering (with NAL headers)
                using (var stream = new MemoryStream())
                {
                    // Callers pass a bare NAL unit, so a four-byte start code is prepended before
                    // the native call.
                    stream.WriteByte(0);
                    stream.WriteByte(0);
                    stream.WriteByte(0);
                    stream.WriteByte(1);
                    stream.Write(data, 0, data.Length);

                    var encodedData = stream.ToArray();

                    VideoPacket packet;
                    // Decoded bytes are returned only when the native decoder reports Ok; any
                    // other status gives null.
                    var ret = NativeAPI.H264Decode(this.instance, encodedData, encodedData.Length, out packet);

                    if (ret == StatusCode.Ok)
                    {
                        CurrentWidth = packet.Width;
                        CurrentHeight = packet.Height;
                        CurrentFramerate = packet.FrameRate;


                        var decodedData = new byte[packet.DataSize];
                        Marshal.Copy(packet.DataPtr, decodedData, 0, packet.DataSize);

                        return decodedData;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Initializes the decoder
        /// </summary>
        /// <summary>
        /// Decodes an H.264 access unit in Annex B form, NAL unit by NAL unit, into the
        /// uncompressed frame it holds; other codecs, and units that give no picture, give null.
        /// </summary>
        public VideoData Decode(VideoData data)
        {
            if (data.Format.CodecType != VideoType.H264)
                return null;

            byte[] decoded = null;
            byte[] stream = data.Data;
            // Bytes before the first start code are skipped; a stream with no start code at all
            // runs no iteration and returns null.
            for (int startCode = StartCodeAt(stream, 0); startCode < stream.Length;)
            {
                int nalStart = startCode + 3;
                int next = StartCodeAt(stream, nalStart);
                // Example: 00 00 00 01, a 10-byte SPS at 4..13, then 00 00 00 01. The first start
                // code is found at 1, so nalStart is 4; the next is found at 15, and trimming the
                // zero at 14 gives end 14, a 10-byte unit. The last unit has no following start
                // code, so it is not trimmed.
                int end = next;
                // A four-byte start code's first 00 belongs to neither unit.
                while (next < stream.Length && end > nalStart && stream[end - 1] == 0)
                    end--;
                var nal = new byte[end - nalStart];
                Array.Copy(stream, nalStart, nal, 0, nal.Length);
                // A unit that gives no picture leaves the previous result in place, so the method
                // returns the latest frame decoded from this access unit.
                decoded = Decode(nal) ?? decoded;
                startCode = next;
            }
            if (decoded == null)
                return null;

            return new VideoData(new VideoFormat(VideoType.Uncompressed, CurrentFramerate,
                new Resolution(CurrentWidth, CurrentHeight), 0), decoded, data.Timestamp);
        }

        /// <summary>
        /// The index of the next 00 00 01 start code at or after from; the length when there
        /// is none.
        /// </summary>
        private static int StartCodeAt(byte[] stream, int from)
        {
            // The loop stops two bytes before the end, so a start code counts only when all three
            // bytes lie inside the array.
            for (int i = from; i + 2 < stream.Length; i++)
            {
                if (stream[i] == 0 && stream[i + 1] == 0 && stream[i + 2] == 1)
                    return i;
            }
            return stream.Length;
        }

        /// <summary>
        /// Sends the stored SPS and PPS, each behind a four-byte start code, to native setup; both
        /// must be non-null, which both callers check before calling.
        /// </summary>
        private void Init()
        {
            using (var stream = new MemoryStream())
            {
                stream.WriteByte(0);
                stream.WriteByte(0);
                stream.WriteByte(0);
                stream.WriteByte(1);
                stream.Write(sps.SpsData, 0, sps.SpsData.Length);
                stream.WriteByte(0);
                stream.WriteByte(0);
                stream.WriteByte(0);
                stream.WriteByte(1);
                stream.Write(pps, 0, pps.Length);

                this.initialized = NativeAPI.H264DecoderInit(this.instance, stream.ToArray()) == StatusCode.Ok;
            }
        }
    }
}
