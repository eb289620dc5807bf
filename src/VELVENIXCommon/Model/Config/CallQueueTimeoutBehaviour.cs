/*
 * What a call queue does on timeout: speak text, or make a blind transfer.
 */
namespace VELVENIXCommon.Model.Config
{
    public enum CallQueueTimeoutBehaviour
    {
        TextToSpeech = 0,
        BlindTransfer = 1
    }
}
