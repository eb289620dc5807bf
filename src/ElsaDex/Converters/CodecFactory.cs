/*
 * Builds codec objects from a media format. Video encoders and decoders are picked directly from
 * the codec type, with null for types not handled. Audio encoders and decoders both go through
 * CreateWrapper, which picks an ICodec by audio type and wraps it in an AudioCodeWrapper. For a
 * decoder the wrapper's format is replaced by the mono 16-bit PCM it outputs, while an encoder
 * keeps the coded format. Callers must handle null, which is returned for PCM, telephone events,
 * unsupported iLBC timings and unlisted types.
 */
namespace ElsaDex.Converters {
    using Ozeki.Media;
    using Ozeki.Media.Codec;
    using Ozeki.Media.Audio;
    using Ozeki.Media.Video;
    using Ozeki.Media.Codec.G723;
    using Ozeki.Media.Codec.G726;
    using Ozeki.Media.Codec.G728;
    using Ozeki.Media.Codec.G729;
    using Ozeki.Media.Codec.GSM;
    using Ozeki.Media.Codec.H263;
    using Ozeki.Media.Codec.H264;
    using Ozeki.Media.Codec.iLBC;
    using Ozeki.Media.Codec.Speex;
    using Ozeki.Media.Codec.G722;
    using Ozeki.Media.Codec.L16;

    static class CodecFactory {

        /// <summary>
        /// This method could create different codecs depending on the VideoFormat object
        /// </summary>
        public static IVideoEncoder CreateVideoEncoder(VideoFormat format) {
            switch (format.CodecType) {
                case VideoType.H264: {
                    // H.264 is the only encoder here set up with size, frame rate and bitrate;
                    // profile and level are passed as well when the format is an H264VideoFormat.
                    var encoder = new Ozeki.Media.Codec.H264.H264Encoder();

                    var h264Format = format as H264VideoFormat;
                    if (h264Format == null) {
                        encoder.Init(format.Width, format.Height, format.MaxFramerate, format.MaxBitrate);
                    } else {
                        encoder.Init(h264Format.Width, h264Format.Height, h264Format.MaxFramerate, h264Format.MaxBitrate, h264Format.Profile, h264Format.Level);
                    }

                    return encoder;
                }

                // The H.263 encoders get their variant and no other settings here.
                case VideoType.H263_plus: {
                    return new Ozeki.Media.Codec.H263.H263Encoder(VideoType.H263_plus);
                }

                case VideoType.H263: {
                    return new Ozeki.Media.Codec.H263.H263Encoder(VideoType.H263);
                }

                default: {
                    return null;
                }
            }
        }

        /// <summary>
        /// This method could create different codecs depending on the VideoType value
        /// </summary>
        public static IVideoDecoder CreateVideoDecoder(VideoType codecType) {
            switch (codecType) {
                case VideoType.H264: {
                    return new H264Decoder();
                }

                // H.263 and H.263+ share one decoder type.
                case VideoType.H263:
                case VideoType.H263_plus: {
                    return new H263Decoder();
                }

                case VideoType.MPEG4: {
                    return new MPEG4Decoder();
                }

                default: {
                    return null;
                }
            }
        }

        /// <summary>
        /// This method could create different codecs depending on the AudioFormat object
        /// </summary>
        public static IAudioEncoder CreateAudioEncoder(AudioFormat format) {
            return CreateWrapper(format);
        }

        /// <summary>
        /// This method could create different codecs depending on the AudioFormat object
        /// </summary>
        public static IAudioDecoder CreateAudioDecoder(AudioFormat format) {
            return CreateWrapper(format, true);
        }

        /// <summary>
        /// isDecoder changes only the format given to the wrapper; the codec object is the same in
        /// both directions.
        /// </summary>
        private static AudioCodeWrapper CreateWrapper(AudioFormat format, bool isDecoder = false) {
            ICodec codec = null;

            switch (format.AudioCodecType) {
                case AudioType.PCM: {
                    return null; // we don't support PCM type, it is partent of all audio codec
                }

                case AudioType.PCMU: {
                    codec = new CodecG711uLaw();
                    break;
                }

                case AudioType.GSM: {
                    codec = new CodecGSM();
                    break;
                }

                case AudioType.G723: {
                    // G.723 and G.722 take the format's bitrate.
                    codec = new CodecG723(format.AudioCodecBitrate);
                    break;
                }

                case AudioType.PCMA: {
                    codec = new CodecG711ALaw();
                    break;
                }

                case AudioType.G722: {
                    codec = new CodecG722(format.AudioCodecBitrate);
                    break;
                }

                case AudioType.G728: {
                    codec = new CodecG728();
                    break;
                }

                // telephone_event gets no codec, so the null check below returns null.
                case AudioType.telephone_event: {
                    break;
                }

                case AudioType.G729: {
                    codec = new CodecG729();
                    break;
                }

                case AudioType.Speex_Narrowband: {
                    // Speex is built with the sample rate of its band: 8000, 16000 or 32000 Hz.
                    codec = new CodecSpeex(8000);
                    break;
                }

                case AudioType.iLBC: {
                    // Only 20 ms and 30 ms packetization are accepted; any other value leaves
                    // codec null.
                    if (format.PacketizationTime == 20) {
                        codec = new CodeciLBC(format.PacketizationTime);
                    } else if (format.PacketizationTime == 30) {
                        codec = new CodeciLBC(format.PacketizationTime);
                    }

                    break;
                }

                case AudioType.Speex_Wideband: {
                    codec = new CodecSpeex(16000);
                    break;
                }

                case AudioType.L16: {
                    // L16 takes the format's own sample rate and channel count.
                    codec = new CodecL16(format.SampleRate, format.Channels);
                    break;
                }

                case AudioType.G726_16: {
                    // The argument is the variant's bit rate, from 16000 to 40000 bit/s.
                    codec = new CodecG726(16000);
                    break;
                }

                case AudioType.G726_24: {
                    codec = new CodecG726(24000);
                    break;
                }

                case AudioType.G726_32: {
                    codec = new CodecG726(32000);
                    break;
                }

                case AudioType.G726_40: {
                    codec = new CodecG726(40000);
                    break;
                }

                case AudioType.Speex_Ultrawideband: {
                    codec = new CodecSpeex(32000);
                    break;
                }
            }

            if (codec == null) {
                return null;
            }

            // A decoder outputs PCM, so its label is rebuilt at the codec's sample rate. Example:
            // G.722 at any bitrate gives 16000 Hz mono 16-bit PCM with the input's packetization
            // time.
            if (isDecoder) {
                int sampleRate;
                switch (format.AudioCodecType) {
                    case AudioType.G722:
                    case AudioType.Speex_Wideband:
                        sampleRate = 16000;
                        break;
                    case AudioType.L16:
                        sampleRate = format.SampleRate;
                        break;
                    // G.726 codes 8000 Hz speech at each of its bit rates.
                    case AudioType.G726_16:
                    case AudioType.G726_24:
                    case AudioType.G726_32:
                    case AudioType.G726_40:
                        sampleRate = 8000;
                        break;
                    case AudioType.Speex_Ultrawideband:
                        sampleRate = 32000;
                        break;
                    default:
                        // 8000 Hz covers PCMU, PCMA, GSM, G.723, G.728, G.729, Speex narrowband
                        // and iLBC.
                        sampleRate = 8000;
                        break;
                }

                // Mono, 16-bit samples, with the packetization time carried over from the coded
                // format.
                format = new AudioFormat(
                    sampleRate,
                    1 /*http://www.voip-info.org/wiki/view/Asterisk+SDP*/,
                    16 /*http://www.voip-info.org/wiki/view/Asterisk+SDP*/,
                    format.PacketizationTime,
                    AudioType.PCM,
                    0);
            }

            // An encoder's wrapper keeps the coded format, so its output is labelled with that
            // format and its input buffer is sized from it.
            return new AudioCodeWrapper(codec, format);
        }
    }
}
