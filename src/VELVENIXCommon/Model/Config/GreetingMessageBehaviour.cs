/*
 * Greeting choice: none, text-to-speech, or a sound file.
 */
namespace VELVENIXCommon.Model.Config
{
    public enum GreetingMessageBehaviour
    {
        None = 0,
        TextToSpeech = 1,
        SoundFile = 2
    }
}
