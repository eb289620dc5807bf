/*
 * Extension methods that convert between 16-bit samples, floats and raw bytes, using
 * Buffer.BlockCopy in platform byte order for array copies and an explicit little-endian read for
 * bytes to floats.
 */
using System.Runtime.CompilerServices;

namespace Ozeki.Common
{
    /// <summary>
    /// This class contains different converter static methods.
    /// </summary>
    internal static class Converters
    {
        public static byte[] ToByteArray(this short[] array)
        {
            var byteArray = new byte[array.Length * 2];
            System.Buffer.BlockCopy(array, 0, byteArray, 0, byteArray.Length);
            return byteArray;
        }
        public static short[] ToShortArray(this byte[] array)
        {
            var shortArray = new short[array.Length / 2];
            // An odd trailing byte is left out.
            System.Buffer.BlockCopy(array, 0, shortArray, 0, shortArray.Length * 2);
            return shortArray;
        }

        public static float[] ToFloatArray(this byte[] array)
        {
            var floatArray = new float[array.Length / 2];

            // Calculate sample value
            for (int i = 0; i + 2 <= array.Length; i += 2)
            {
                // Joins a little-endian byte pair into a signed sample; for example bytes 0x00,
                // 0x80 give -32768.
                short s = (short)((array[i + 1] << 8) | array[i]);

                // Scales into [-1, 1): -32768 maps to -1.0 and 32767 to about 0.99997.
                float sample = s / 32768.0f;
                floatArray[i / 2] = sample;
            }

            return floatArray;
        }

        public static byte[] ToByteArray(this float[] array)
        {
            var byteArray = new byte[array.Length * 4];
            // Copies each float's raw 4-byte form; this is not the inverse of ToFloatArray.
            System.Buffer.BlockCopy(array, 0, byteArray, 0, byteArray.Length);
            return byteArray;
        }
    }
}
