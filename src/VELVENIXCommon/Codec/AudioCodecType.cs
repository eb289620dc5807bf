namespace VELVENIXCommon.Codec
{
    /// <summary>
    /// Member values match RTP payload type numbers, so they can be cast straight from the payload
    /// type field; PCM and Unknown are negative and can never clash with a real payload type.
    /// </summary>
    public enum AudioCodecType
    {
        PCM = -2, // unspecified format - created from media container
        Unknown = -1,

        // family of G.711 u-law audio codec
        PCMU = 0,
        GSM = 3,
        G723 = 4,
        PCMA = 8, // family of G.711 A-law audio codec
        G722 = 9, // wideband codec, 16000 Hz, data is compatible with 8000 Hz G.711 A-law
        G728 = 15, // 8000 Hz, 16 kbit/s
        G729 = 18,
        Speex_Narrowband = 97,
        iLBC = 98,
        Speex_Wideband = 100,
        /// <summary>
        /// 0x65 is 101, the dynamic payload type commonly used for RFC 2833 DTMF events.
        /// </summary>
        telephone_event = 0x65, // RTP DTMP2833 
        /// <summary>
        /// L16 and the G726 entries sit at 103 to 107, directly after telephone_event at 101 and
        /// Speex_Wideband at 100, so values must stay unique when adding codecs.
        /// </summary>
        L16 = 103,
        G726_16 = 104,
        G726_24 = 105,
        G726_32 = 106,
        G726_40 = 107,
        Speex_Ultrawideband = 108
    }
}
