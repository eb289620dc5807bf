using System;
using System.Collections.Generic;

namespace VELVENIXCommon.Codec
{
    /// <summary>
    /// Cuts byte arrays into pieces and joins pieces back.
    /// </summary>
    public static class ArrayUtil
    {
        /// <summary>
        /// Cuts the array into pieces of the given size; the last piece holds what is left.
        /// </summary>
        public static List<byte[]> Split(byte[] data, int size)
        {
            var pieces = new List<byte[]>();
            for (int offset = 0; offset < data.Length; offset += size)
            {
                var piece = new byte[Math.Min(size, data.Length - offset)];
                Buffer.BlockCopy(data, offset, piece, 0, piece.Length);
                pieces.Add(piece);
            }
            return pieces;
        }

        /// <summary>
        /// Joins the pieces into one array, in order.
        /// </summary>
        public static byte[] Aggregate(List<byte[]> pieces)
        {
            int length = 0;
            foreach (byte[] piece in pieces)
                length += piece.Length;

            var result = new byte[length];
            int offset = 0;
            foreach (byte[] piece in pieces)
            {
                Buffer.BlockCopy(piece, 0, result, offset, piece.Length);
                offset += piece.Length;
            }
            return result;
        }
    }
}
