namespace Ozeki.IPPWrapper
{
    /// <summary>
    /// Identifiers for echo canceller parameters; the values are fixed because they are passed to
    /// the native layer as numbers.
    /// </summary>
    public enum NativeAECParams
    {
        SampleFrequency = 0,
        BitPerSample = 1,
        AdaptationMode = 2,
        NoiseReduction = 3,
        ComfortNoiseGen = 4,
        AntiHowling = 5,
        AlgorithmType = 6,
        NrSmooth = 7,
        EchoTail = 8,
        NLP = 9,
        ToneDisabler = 10
    }

    /// <summary>
    /// Ok being 0 is the only status defined; anything else is treated as not OK.
    /// </summary>
    public enum StatusCode
    {
        Ok = 0
    }

    /// <summary>
    /// Contains the global information and global parameters of echo canceller.
    /// </summary>
    public struct USC_EC_Info
    {
        private string name;
        private int nPcmTypes;
        private int pPcmTypesTbl;
        public USC_EC_Option parameters;
    };

    /// <summary>
    /// Contains several ECHO canceller master modes and their masking bits and the postfilter options for noise reduction.
    /// </summary>
    public struct USC_EC_Modes
    {
        /// <summary>
        /// Each field is one mode flag of the echo canceller, held as an int.
        /// </summary>
        public int adapt;
        public int zeroCoeff;
        public int cng;
        public int nlp;
        public int td;
        public int ah;
        public int ap;
        public int nr;
        public int nr_smooth;
        public int dcFlag;
    };

    /// <summary>
    /// Contains the ECHO canceller parameters.
    /// </summary>
    public struct USC_EC_Option
    {
        public int algType;
        public USC_PCMType pcmType;
        public int echotail;
        public int framesize;
        public int nModes;
        public USC_EC_Modes modes;
    };

    /// <summary>
    /// Contains the PCM type to used for ECHO canceller.
    /// </summary>
    public struct USC_PCMType 
    {
        /// <summary>
        /// Sample rate in Hz, sample size in bits and channel count, for example 8000, 16 and 1 for
        /// narrowband mono.
        /// </summary>
        public int sample_frequency;
        public int bitPerSample;
        public int nChannels;
    };

    /// <summary>
    /// Contains the audio settings of the Echo canceller.
    /// </summary>
    public struct AudioStreamInfo
    {
        public int Channels;
        public int SampleRate;
        public int BitsPerSample;
    }
}
