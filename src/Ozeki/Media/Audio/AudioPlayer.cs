/*
 * Buffers written audio bytes in a circular stream and plays them through an OldWaveOutPlayer,
 * which pulls data back out through the Filler callback. Write zeroes the data when muted, feeds
 * it to the SampleAggregator, and appends it to the stream. The aggregator's LevelCalculated
 * handler stores the level and re-raises it as LevelChanged. Start, Pause, Resume and Stop move
 * _state between Stopped, Playing and Paused: Start creates the player, Pause and Resume toggle
 * its Paused flag, and Stop disposes it and raises Stopped. GetDevices lists the waveOut devices
 * whose capabilities can be read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using Ozeki.Media.Audio.Waveform;
using Ozeki.Media.Audio.Waveform.Formats;
using Ozeki.Media.Audio.Waveform.WaveOut;
using Ozeki.Media.Audio.Streams;
using Ozeki.Common;
using Ozeki.Media.Audio.MMInterop;

namespace Ozeki.Media.Audio
{
    /// <summary>
    /// Passing true makes every reference to this class a compile-time error rather than a warning.
    /// </summary>
    [Obsolete("Nem ezt használjuk, csak amolyan backupnak maradt benn.",true)]
    internal class AudioPlayer : IWaveOut, IDisposable
    {
        #region Private Members

        /// <summary>
        /// Created in Start and disposed and set to null in Stop, so it is null whenever playback
        /// is stopped.
        /// </summary>
        private OldWaveOutPlayer _player;
        /// <summary>
        /// Written by Write and read by Filler, so it is the only link between incoming data and
        /// the player.
        /// </summary>
        private readonly Stream _waveStream;
        private readonly WaveFormat _waveFormat;
        private readonly int _bufferSize;
        private readonly int _bufferCount;
        private int _offset;
        /// <summary>
        /// Starts at -1 until ChangeDevice sets it, and is read only when Start creates a player.
        /// </summary>
        private int _deviceID;
        private PlaybackState _state;
        private float _level;
        private bool _muted;
        private readonly SampleAggregator _sampleAggregator;
        private bool _disposed;

        #endregion



        public int DeviceID { get { return _deviceID; } }

        public WaveFormat WaveFormat { get { return _waveFormat; } }

        public event EventHandler<GenericEventArgs<float>> LevelChanged;

        #region C'tors
        public AudioPlayer()
            :
            this(new WaveFormat())
        { }

        public AudioPlayer(WaveFormat waveFormat)
        {
            // Capacity is five seconds of audio; for example, 16000 average bytes per second gives
            // 80000 bytes.
            _waveStream = new CircularBufferStream(waveFormat.AverageBytesPerSec * 5);
            _waveFormat = waveFormat;
            _deviceID = -1;

            // These values are handed to the player in Start: 3 buffers of 320 bytes each.
            _bufferSize = 320;
            _bufferCount = 3;

            _state = PlaybackState.Stopped;

            // Passes a tenth of the sample rate to the aggregator; for example, 8000 Hz gives 800.
            int calcInterval = _waveFormat.SampleRate / 10;
            _sampleAggregator = new SampleAggregator(calcInterval);
            _sampleAggregator.LevelCalculated += SampleAggregator_LevelCalculated;
        }
        #endregion

        void SampleAggregator_LevelCalculated(object sender, GenericEventArgs<float> e)
        {
            this._level = e.Item;

            if (LevelChanged != null)
                LevelChanged(this, new GenericEventArgs<float>(this._level));
        }

        #region fillers

        //BufferFillEventHandler
        private void Filler(IntPtr data, int size)
        {
            // The player calls this with a native buffer and its size; the bytes are read from the
            // circular stream into a managed array and then copied to native memory.
            byte[] bytes = new byte[size];

            _waveStream.Read( bytes, _offset, size);

            Marshal.Copy(bytes, 0, data, size);
        }

        private void OnStopped()
        {
            // The state is set before Stopped is raised, so handlers already see Stopped.
            _state = PlaybackState.Stopped;

            if (Stopped != null)
                Stopped(this, EventArgs.Empty);
            
        }

        #endregion
        #region Dispose
        ~AudioPlayer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the player is released; it is disposed on the finalizer path as well as on explicit
        /// Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (_player != null)
                    _player.Dispose();

                _disposed = true;
            }
        }
        #endregion

        #region IWaveOut members
        public event EventHandler Stopped;

        public float Volume
        {
            get
            {
                // Reads 0 and ignores writes while no player exists; Start builds a new player, so
                // a volume set while stopped is not carried over.
                if (_player != null)
                    return _player.Volume;
                else
                    return 0;
            }
            set
            {
                if (_player != null)
                    _player.Volume = value;
            }
        }

        public float Level
        {
            get
            {
                return _level;
            }
        }

        /// <summary>
        /// Applied in Write, so muted audio still reaches the stream, but as zeroed bytes.
        /// </summary>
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

        public PlaybackState PlaybackState
        {
            get
            {
                return _state;
            }
        }

        #endregion

        #region IDevice members

        public DeviceInfo DeviceInfo
        {
            get;
            private set;
        }

        public bool Initialized { get { return true; } }

        /// <summary>
        /// From Paused this resumes the existing player, and from Playing it does nothing;
        /// otherwise the state becomes Playing and a new player is created with the current device,
        /// format and buffer settings.
        /// </summary>
        public void Start()
        {
            if (this._state == PlaybackState.Paused)
            {
                Resume();
                return;
            }
            else if (this._state == PlaybackState.Playing)
                return;

            if (this._waveStream == null)
                return;
            
            this._state = PlaybackState.Playing;

			_player = new OldWaveOutPlayer(this._deviceID, this._waveFormat, this._bufferSize, this._bufferCount, this.Filler);
        }

        /// <summary>
        /// Pausing is accepted only from Playing, where _player is known to exist.
        /// </summary>
        public void Pause()
        {
            if (this._state == PlaybackState.Playing)
            {
                _player.Paused = true;
                this._state = PlaybackState.Paused;
            }
        }

        private void Resume()
        {
            if (this._state == PlaybackState.Paused)
            {
                _player.Paused = false;
                this._state = PlaybackState.Playing;
            }
        }

        /// <summary>
        /// The finally block clears _player even if Dispose throws, but Stopped is raised only
        /// after a successful dispose.
        /// </summary>
        public void Stop()
        {

            if (this._state == PlaybackState.Stopped)
                return;

            if (_player != null)
            {
                try
                {
                    _player.Dispose();
                }
                finally
                {
                    _player = null;
                }

                OnStopped(); 
            }
        }

        /// <summary>
        /// When the state is not Stopped, the player is rebuilt on the new device; from Paused,
        /// Stop sets Stopped and Start then creates a new player, so the result is Playing, not
        /// Paused.
        /// </summary>
        public void ChangeDevice(int deviceId)
        {
            this._deviceID = deviceId;

            if (this._state != PlaybackState.Stopped)
            {
                Stop();
                Start();
            }
        }

        public void ChangeFormat(WaveFormat waveFormat)
        {
        }
        #endregion

        #region sample write

        /// <summary>
        /// When muted, the caller's array is zeroed in place before being measured and buffered.
        /// </summary>
        public void Write(byte[] data)
        {
            if (_muted)
            {
                for (int i = 0; i < data.Length; i++)
                    data[i] = 0;

            }

            if (_sampleAggregator != null)
                _sampleAggregator.Add(data);

            _waveStream.Write(data, 0, data.Length);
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

            int devCount = WaveInterop.waveOutGetNumDevs();

            for (int i = 0; i < devCount; i++)
            {
                WAVEOUTCAPS deviceCaps = new WAVEOUTCAPS();
                try
                {
                    MMResultHelper.Try(WaveInterop.waveOutGetDevCaps((IntPtr)i, out deviceCaps, Marshal.SizeOf(deviceCaps)));

                    DeviceInfo deviceInfo = new DeviceInfo()
                    {
                        DeviceID = i,
                        Manufacturer = ManufacturerEx.GetString(deviceCaps.wMid),
                        ProductID = deviceCaps.wPid,
                        Channels = deviceCaps.wChannels,
                        SupportedWaveFormats = deviceCaps.dwFormats,
                        DriverVersion = deviceCaps.vDriverVersion,
                        ProductName = deviceCaps.szPname,
                        Type = DeviceType.Playback
                    };

                    result.Add(deviceInfo);
                }
                catch (Exception) { }
               
            }

            return result;
        }

        #endregion
    }
}
