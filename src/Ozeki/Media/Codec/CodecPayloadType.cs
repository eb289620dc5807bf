namespace Ozeki.Media.Codec
{
    /// <summary>
    /// RTP payload types of the codecs; the same numbering as AudioType and VideoType.
    /// </summary>
    public enum CodecPayloadType
    {
        PCMU = 0,
        GSM = 3,
        G723 = 4,
        PCMA = 8,
        G722 = 9,
        G728 = 15,
        G729 = 18,
        H263 = 34,
        Dynamic = 96,
        Speex_Narrowband = 97,
        iLBC = 98,
        H264 = 99,
        Speex_Wideband = 100,
        L16 = 103,
        G726_16 = 104,
        G726_24 = 105,
        G726_32 = 106,
        G726_40 = 107,
        Speex_Ultrawideband = 108
    }
}
