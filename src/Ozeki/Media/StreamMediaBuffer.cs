using System;
using System.Collections.Generic;

namespace Ozeki.Media
{
    /// <summary>
    /// A media buffer that holds the bytes put in as one stream and hands them out in order.
    /// </summary>
    public class StreamMediaBuffer : IMediaBuffer
    {
        private readonly Queue<byte> bytes = new Queue<byte>();
        private readonly object sync = new object();
        private readonly int outputDataSize;

        public StreamMediaBuffer(int outputDataSize)
        {
            this.outputDataSize = outputDataSize;
        }

        public void Put(byte[] data)
        {
            lock (sync)
            {
                foreach (byte b in data)
                    bytes.Enqueue(b);
            }
        }

        /// <summary>
        /// Gives the next piece of the fixed size, or null while less than that is held.
        /// </summary>
        public byte[] Get()
        {
            lock (sync)
                return bytes.Count < outputDataSize ? null : Take(outputDataSize);
        }

        /// <summary>
        /// Gives up to dataSize bytes, or null when the buffer is empty.
        /// </summary>
        public byte[] Get(int dataSize)
        {
            lock (sync)
                return bytes.Count == 0 ? null : Take(Math.Min(dataSize, bytes.Count));
        }

        private byte[] Take(int size)
        {
            byte[] result = new byte[size];
            for (int i = 0; i < size; i++)
                result[i] = bytes.Dequeue();
            return result;
        }

        public void Dispose()
        {
            lock (sync)
                bytes.Clear();
        }
    }
}
