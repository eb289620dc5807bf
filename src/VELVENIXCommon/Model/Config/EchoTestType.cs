/*
 * Echo test modes: read text aloud, or play the caller's voice back.
 */
namespace VELVENIXCommon.Model.Config
{
    public enum EchoTestType
    {
        TextReader = 0,
        VoicePlayback = 1
    }
}
