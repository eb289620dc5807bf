/*
 * Combines two mono audio inputs into one stereo stream. Bytes arriving on either receiver are
 * appended to that side's circular buffer under the shared Sync lock. Every timer tick, one input
 * packet's worth of bytes is taken from each buffer, turned into 16-bit samples, interleaved
 * left/right and sent with a two-channel format. The timer starts in the constructor, so ticks
 * begin as soon as the object exists. Dispose stops the timer before it releases the receivers and
 * buffers.
 */
using System;
using Ozeki.Common;

namespace Ozeki.Media.MediaHandlers {
    /// <summary>
    /// The StereoMixer accepts audio data on both its channels, 
    /// mixes them into a stereo stream and send the stream forwards.
    /// </summary>
    public class StereoMixer : TimerBasedMediaHandler {

        #region --Fields--

        /// <summary>
        /// Holds left-side bytes between their arrival and the next tick that consumes them.
        /// </summary>
        private CircularBufferStream _leftBuffer;

        private CircularBufferStream _rightBuffer;

        private GenericAudioReceiver _leftChannel;

        private GenericAudioReceiver _rightChannel;

        private AudioFormat _format;

        /// <summary>
        /// Same as the input format except for two channels, so each sent packet carries twice the
        /// bytes of one input packet.
        /// </summary>
        private AudioFormat _outFormat;

        private int _readyCounter;

        #endregion

        #region --Constructors--

        /// <summary>
        /// Initializes a new instance of the StereoMixer class with PCM audio format.
        /// </summary>
        public StereoMixer() 
            : this(new AudioFormat(AudioType.PCM)) {
        }

        /// <summary>
        /// Initializes a new instance of the StereoMixer class.
        /// </summary>
        /// <param name="format">The audio format</param>
        public StereoMixer(AudioFormat format) : base((uint)format.PacketizationTime) {
            _format = format;
            _outFormat = new AudioFormat(format.SampleRate, 2, format.BitRate, format.PacketizationTime,format.AudioCodecType,format.AudioCodecBitrate);
            int buffersize = _format.GetByteSize();
            _leftChannel = new GenericAudioReceiver(format);
            _rightChannel = new GenericAudioReceiver(format);
            // Each buffer holds 500 packets' worth of bytes; for example, a 320-byte packet gives
            // a capacity of 160,000 bytes per side.
            _leftBuffer = new CircularBufferStream(buffersize * 500);
            _rightBuffer = new CircularBufferStream(buffersize * 500);

            _leftChannel.DataReceived += _leftChannel_DataReceived;
            _rightChannel.DataReceived += _rightChannel_DataReceived;
            // The timer runs from construction onward, so a tick can happen before any data has
            // been written to the buffers.
            StartTimer();
        }
        
        #endregion

        #region --Properties--
        
        /// <summary>
        /// Gets the left channel.
        /// </summary>
        public IAudioReceiver LeftChannel {
            get { return _leftChannel; }
        }

        /// <summary>
        /// Gets the right channel.
        /// </summary>
        public IAudioReceiver RightChannel {
            get { return _rightChannel; }
        }
        #endregion

        #region --Methods--

        /// <summary>
        /// Timer tick method
        /// </summary>
        /// <param name="timeStamp">Timer time stamp</param>
        protected override void TimerTick(uint timeStamp) {
            // Each tick reads exactly one packet's size per side, which matches the timer period
            // taken from PacketizationTime.
            byte[] leftData = new byte[_format.GetByteSize()];
            byte[] rightData = new byte[_format.GetByteSize()];
            // A single lock covers both reads and the send, so a handler cannot write between the
            // left and right reads.
            lock (Sync) {
                _leftBuffer.Read(leftData, 0, leftData.Length);
                _rightBuffer.Read(rightData, 0, rightData.Length);

                short[] leftSamples = Ozeki.Common.Converters.ToShortArray(leftData);
                short[] rightSamples = Ozeki.Common.Converters.ToShortArray(rightData);
                short[] data = Interleave(leftSamples, rightSamples);
                byte[] outdata = Ozeki.Common.Converters.ToByteArray(data);

                SendMediaData(new AudioData(_outFormat, outdata, timeStamp));
            }
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        /// <param name="disposing">Indicator of disposing</param>
        protected override void Dispose(bool disposing) {
            // Stopping the timer and detaching the handlers first keeps ticks and late writes from
            // touching the buffers disposed below.
            StopTimer();
            _leftChannel.DataReceived -= _leftChannel_DataReceived;
            _rightChannel.DataReceived -= _rightChannel_DataReceived;
            LeftChannel.Dispose();
            RightChannel.Dispose();
            _leftChannel.Dispose();
            _rightChannel.Dispose();
            _leftBuffer.Dispose();
            _rightBuffer.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Appends the raw bytes as received; the handler does not check their format or length.
        /// </summary>
        void _leftChannel_DataReceived(object sender, AudioData e) {
            lock (Sync) {
                _leftBuffer.Write(e.Data, 0, e.Data.Length);
            }
        }

        void _rightChannel_DataReceived(object sender, AudioData e) {
            lock (Sync) {
                _rightBuffer.Write(e.Data, 0, e.Data.Length);
            }
        }

        /// <summary>
        /// The output has twice the left array's length, and the loop runs over left's length; for
        /// example, left {1,2} and right {3,4} give {1,3,2,4}.
        /// </summary>
        private short[] Interleave(short[] left, short[] right) {
            short[] interleaved = new short[left.Length * 2];
            for (int i = 0; i < left.Length; i++) {
                interleaved[i * 2] = left[i];
                interleaved[i * 2 + 1] = right[i];
            }
            return interleaved;
        }

        #endregion
    }
}
