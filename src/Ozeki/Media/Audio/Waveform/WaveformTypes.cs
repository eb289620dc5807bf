using System;

namespace Ozeki.Media.Audio.Waveform
{
    /// <summary>
    /// Flags for opening a wave input or output device.
    /// </summary>
    [Flags]
    internal enum WaveInOutOpenFlags
    {
        /// <summary>
        /// CALLBACK_FUNCTION equals CALLBACK_WINDOW | CALLBACK_THREAD, so the callback kinds form a
        /// field to pick one value from, not bits to combine.
        /// </summary>
        CALLBACK_NULL = 0,
        CALLBACK_FUNCTION = 196608,
        CALLBACK_EVENT = 327680,
        CALLBACK_WINDOW = 65536,
        CALLBACK_THREAD = 131072,
        /// <summary>
        /// The WAVE_ flags use the low bits (1, 4, 8) and can be OR'ed with one callback value.
        /// </summary>
        WAVE_FORMAT_DIRECT = 8,
        WAVE_FORMAT_QUERY = 1,
        WAVE_MAPPED = 4,
    }

    /// <summary>
    /// Messages sent by wave input and output devices.
    /// </summary>
    internal enum WaveMessage
    {
        /// <summary>
        /// Out messages are 955 to 957 and in messages are 958 to 960.
        /// </summary>
        WaveInOpen = 958,
        WaveInClose = 959,
        WaveInData = 960,
        WaveOutClose = 956,
        WaveOutDone = 957,
        WaveOutOpen = 955,
    }

    /// <summary>
    /// Features supported by a wave output device.
    /// </summary>
    [Flags]
    internal enum WaveOutSupport
    {
        /// <summary>
        /// Each value is a single bit, so test a device's support with a bitwise AND.
        /// </summary>
        Pitch = 1,
        PlaybackRate = 2,
        Volume = 4,
        LRVolume = 8,
        Sync = 16,
        SampleAccurate = 32,
    }
}

namespace Ozeki.Media.Audio.Waveform.WaveOut
{
    /// <summary>
    /// Called when a playback buffer has to be filled.
    /// </summary>
    internal delegate void BufferFillEventHandler(IntPtr data, int size);
}
