using System;

namespace Ozeki.Media.MediaHandlers.Speech
{
    /// <summary>
    /// Describes a speech recognizer.
    /// </summary>
    public class SpeechRecognizerInfo
    {
    }

    /// <summary>
    /// Event data of a recognized or hypothesized word.
    /// </summary>
    public class SpeechDetectionEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Describes a text-to-speech voice.
    /// </summary>
    public class VoiceInfo
    {
    }
}
