/*
 * Maps a media format to a codec object. Video formats go by codec type to H.264, H.263 or MPEG-4
 * encoders and decoders. Audio formats get a byte-level codec wrapped in AudioCodeWrapper. Audio
 * encoders and decoders come from the same switch and differ only in the wrapper's stored format,
 * so encoded output carries the target format while decoded output is labelled PCM. Any type
 * without a case returns null, which the caches treat as unsupported.
 */
using Ozeki.Media.Audio;
using Ozeki.Media.Codec;
using Ozeki.Media.Codec.G723;
using Ozeki.Media.Codec.G726;
using Ozeki.Media.Codec.G728;
using Ozeki.Media.Codec.G729;
using Ozeki.Media.Codec.GSM;
using Ozeki.Media.Codec.H263;
using Ozeki.Media.Codec.H264;
using Ozeki.Media.Codec.iLBC;
using Ozeki.Media.Codec.L16;
using Ozeki.Media.Codec.Speex;
using Ozeki.Media.Video;

namespace Ozeki.Media.Converters
{
	internal static class CodecFactory
	{
		public static IVideoEncoder CreateVideoEncoder(VideoFormat format)
		{
			switch (format.CodecType)
			{
				case VideoType.H264:
					H264Encoder h264Encoder = new H264Encoder();
					
					// A plain VideoFormat carries no profile or level, so the shorter Init is
					// used; an H264VideoFormat also passes its profile and level.
					H264VideoFormat h264Format = format as H264VideoFormat;
					if (h264Format == null)
					{
						h264Encoder.Init(format.Width, format.Height, format.MaxFramerate, format.MaxBitrate);
						return h264Encoder;
					}

					h264Encoder.Init(h264Format.Width, h264Format.Height, h264Format.MaxFramerate, h264Format.MaxBitrate, h264Format.Profile, h264Format.Level);
					
					return h264Encoder;
				case VideoType.H263_plus:
					return new Ozeki.Media.Codec.H263.H263Encoder(VideoType.H263_plus);
				case VideoType.H263:
					return new Ozeki.Media.Codec.H263.H263Encoder(VideoType.H263);
				default:
					return null;
			}
		}

		/// <summary>
		/// Decoders are chosen by codec type alone, and H263 and H263_plus share one decoder class.
		/// MPEG4 has a decoder here but no encoder.
		/// </summary>
		public static IVideoDecoder CreateVideoDecoder(VideoType codecType)
		{
			switch (codecType)
			{
				case VideoType.H264:
					return new H264Decoder();
				case VideoType.H263:
				case VideoType.H263_plus:
					return new H263Decoder();
				case VideoType.MPEG4:
					return new MPEG4Decoder();
				default:
					return null;
			}
		}

		public static IAudioEncoder CreateAudioEncoder(AudioFormat format)
		{
			return CreateWrapper(format);
		}

		public static IAudioDecoder CreateAudioDecoder(AudioFormat format)
		{
			return CreateWrapper(format, true);
		}

		private static AudioCodeWrapper CreateWrapper(AudioFormat format, bool isDecoder = false)
		{
			Ozeki.Media.Codec.ICodec codec = null;
			switch (format.AudioCodecType)
			{
				// PCM needs no codec, so no wrapper is made and callers get null.
				case AudioType.Unknown:
				case AudioType.PCM:
					return null;

				case AudioType.PCMU:
					codec = new CodecG711uLaw();
					break;

				case AudioType.GSM:
					codec = new CodecGSM();
					break;

				case AudioType.G723:
					codec = new CodecG723(format.AudioCodecBitrate);
					break;

				case AudioType.PCMA:
					codec = new CodecG711ALaw();
					break;

				case AudioType.G722:
					codec = new Ozeki.Media.Codec.G722.CodecG722(format.AudioCodecBitrate);
					break;

				case AudioType.G728:
					codec = new CodecG728();
					break;

				case AudioType.G729:
					codec = new CodecG729();
					break;

				// The Speex constructors get 8000, 16000 or 32000 for narrow, wide and ultrawide
				// band, and the decoder rate switch below uses the same values.
				case AudioType.Speex_Narrowband:
					codec = new CodecSpeex(8000);
					break;

				case AudioType.iLBC:
					// Only packetization times of 20 and 30 build an iLBC codec. Any other value
					// leaves codec null, so the method returns null.
					if (format.PacketizationTime == 20)
					{
						codec = new CodeciLBC(format.PacketizationTime);
					}
					else if (format.PacketizationTime == 30)
					{
						codec = new CodeciLBC(format.PacketizationTime);
					}
	
					break;

				case AudioType.Speex_Wideband:
					codec = new CodecSpeex(16000);
					break;

				case AudioType.L16:
					codec = new CodecL16(format.SampleRate, format.Channels);
					break;

				// Each G726 variant passes its type suffix times 1000, for example 32000 for
				// G726_32.
				case AudioType.G726_16:
					codec = new CodecG726(16000);
					break;

				case AudioType.G726_24:
					codec = new CodecG726(24000);
					break;

				case AudioType.G726_32:
					codec = new CodecG726(32000);
					break;

				case AudioType.G726_40:
					codec = new CodecG726(40000);
					break;

				case AudioType.Speex_Ultrawideband:
					codec = new Ozeki.Media.Codec.Speex.CodecSpeex(32000);
					break;

				default:
					break;
			}
			if (codec == null)
			{
				return null;
			}
			// A decoder outputs raw audio, so its wrapper format is replaced by mono 16-bit PCM.
			// The sample rate comes from the codec type, with 8000 as the fallback. For example,
			// G722 gives 16000, and G726_32 and GSM give 8000.
			if (isDecoder)
			{
				int sampleRate = 0;
				switch (format.AudioCodecType)
				{
					case AudioType.G722:
					case AudioType.Speex_Wideband:
						sampleRate = 16000;
						break;

					case AudioType.L16:
						sampleRate = format.SampleRate;
						break;

					case AudioType.Speex_Ultrawideband:
						sampleRate = 32000;
						break;

					default:
						sampleRate = 8000;
						break;
				}
				// Only the packetization time carries over from the coded format. For L16 the
				// sample rate also carries over through the switch above.
				format = new AudioFormat(sampleRate, 1, 16, format.PacketizationTime, AudioType.PCM, 0);
			}
			return new AudioCodeWrapper(codec, format);
		}
	}
}
