/*
 * Voice mail file formats: MP3 (0) or WAV (1).
 */
namespace VELVENIXCommon.Model.Config
{
    public enum VoiceMailFileFormatType
    {
        MP3= 0,
        Wav = 1
    }
}
