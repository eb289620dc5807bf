/*
 * Settings for speech preprocessing, namely gain control with its maximum gain and speed, and
 * denoising with its suppression level, plus parameter IDs numbered 1 to 5.
 */
using System;

namespace Ozeki.IPPWrapper
{
    public struct SpeexPPInfo
    {
        public Boolean AGC;
        public int AGC_MaxGain;
        public int AGC_Speed;
        public Boolean Denoise;
        public int NoiseSuppress;
    }

    enum SpeexPPParams
    {
        AGC = 1,
        AGC_MAX_GAIN = 2,
	    AGC_SPEED = 3,
        DENOISE = 4,
        NOISE_SUPPRESS = 5
    }
}
