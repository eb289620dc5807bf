using System.Speech.AudioFormat;

namespace Ozeki.VoIP.Media
{
  /// <summary>
  /// Represents audio types.
  /// </summary>
  /// <seealso cref="Ozeki.VoIP.Media.AudioSetting"/>
  public enum AudioType
  {
    /// <summary>
    /// PCM audio, uses the preferred format.
    /// </summary>
    PCM = -2,   //uses the preferred pcm format
    /// <summary>
    /// Unknown audio.
    /// </summary>
    Unknown = -1,
    /// <summary>
    /// PCMU audio.
    /// </summary>
    PCMU = 0,
    /// <summary>
    /// GSM audio.
    /// </summary>
    GSM = 3,
    /// <summary>
    /// G.723.1 audio
    /// </summary>
    G723 = 4,
    /// <summary>
    /// PCMA audio
    /// </summary>
    PCMA = 8,
    /// <summary>
    /// G722 audio.
    /// </summary>
    G722 = 9,
    /// <summary>
    /// G728 audio.
    /// </summary>
    G728 = 15,
    /// <summary>
    /// G729 audio.
    /// </summary>
    G729 = 18,
    /// <summary>
    /// Speex narrowband audio.
    /// </summary>
    Speex_Narrowband = 97,
    /// <summary>
    /// iLBC audio.
    /// </summary>
    iLBC = 98,
    /// <summary>
    /// Speex Wideband audio.
    /// </summary>
    Speex_Wideband = 100,
    /// <summary>
    /// Telephone events audio.
    /// </summary>
    telephone_event = 101,
    /// <summary>
    /// Speex Ultrawideband audio.
    /// </summary>
    Speex_Ultrawideband = 108,
    /// <summary>
    /// 96kbit/s telephone quality.
    /// </summary>
    L16 = 103,
    /// <summary>
    /// Adaptive Differential Pulse Code Modulation. Compression 4:1 (reference: ITU-T G.726).
    /// </summary>
    G726_16 = 104,
    /// <summary>
    /// Adaptive Differential Pulse Code Modulation. Compression 8:3 (reference: ITU-T G.726).
    /// </summary>
    G726_24 = 105,
    /// <summary>
    /// Adaptive Differential Pulse Code Modulation. Compression 2:1 (reference: ITU-T G.726).
    /// </summary>
    G726_32 = 106,
    /// <summary>
    /// Adaptive Differential Pulse Code Modulation. Compression 8:5 (reference: ITU-T G.726).
    /// </summary>
    G726_40 = 107
  }
}
