using System.IO;

namespace Ozeki.Utils
{
    /// <summary>
    /// Reads bits and Exp-Golomb codes from a stream.
    /// </summary>
    public class BitReader
    {
        private readonly Stream stream;
        private readonly bool msbFirst;
        private int currentByte;
        private int bitsLeft;

        /// <param name="msbFirst">True to read the bits of each byte from the highest down.</param>
        public BitReader(Stream stream, bool msbFirst)
        {
            this.stream = stream;
            this.msbFirst = msbFirst;
        }

        /// <summary>
        /// Reads up to 32 bits, the first read bit the highest; past the end of the stream the
        /// bits read are 0.
        /// </summary>
        public uint ReadUnsignedBits(int count)
        {
            uint value = 0;
            for (int i = 0; i < count; i++)
                value = (value << 1) | ReadBit();
            return value;
        }

        /// <summary>
        /// Reads an unsigned Exp-Golomb code, ue(v).
        /// </summary>
        public uint ReadUnsignedGolomb()
        {
            int leadingZeros = 0;
            while (ReadBit() == 0 && leadingZeros < 32)
                leadingZeros++;
            return (uint)((1L << leadingZeros) - 1 + ReadUnsignedBits(leadingZeros));
        }

        /// <summary>
        /// Reads a signed Exp-Golomb code, se(v): 1, 2, 3, 4 give 1, -1, 2, -2.
        /// </summary>
        public int ReadSignedGolomb()
        {
            uint code = ReadUnsignedGolomb();
            return (code & 1) == 1 ? (int)((code + 1) / 2) : -(int)(code / 2);
        }

        private uint ReadBit()
        {
            if (bitsLeft == 0)
            {
                currentByte = stream.ReadByte();
                if (currentByte < 0)
                    return 0;
                bitsLeft = 8;
            }
            bitsLeft--;
            return (uint)(msbFirst ? currentByte >> bitsLeft : currentByte >> (7 - bitsLeft)) & 1;
        }
    }
}
