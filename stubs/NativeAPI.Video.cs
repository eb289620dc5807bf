// Stand-in for the video codec and media-file reader calls of Ozeki.IPPWrapper.NativeAPI, the
// maker's own native library, which cannot be had. H.263, H.264 and MPEG-4 Part 2 hand on to
// FFmpeg's libavcodec (H.264 encoding through its libx264) and libswscale; the reader hands on to
// Debian's ffprobe and ffmpeg programs through pipes. Uncompressed pictures are 3 bytes per
// pixel: blue, green, red, rows top down.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Ozeki.IPPWrapper
{
    /// <summary>
    /// The status values the native calls return.
    /// </summary>
    public struct Status
    {
        public const StatusCode Success = StatusCode.Ok;
        public const StatusCode H264_Status_OK = StatusCode.Ok;
        public const StatusCode Error = (StatusCode)1;
    }

    public struct VideoStreamInfo
    {
        public int Width;
        public int Height;
        public double FrameRate;
    }

    /// <summary>
    /// A picture in native memory that stays valid until the next call on the same instance.
    /// </summary>
    public struct VideoPacket
    {
        public IntPtr DataPtr;
        public int DataSize;
        public int Width;
        public int Height;
        public double FrameRate;

        /// <summary>
        /// Seconds from the start of the stream.
        /// </summary>
        public double TimeStamp;
    }

    /// <summary>
    /// 16-bit PCM in native memory that stays valid until the next call on the same instance.
    /// </summary>
    public struct AudioPacket
    {
        public IntPtr DataPtr;
        public int DataSize;
    }

    internal static partial class NativeAPI
    {
        public static IntPtr CreateH263Encoder()
        {
            return Handle(new VideoEncoder());
        }

        /// <summary>
        /// H.263 for the sizes it has (sub-QCIF to 16CIF), H.263+ for any other.
        /// </summary>
        public static StatusCode H263EncoderInit(IntPtr instance, int width, int height, double frameRate, double bitsPerPixel)
        {
            int size = Array.IndexOf(new[] { 128, 176, 352, 704, 1408 }, width);
            bool standard = size >= 0 && new[] { 96, 144, 288, 576, 1152 }[size] == height;
            return Get<VideoEncoder>(instance).Init(standard ? "h263" : "h263p", width, height, frameRate, (int)(width * height * bitsPerPixel * frameRate), new Dictionary<string, string>());
        }

        public static StatusCode H263Encode(IntPtr instance, byte[] data, int length, out IntPtr output, out int outputSize)
        {
            return Get<VideoEncoder>(instance).Encode(data, out output, out outputSize);
        }

        public static void ReleaseH263Encoder(IntPtr instance)
        {
            Release(instance);
        }

        public static IntPtr CreateH264Encoder()
        {
            return Handle(new VideoEncoder());
        }

        /// <summary>
        /// The form with the picture size and frame rate apart, the bitrate given as bits per
        /// pixel of each frame.
        /// </summary>
        public static StatusCode H264EncoderInit(IntPtr instance, int width, int height, double frameRate, double bitsPerPixel)
        {
            var info = new VideoStreamInfo { Width = width, Height = height, FrameRate = frameRate };
            return H264EncoderInit(instance, info, (int)(width * height * bitsPerPixel * frameRate), (int)Ozeki.Media.Codec.H264.H264Profile.Baseline, 0);
        }

        /// <summary>
        /// Baseline, Main or High profile as its profile_idc; level as level_idc, 0 to let the
        /// encoder choose. The stream is Annex B, with the parameter sets before each IDR picture.
        /// </summary>
        public static StatusCode H264EncoderInit(IntPtr instance, VideoStreamInfo info, double bitrate, int profile, int level)
        {
            var options = new Dictionary<string, string>
            {
                { "preset", "ultrafast" },
                { "tune", "zerolatency" },
                { "profile", profile >= 100 ? "high" : profile == 77 ? "main" : "baseline" }
            };
            if (level > 0)
                options["level"] = level.ToString(CultureInfo.InvariantCulture);
            return Get<VideoEncoder>(instance).Init("libx264", info.Width, info.Height, info.FrameRate, (int)bitrate, options);
        }

        /// <summary>
        /// Every NAL unit of the stream comes behind a four-byte start code, as the callers split
        /// it.
        /// </summary>
        public static StatusCode H264Encode(IntPtr instance, byte[] data, int length, out IntPtr output, out int outputSize)
        {
            return Get<VideoEncoder>(instance).Encode(data, out output, out outputSize, true);
        }

        public static void ReleaseH264Encoder(IntPtr instance)
        {
            Release(instance);
        }

        public static IntPtr CreateH263Decoder()
        {
            return Handle(new VideoDecoder("h263"));
        }

        public static StatusCode H263DecoderInit(IntPtr instance, byte[] data)
        {
            return Get<VideoDecoder>(instance).Init(null);
        }

        public static StatusCode H263Decode(IntPtr instance, byte[] data, int length, out VideoPacket packet)
        {
            return Get<VideoDecoder>(instance).Decode(data, length, out packet);
        }

        public static void ReleaseH263Decoder(IntPtr instance)
        {
            Release(instance);
        }

        public static IntPtr CreateH264Decoder()
        {
            return Handle(new VideoDecoder("h264"));
        }

        /// <summary>
        /// Takes the parameter sets, each behind a start code.
        /// </summary>
        public static StatusCode H264DecoderInit(IntPtr instance, byte[] parameterSets)
        {
            return Get<VideoDecoder>(instance).Init(parameterSets);
        }

        /// <summary>
        /// Takes one NAL unit behind a start code.
        /// </summary>
        public static StatusCode H264Decode(IntPtr instance, byte[] data, int length, out VideoPacket packet)
        {
            return Get<VideoDecoder>(instance).Decode(data, length, out packet);
        }

        public static void ReleaseH264Decoder(IntPtr instance)
        {
            Release(instance);
        }

        public static IntPtr CreateMPEG4Decoder()
        {
            return Handle(new VideoDecoder("mpeg4"));
        }

        /// <summary>
        /// Takes the stream headers, alone or before the first picture.
        /// </summary>
        public static StatusCode MPEG4DecoderInit(IntPtr instance, byte[] data)
        {
            return Get<VideoDecoder>(instance).Init(data);
        }

        public static StatusCode MPEG4Decode(IntPtr instance, byte[] data, int length, out VideoPacket packet)
        {
            return Get<VideoDecoder>(instance).Decode(data, length, out packet);
        }

        public static void ReleaseMPEG4Decoder(IntPtr instance)
        {
            Release(instance);
        }

        public static StatusCode CreateReader(string path, out IntPtr instance)
        {
            instance = IntPtr.Zero;
            MediaReader reader = MediaReader.Open(path);
            if (reader == null)
                return Status.Error;
            instance = Handle(reader);
            return Status.Success;
        }

        public static StatusCode GetAudioInfo(IntPtr instance, out AudioStreamInfo info)
        {
            info = Get<MediaReader>(instance).Audio;
            return info.SampleRate > 0 ? Status.Success : Status.Error;
        }

        public static StatusCode GetVideoInfo(IntPtr instance, out VideoStreamInfo info)
        {
            info = Get<MediaReader>(instance).Video;
            return info.Width > 0 ? Status.Success : Status.Error;
        }

        public static StatusCode GetNextVideoData(IntPtr instance, out VideoPacket packet)
        {
            return Get<MediaReader>(instance).NextVideo(out packet);
        }

        public static StatusCode GetNextAudioData(IntPtr instance, out AudioPacket packet)
        {
            return Get<MediaReader>(instance).NextAudio(out packet);
        }

        public static void ReleaseReader(IntPtr instance)
        {
            Release(instance);
        }

        private static IntPtr Handle(IDisposable state)
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(state));
        }
    }

    /// <summary>
    /// A video encoder: pictures in, the encoded packets of each picture out.
    /// </summary>
    internal sealed class VideoEncoder : IDisposable
    {
        private readonly NativeBuffer output = new NativeBuffer();
        private readonly Scaler scaler = new Scaler();
        private FFmpegCodec codec;
        private int width, height;

        public StatusCode Init(string name, int width, int height, double frameRate, int bitrate, IDictionary<string, string> options)
        {
            try
            {
                if (codec != null)
                    codec.Dispose();
                codec = FFmpegCodec.VideoEncoder(name, width, height, frameRate > 0 ? frameRate : 30, bitrate, options);
                this.width = width;
                this.height = height;
                return StatusCode.Ok;
            }
            catch (InvalidOperationException)
            {
                codec = null;
                return Status.Error;
            }
        }

        public StatusCode Encode(byte[] bgr, out IntPtr data, out int size, bool longStartCodes = false)
        {
            data = IntPtr.Zero;
            size = 0;
            if (codec == null || bgr.Length < width * height * 3)
                return Status.Error;
            var encoded = new List<byte>();
            foreach (byte[] packet in codec.EncodePicture(width, height, bgr, scaler))
            {
                for (int i = 0; i < packet.Length; i++)
                {
                    if (longStartCodes && i + 2 < packet.Length && packet[i] == 0 && packet[i + 1] == 0 && packet[i + 2] == 1 && (i == 0 || packet[i - 1] != 0))
                        encoded.Add(0);
                    encoded.Add(packet[i]);
                }
            }
            return (StatusCode)output.Output(encoded.ToArray(), out data, out size);
        }

        public void Dispose()
        {
            if (codec != null)
                codec.Dispose();
            scaler.Dispose();
            output.Dispose();
        }
    }

    /// <summary>
    /// A video decoder: encoded data in, the last picture it gives out.
    /// </summary>
    internal sealed class VideoDecoder : IDisposable
    {
        private readonly string name;
        private readonly NativeBuffer output = new NativeBuffer();
        private readonly Scaler scaler = new Scaler();
        private FFmpegCodec codec;

        public VideoDecoder(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Opens the decoder anew with the stream headers, if any, as its extradata.
        /// </summary>
        public StatusCode Init(byte[] headers)
        {
            try
            {
                if (codec != null)
                    codec.Dispose();
                codec = FFmpegCodec.Decoder(name, headers);
                return StatusCode.Ok;
            }
            catch (InvalidOperationException)
            {
                codec = null;
                return Status.Error;
            }
        }

        public StatusCode Decode(byte[] data, int length, out VideoPacket packet)
        {
            packet = new VideoPacket();
            if (codec == null)
                return Status.Error;
            var input = new byte[length];
            Buffer.BlockCopy(data, 0, input, 0, length);
            byte[] picture = null;
            int width = 0, height = 0;
            codec.Decode(input, frame =>
            {
                picture = scaler.ToBgr(frame);
                width = Marshal.ReadInt32(frame, FFmpegCodec.FrameWidth);
                height = Marshal.ReadInt32(frame, FFmpegCodec.FrameHeight);
            });
            packet.Width = width;
            packet.Height = height;
            packet.FrameRate = codec.FrameRate;
            return (StatusCode)output.Output(picture, out packet.DataPtr, out packet.DataSize);
        }

        public void Dispose()
        {
            if (codec != null)
                codec.Dispose();
            scaler.Dispose();
            output.Dispose();
        }
    }

    /// <summary>
    /// Reads a media file through Debian's ffprobe (its streams) and ffmpeg (its first video
    /// stream as pictures, its first audio stream as 16-bit PCM in 20 ms pieces).
    /// </summary>
    internal sealed class MediaReader : IDisposable
    {
        private readonly string path;
        private readonly NativeBuffer videoOutput = new NativeBuffer();
        private readonly NativeBuffer audioOutput = new NativeBuffer();
        private Process videoProcess, audioProcess;
        private long frameIndex;

        public VideoStreamInfo Video;
        public AudioStreamInfo Audio;

        private MediaReader(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Null when ffprobe finds no audio or video stream in the file.
        /// </summary>
        public static MediaReader Open(string path)
        {
            var reader = new MediaReader(path);
            Process probe = Start("ffprobe", "-v error -show_entries stream=codec_type,width,height,avg_frame_rate,sample_rate,channels -of compact", path, "");
            string[] lines = probe.StandardOutput.ReadToEnd().Split('\n');
            probe.WaitForExit();
            foreach (string line in lines)
            {
                var fields = new Dictionary<string, string>();
                foreach (string field in line.Split('|'))
                {
                    int equals = field.IndexOf('=');
                    if (equals > 0)
                        fields[field.Substring(0, equals)] = field.Substring(equals + 1).Trim();
                }
                string type;
                if (!fields.TryGetValue("codec_type", out type))
                    continue;
                if (type == "video" && reader.Video.Width == 0)
                {
                    reader.Video.Width = int.Parse(fields["width"]);
                    reader.Video.Height = int.Parse(fields["height"]);
                    string[] rate = fields["avg_frame_rate"].Split('/');
                    double den = double.Parse(rate[1], CultureInfo.InvariantCulture);
                    reader.Video.FrameRate = den > 0 ? double.Parse(rate[0], CultureInfo.InvariantCulture) / den : 0;
                }
                else if (type == "audio" && reader.Audio.SampleRate == 0)
                {
                    reader.Audio.SampleRate = int.Parse(fields["sample_rate"]);
                    reader.Audio.Channels = int.Parse(fields["channels"]);
                    reader.Audio.BitsPerSample = 16;
                }
            }
            return probe.ExitCode == 0 && (reader.Video.Width > 0 || reader.Audio.SampleRate > 0) ? reader : null;
        }

        public StatusCode NextVideo(out VideoPacket packet)
        {
            packet = new VideoPacket { Width = Video.Width, Height = Video.Height, FrameRate = Video.FrameRate };
            if (Video.Width == 0)
                return Status.Error;
            if (videoProcess == null)
                videoProcess = Start("ffmpeg", "-nostdin -v error -i", path, "-map 0:v:0 -f rawvideo -pix_fmt bgr24 pipe:1");
            byte[] picture = Read(videoProcess, Video.Width * Video.Height * 3);
            if (picture.Length < Video.Width * Video.Height * 3)
                return Status.Error;
            packet.TimeStamp = Video.FrameRate > 0 ? frameIndex++ / Video.FrameRate : 0;
            return (StatusCode)videoOutput.Output(picture, out packet.DataPtr, out packet.DataSize);
        }

        public StatusCode NextAudio(out AudioPacket packet)
        {
            packet = new AudioPacket();
            if (Audio.SampleRate == 0)
                return Status.Error;
            if (audioProcess == null)
                audioProcess = Start("ffmpeg", "-nostdin -v error -i", path, "-map 0:a:0 -f s16le -acodec pcm_s16le pipe:1");
            byte[] pcm = Read(audioProcess, Audio.SampleRate / 50 * Audio.Channels * 2);
            return (StatusCode)audioOutput.Output(pcm, out packet.DataPtr, out packet.DataSize);
        }

        /// <summary>
        /// Starts the program with the file between the two parts of its arguments; its output
        /// is read through a pipe.
        /// </summary>
        private static Process Start(string program, string argumentsBefore, string path, string argumentsAfter)
        {
            string file = "\"" + path.Replace("\"", "\\\"") + "\"";
            var start = new ProcessStartInfo(program, argumentsBefore + " " + file + " " + argumentsAfter)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            return Process.Start(start);
        }

        /// <summary>
        /// Reads up to count bytes; fewer only at the end of the stream.
        /// </summary>
        private static byte[] Read(Process process, int count)
        {
            var data = new byte[count];
            Stream stream = process.StandardOutput.BaseStream;
            int read = 0, got;
            while (read < count && (got = stream.Read(data, read, count - read)) > 0)
                read += got;
            Array.Resize(ref data, read);
            return data;
        }

        public void Dispose()
        {
            foreach (Process process in new[] { videoProcess, audioProcess })
            {
                if (process == null)
                    continue;
                // The process may end between the check and the kill; Mono then says it is not
                // found.
                try { if (!process.HasExited) process.Kill(); }
                catch (InvalidOperationException) { }
                catch (System.ComponentModel.Win32Exception) { }
                process.Dispose();
            }
            videoOutput.Dispose();
            audioOutput.Dispose();
        }
    }
}
