namespace Ozeki.Media.DSP
{
    /// <summary>
    /// Adaptation mode of the echo canceller.
    /// </summary>
    public enum IppAecAdaptationMode
    {
        /// <summary>
        /// Off is zero, so a default-initialized mode is Off.
        /// </summary>
        Off = 0,
        Full = 1,
        Lite = 2,
    }

    /// <summary>
    /// Algorithm of the echo canceller.
    /// </summary>
    public enum IppAecAlgorithmType
    {
        Subband = 0,
        FullBand = 1,
        FastSubband = 2,
    }

    /// <summary>
    /// Noise reduction level of the echo canceller.
    /// </summary>
    public enum IppAecNoiseReductionLevel
    {
        /// <summary>
        /// Levels 0 to 4 rise in strength. Auto (5) follows High but is not a stronger level.
        /// </summary>
        NoReduction = 0,
        Low = 1,
        Medium = 2,
        Normal = 3,
        High = 4,
        Auto = 5,
    }

    /// <summary>
    /// Noise reduction smoothing of the echo canceller.
    /// </summary>
    public enum IppAecNoiseReductionSmoothing
    {
        NoSmoothing = 0,
        Static = 1,
        Dynamic = 2,
    }
}

namespace Ozeki.Media.DSP.EchoCanceller.Filters
{
    /// <summary>
    /// A filter that removes the echo of the remote frame from the local frame.
    /// </summary>
    internal interface IEchoFilter
    {
        /// <summary>
        /// Parameter order matters: the echo of the second frame is removed from the first.
        /// </summary>
        byte[] Filter(byte[] localFrame, byte[] remoteFrame);
        /// <summary>
        /// The interface does not extend IDisposable, so a using block cannot dispose it.
        /// </summary>
        void Dispose();
    }
}
