using System;

namespace Ozeki.Media.Video
{
    /// <summary>
    /// VideoCaptureEventArgs stores the data of a picture which captured from the video device.
    /// <para>Attribute SampleData stores the byte array of the picture, which must be manually closed when data no needed!</para>
    /// <para>Attributes Buffer, Width, and Height are unmanaged, hence only temporary. They are are also used for snapshots.</para>
    /// </summary>
    public class VideoCaptureEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the byte array of the captured picture. The data will be in the pixel format defined in the VideoDeviceFormat.
        /// </summary>
        public byte[] SampleData { get; private set; }

        /// <summary>
        /// Gets the structure which stores the captured pictures pixel data.
        /// </summary>
        public IntPtr Buffer { get; private set; }

        /// <summary>
        /// Gets the width of the captured picture.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Gets the height of the captured picture.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Creates a new VideoCapturEventArgs.
        /// </summary>
        public VideoCaptureEventArgs()
        {
        }

        /// <summary>
        /// Creates a new instance of VideoCapturEventArgs from the required data.
        /// </summary>
        /// <param name="buffer">The captured picture's data buffer (an unmanaged pointer).</param>
        /// <param name="data">a byte array of the pixel data.</param>
        /// <param name="width">The pictures width.</param>
        /// <param name="height">The pictures height.</param>
        internal VideoCaptureEventArgs(IntPtr buffer, byte[] data, int width, int height)
        {
            // The pointer is stored without copying. The raw buffer, Width and Height are valid
            // only while the capture callback owns that memory, while SampleData is a managed
            // copy. The parameterless constructor leaves every property at its default: null
            // array, zero pointer and zero size.
            Buffer = buffer;
            SampleData = data;
            Width = width;
            Height = height;
        }
    }
}
