using System.Linq;

namespace Ozeki.Media
{
    /// <summary>
    /// Same payload type numbering as AudioCodecType, so both enums must be kept in step.
    /// </summary>
    public enum AudioType
    {
        // unspecified format - created from media container
        PCM = -2, 
        
        Unknown = -1,

        // family of G.711 u-law audio codec
        PCMU = 0,

        GSM = 3,
        
        // G.723.1 audio codec
        G723 = 4, 
        
        // family of G.711 A-law audio codec
        PCMA = 8,
        
        // wideband codec, 16000 Hz, data is compatible with 8000 Hz G.711 A-law
        G722 = 9,
        // 8000 Hz, 16 kbit/s
        G728 = 15,

        G729 = 18, 
        
        // Speex audio codec, narrow band
        Speex_Narrowband = 97, 
        
        iLBC = 98,
        
        // Speex audio codec, wide band
        Speex_Wideband = 100, 

        // RTP DTMF 2833
        telephone_event = 0x65,
        
        // Speex audio codec, ultra wide band
        Speex_Ultrawideband = 108, 

        L16 = 103,

        G726_16 = 104,

        G726_24 = 105,

        G726_32 = 106,

        G726_40 = 107,
    }
   
}
