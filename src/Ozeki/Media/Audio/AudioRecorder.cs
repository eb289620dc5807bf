/*
 * Captures audio from a waveIn device using a ring of ozWaveInBuffer objects and a dedicated
 * worker thread. Start opens the device, builds the ring, queues every buffer with Record, starts
 * capture, and launches ThreadProc. ThreadProc calls WaitFor on each buffer in turn, passes its
 * data through _doneProc to InternalDataArrived, and requeues the buffer. InternalDataArrived
 * copies the native data into a managed array; OnDataAvailable zeroes that array when muted, feeds
 * it to the SampleAggregator (which updates Level), and raises DataAvailable. Stop and Dispose
 * both shut down through CloseWaveInDevice, which signals the thread, resets the device, joins the
 * thread, frees the buffers and closes the handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media.Audio.MMInterop;
using Ozeki.Media.Audio.Waveform;
using Ozeki.Media.Audio.Waveform.Formats;
using Ozeki.Media.Audio.Waveform.WaveIn;

namespace Ozeki.Media.Audio
{
    /// <summary>
    /// Without the error flag this attribute produces only a compiler warning, so the class stays
    /// usable.
    /// </summary>
    [Obsolete("Nem ezt használjuk, csak amolyan backupnak maradt benn.")]
    internal class AudioRecorder : IWaveIn
    {
        #region Private Members
        /// <summary>
        /// Set by waveInOpen in Start and returned to zero in the finally block of
        /// CloseWaveInDevice.
        /// </summary>
        private IntPtr _waveInHandle;
        /// <summary>
        /// Holding the callback in a field keeps it reachable for as long as this recorder exists,
        /// while the open device still refers to it.
        /// </summary>
        private readonly WaveCallback _callback;
        private Thread _thread;
        /// <summary>
        /// Invoked by ThreadProc for each filled buffer; Dispose sets it to null.
        /// </summary>
        private BufferDoneEventHandler _doneProc;
        /// <summary>
        /// buffers is the head of a circular linked list; currentBuffer is the buffer selected most
        /// recently and is null before the first selection after a FreeBuffers call.
        /// </summary>
        private ozWaveInBuffer buffers, currentBuffer;
        private int _bufferSize;
        private readonly int _bufferCount;
        /// <summary>
        /// Cleared in Start before the thread is launched and set in CloseWaveInDevice to end the
        /// ThreadProc loop.
        /// </summary>
        private bool _finished;
        private readonly WaveFormat _waveFormat;
        private int _deviceID;
        private float _volume;
        private float _level;
        private bool _muted;
        private SampleAggregator _sampleAggregator;
        private bool _isRecording;
        private bool _disposed;
        #endregion


        public bool IsRecording { get { return _isRecording; } }

        public int DeviceID { get { return _deviceID; } }

        /// <summary>
        /// Read only by CreateBuffers, so a new size takes effect at the next Start.
        /// </summary>
        public int BufferSize { get { return _bufferSize; } set { _bufferSize = value; } }

        public float Volume
        {
            get
            {
                return _volume;
            }
            set
            {
                _volume = value;
            }
        }

        public bool Muted
        {
            get
            {
                return _muted; ;
            }
            set
            {
                _muted = value;
            }
        }

        public float Level
        {
            get { return _level; }
            // Any value set here is replaced on the aggregator's next calculation.
            set { _level = value; }
        }

        public WaveFormat WaveFormat { get { return _waveFormat; } }

        #region C'tor

        public AudioRecorder() : this(new WaveFormat())
        { }

        public AudioRecorder(WaveFormat waveFormat)
        {
            _waveFormat = waveFormat;



            // The ring has three buffers of 320 bytes each, and capture uses device 0 until
            // ChangeDevice is called.
            _bufferSize = 320;

            _bufferCount = 3;

            _deviceID = 0;

            _callback = ozWaveInBuffer.Callback;
            _doneProc += InternalDataArrived;

            _volume = 100;
            _muted = false;

            _isRecording = false;

            // Passes a tenth of the sample rate to the aggregator; for example, 8000 Hz gives 800.
            int calcInterval = _waveFormat.SampleRate / 10;
            _sampleAggregator = new SampleAggregator(calcInterval);
            _sampleAggregator.LevelCalculated += SampleAggregator_LevelCalculated;
        }

        #endregion

        #region IWaveIn Members
        public event EventHandler<WaveInDataEventArgs> DataAvailable;

        public event EventHandler Stopped;

        public event EventHandler<GenericEventArgs<float>> LevelChanged;


        #endregion

        #region IDevice Members

        public void Start()
        {
            if (_isRecording) return;

            // Clears any thread, buffers and handle left from an earlier session before opening
            // the device again.
            CloseWaveInDevice();
            MMResultHelper.Try(WaveInterop.waveInOpen(out _waveInHandle, (IntPtr)_deviceID, _waveFormat, _callback, IntPtr.Zero, WaveInOutOpenFlags.CALLBACK_FUNCTION));

            // The buffers are built with the handle, so the device must be opened first, and they
            // are queued before waveInStart.
            CreateBuffers();
            MMResultHelper.Try(WaveInterop.waveInStart(_waveInHandle));
            _isRecording = true;

            // Must be false before the thread starts, or ThreadProc would exit immediately.
            _finished = false;
            _thread = new Thread(new ThreadStart(ThreadProc));
            _thread.Start();
        }

        public void Pause()
        {
        }

        public void Stop()
        {
            // Stopping capture before CloseWaveInDevice means no new data is recorded while the
            // thread is being shut down.
            if (!_isRecording) return;

            MMResultHelper.Try(WaveInterop.waveInStop(_waveInHandle));

            CloseWaveInDevice();

            _isRecording = false;
        }

        public void ChangeDevice(int deviceId)
        {
            var oldDeviceId = this._deviceID;
            this._deviceID = deviceId;

            // The device restarts only when it is recording and the id actually changes; otherwise
            // the id is simply stored for the next Start.
            if (this._isRecording && oldDeviceId != deviceId)
            {
                this.Stop();
                this.Start();
            }
        }

        public void ChangeFormat(WaveFormat waveFormat)
        {
        }

        #endregion

        private void CloseWaveInDevice()
        {
            // Does nothing if no capture thread exists, as before the first Start or after a
            // previous close.
            if (_thread != null)
            {
                try
                {
                    _finished = true; // setting this will tell the thread to terminate
                    if (_waveInHandle != IntPtr.Zero)
                    {
                        // Returns pending buffers to the application, so a WaitFor that is
                        // blocking in ThreadProc can finish and the thread can see _finished.
                        WaveInterop.waveInReset(_waveInHandle);
                    }
                    _thread.Join(); // so wait for it to stop
                    // The buffers are freed only after Join, so the worker thread no longer
                    // touches them when they are disposed.
                    FreeBuffers();
                    if (_waveInHandle != IntPtr.Zero)
                    {
                        WaveInterop.waveInClose(_waveInHandle);
                    }
                }
                finally
                {
                    // These are cleared in finally so that a later Start does not reuse a stale
                    // thread or handle even if shutdown throws.
                    _thread = null;
                    _waveInHandle = IntPtr.Zero;
                }

            }
        }

        /// <summary>
        /// Waits for the next buffer in the ring and hands its data to _doneProc unless shutdown
        /// has begun. It then requeues the buffer, so a slow handler delays refilling; once
        /// shutdown has begun the buffer is not requeued, so it can be freed.
        /// </summary>
        private void ThreadProc()
        {
            while (!_finished)
            {
                Advance();
                if (_doneProc != null && !_finished)
                {
                    _doneProc(currentBuffer.Data, currentBuffer.Size);
                }
                if (!_finished)
                    currentBuffer.Record();
            }
        }

        private void CreateBuffers()
        {
            // Each pass moves currentBuffer forward from the head; with three buffers A, B and C,
            // the loop queues A, B and C and leaves currentBuffer on C, so the first Advance in
            // ThreadProc waits on A.
            AllocateBuffers(_bufferSize, _bufferCount);
            for (int n = 0; n < _bufferCount; n++)
            {
                SelectNextBuffer();
                currentBuffer.Record();
            }
        }

        private void AllocateBuffers(int bufferSize, int bufferCount)
        {
            FreeBuffers();
            // With a count of zero or less, buffers stays null, and FreeBuffers and
            // SelectNextBuffer then have nothing to walk.
            if (bufferCount > 0)
            {
                buffers = new ozWaveInBuffer(_waveInHandle, bufferSize);

                ozWaveInBuffer working = buffers;
                try
                {
                    for (int i = 1; i < bufferCount; i++)
                    {
                        ozWaveInBuffer m = new ozWaveInBuffer(_waveInHandle, bufferSize);
                        working.NextBuffer = m;
                        working = m;
                    }
                }
                finally
                {
                    // Closing the ring in finally keeps the list circular even if constructing a
                    // later buffer throws, so the do-while in FreeBuffers can walk it; with one
                    // buffer, the head points to itself.
                    working.NextBuffer = buffers;
                }
            }
        }

        private void FreeBuffers()
        {
            // Resetting currentBuffer makes the next SelectNextBuffer start again from the head.
            currentBuffer = null;
            if (buffers != null)
            {
                ozWaveInBuffer first = buffers;
                // The head is detached first, then the ring is walked exactly once, stopping when
                // it comes back to the first buffer.
                buffers = null;
                ozWaveInBuffer current = first;

                do
                {
                    ozWaveInBuffer next = current.NextBuffer;
                    current.Dispose();
                    current = next;
                } while (current != first);
            }
        }


        private void Advance()
        {
            SelectNextBuffer();
            // Blocks until the newly selected buffer has been filled or returned by waveInReset.
            currentBuffer.WaitFor();
        }

        private void SelectNextBuffer()
        {
            currentBuffer = currentBuffer == null ? buffers : currentBuffer.NextBuffer;
        }


        private void WaitForAllBuffers()
        {
            ozWaveInBuffer buffer = buffers;
            while (buffer != null && buffer.NextBuffer != buffers)
            {
                buffer.WaitFor();
                buffer = buffer.NextBuffer;
            }
        }

        #region Wav Data & Level
        void SampleAggregator_LevelCalculated(object sender, GenericEventArgs<float> e)
        {
            this._level = e.Item;
        }

        internal delegate void BufferDoneEventHandler(IntPtr data, int size);

        /// <summary>
        /// Runs on the worker thread; the native bytes are copied into a managed array before the
        /// buffer is requeued, so reuse of the native memory does not change data already handed
        /// out.
        /// </summary>
        private void InternalDataArrived(IntPtr data, int size)
        {
            byte[] rawdata = new byte[size];

            Marshal.Copy(data, rawdata, 0, size);

            OnDataAvailable(rawdata);
        }

        private void OnDataAvailable(byte[] data)
        {
            // Zeroing happens before the aggregator sees the data, so a muted recorder reports the
            // level of silence and subscribers receive zeroes.
            if (_muted)
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = 0;
                }

            if (_sampleAggregator != null)
                _sampleAggregator.Add(data);

            if (DataAvailable != null)
                DataAvailable(this, new WaveInDataEventArgs(data, data.Length));

        }
        #endregion

        #region IDispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
         
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The thread is stopped and the buffers freed before _doneProc is cleared, so the
                // worker thread can no longer call it.
                this.CloseWaveInDevice();
                _disposed = true;
                _doneProc = null;

                // Unsubscribing before the aggregator is dropped means a later calculation no
                // longer writes to this recorder.
                _sampleAggregator.LevelCalculated -= SampleAggregator_LevelCalculated;
                _sampleAggregator = null;
            }
        }

        ~AudioRecorder()
        {
            Dispose(false); 
        }

        #endregion

        #region static methods

        /// <summary>
        /// A device whose capability query or mapping throws is left out, so a DeviceID can differ
        /// from its index in the returned list.
        /// </summary>
        public static List<DeviceInfo> GetDevices()
        {
            List<DeviceInfo> result = new List<DeviceInfo>();

            int devCount = WaveInterop.waveInGetNumDevs();
            
            for (int i = 0; i < devCount; i++)
            {
                WAVEINCAPS deviceCaps = new WAVEINCAPS();

                try
                {
                    MMResultHelper.Try(WaveInterop.waveInGetDevCaps((IntPtr)i, out deviceCaps, Marshal.SizeOf(deviceCaps)));

                    DeviceInfo deviceInfo = new DeviceInfo() 
                    { 
                        DeviceID    = i,
                        Manufacturer= ManufacturerEx.GetString(deviceCaps.wMid),
                        ProductID   = deviceCaps.wPid,
                        Channels    = deviceCaps.wChannels,
                        SupportedWaveFormats = deviceCaps.dwFormats,
                        DriverVersion = deviceCaps.vDriverVersion,
                        ProductName = deviceCaps.szPname,
	                    Type        = DeviceType.Recording
                    };

                    result.Add(deviceInfo);
                }
                catch (Exception)
                { }      
            }

            return result;
        }

        #endregion
    }
}
