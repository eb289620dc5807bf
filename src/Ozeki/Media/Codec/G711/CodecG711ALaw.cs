using System;
using NAudio.Codecs;

namespace Ozeki.Media.Codec
{
    /// <summary>
    /// G.711 A-law: one byte per sample, through NAudio.
    /// </summary>
    public class CodecG711ALaw : AudioCodecBase
    {
        public CodecG711ALaw()
            : base(CodecPayloadType.PCMA, "PCMA", 8000, 64000)
        {
        }

        public override byte[] Encode(byte[] data)
        {
            short[] samples = Ozeki.Common.Converters.ToShortArray(data);
            var encoded = new byte[samples.Length];
            // NAudio negates negative samples in 16 bits, so -32768 is handed on as -32767.
            for (int i = 0; i < samples.Length; i++)
                encoded[i] = ALawEncoder.LinearToALawSample(Math.Max(samples[i], (short)-short.MaxValue));
            return encoded;
        }

        public override byte[] Decode(byte[] data)
        {
            var samples = new short[data.Length];
            for (int i = 0; i < data.Length; i++)
                samples[i] = ALawDecoder.ALawToLinearSample(data[i]);
            return Ozeki.Common.Converters.ToByteArray(samples);
        }
    }
}
