using System;

namespace Ozeki.Common
{
    /// <summary>
    /// A byte buffer of fixed capacity: reads take the oldest bytes, and writes past the
    /// capacity overwrite the oldest.
    /// </summary>
    public class CircularBufferStream : IDisposable
    {
        private readonly byte[] buffer;
        private int start;
        private int count;

        public CircularBufferStream(int capacity)
        {
            buffer = new byte[capacity];
        }

        /// <summary>
        /// Reads up to count bytes into the array; returns how many were read.
        /// </summary>
        public int Read(byte[] data, int offset, int count)
        {
            int read = Math.Min(count, this.count);
            for (int i = 0; i < read; i++)
                data[offset + i] = buffer[(start + i) % buffer.Length];
            start = (start + read) % buffer.Length;
            this.count -= read;
            return read;
        }

        public void Write(byte[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                buffer[(start + this.count) % buffer.Length] = data[offset + i];
                if (this.count < buffer.Length)
                    this.count++;
                else
                    start = (start + 1) % buffer.Length;
            }
        }

        public void Dispose()
        {
        }
    }
}
