using System;
using System.IO;

using Ozeki.Common;
using Ozeki.Media.Audio.Waveform.Formats;


namespace Ozeki.Media.Audio.Converter
{
    /// <summary>
    /// Converts whole byte arrays through one ACM stream, feeding the codec in pieces no larger
    /// than its source buffer.
    /// </summary>
    internal class AudioDataConverter : IAudioDataConverter
    {
        #region Private Members
        private readonly ACMStream converter;
        private readonly WaveFormat sourceFormat;
        private readonly WaveFormat destinationFormat;
        private int blockAlign;
        private bool disposed;
        #endregion

        public WaveFormat SourceFormat { get { return sourceFormat; } }
        public WaveFormat DestinationFormat { get { return destinationFormat; } }
        public bool Disposed { get { return disposed; } }

        public AudioDataConverter(WaveFormat sourceFormat, WaveFormat destinationFormat)
        {
            converter = new ACMStream(sourceFormat, destinationFormat);
            this.sourceFormat = sourceFormat;
            this.destinationFormat = destinationFormat;
            // The converted size of one source block.
            this.blockAlign = converter.SourceToDest(sourceFormat.BlockAlign);
        }

        ~AudioDataConverter()
        {
            Dispose(false);
        }

        public byte[] Convert(byte[] source)
        {
            // Sized from the full source length, so any part that is not converted stays zero.
            byte[] result = new byte[this.converter.SourceToDest(source.Length)];
            MemoryStream memoryStream = new MemoryStream(source);
            int total = 0;

            long bytesToBeConverted = memoryStream.Length;
            // Round down to multiple of block align
            if (bytesToBeConverted % blockAlign != 0)
                bytesToBeConverted -= bytesToBeConverted % blockAlign;

            // Counts the source bytes read, as the destination may be larger than the source.
            while (memoryStream.Position < bytesToBeConverted)
            {
                // Each pass reads no more than the codec's source buffer holds.
                int sourceBytes = Math.Min(converter.SourceBuffer.Length, result.Length);
                int bytesRead = memoryStream.Read(converter.SourceBuffer, 0, sourceBytes);

                if (bytesRead == 0)
                    break;

                int extraBytes = 0;

                // Round up to multiple of block align
                if (bytesRead % sourceFormat.BlockAlign != 0)
                {
                    //If small conversion could get stuck forever!
                    bytesRead -= bytesRead % sourceFormat.BlockAlign;
                    bytesRead += sourceFormat.BlockAlign;

                    // Note the extra bytes that will be added to the end of the buffer
                    // to complete the block.
                    extraBytes = this.converter.SourceToDest(sourceFormat.BlockAlign);


                }

                int bytesUsed = 0;
                int bytesConverted = converter.Convert(bytesRead, out bytesUsed);

                // Bytes the codec did not consume are rewound, so the next pass reads them again.
                if (bytesUsed < bytesRead)
                    memoryStream.Position -= (bytesRead - bytesUsed);

                // Stops when the codec produces nothing, so the loop cannot spin without progress.
                if (bytesConverted <= 0)
                    break;

                // The copy is clipped so the result array is never overrun.
                int copyLength = result.Length - total;
                int length = Math.Min(bytesConverted, copyLength);
                Array.Copy(converter.DestBuffer, 0, result, total, length);
                total += length;

                if (extraBytes > 0)
                {
                    //In this case we clear the extra bytes
                    //we could save it in a queue or synthesize them
                    //in any case its better like this cause we care less about ample loss

                    Array.Clear(result, total - extraBytes, extraBytes);
                }
            }


            return result;
        }

        internal int DestToSource(int dest)
        {
            return this.converter.DestToSource(dest);
        }

        internal int SourceToDest(int source)
        {
            return this.converter.SourceToDest(source);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Exceptions from disposing the codec are swallowed. Because disposed stays false after a
        /// failure, a later call tries again.
        /// </summary>
        private void Dispose(bool disposing)
        {
            try
            {
                if (!this.disposed)
                {
                    this.converter.Dispose(); 

                    this.disposed = true;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
