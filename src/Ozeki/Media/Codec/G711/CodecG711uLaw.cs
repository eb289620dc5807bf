using System;
using NAudio.Codecs;

namespace Ozeki.Media.Codec
{
    /// <summary>
    /// G.711 u-law: one byte per sample, through NAudio.
    /// </summary>
    public class CodecG711uLaw : AudioCodecBase
    {
        public CodecG711uLaw()
            : base(CodecPayloadType.PCMU, "PCMU", 8000, 64000)
        {
        }

        public override byte[] Encode(byte[] data)
        {
            short[] samples = Ozeki.Common.Converters.ToShortArray(data);
            var encoded = new byte[samples.Length];
            // NAudio negates negative samples in 16 bits, so -32768 is handed on as -32767.
            for (int i = 0; i < samples.Length; i++)
                encoded[i] = MuLawEncoder.LinearToMuLawSample(Math.Max(samples[i], (short)-short.MaxValue));
            return encoded;
        }

        public override byte[] Decode(byte[] data)
        {
            var samples = new short[data.Length];
            for (int i = 0; i < data.Length; i++)
                samples[i] = MuLawDecoder.MuLawToLinearSample(data[i]);
            return Ozeki.Common.Converters.ToByteArray(samples);
        }
    }
}
