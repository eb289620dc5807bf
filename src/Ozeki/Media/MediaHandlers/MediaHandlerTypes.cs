using System;
using System.Collections.Generic;
using System.IO;
using Ozeki.Media.MediaHandlers.Speech;

namespace Ozeki.Media.MediaHandlers
{
    /// <summary>
    /// Qualifiers of Contact ID events.
    /// </summary>
    public enum ContactIdEventQualifier
    {
        /// <summary>
        /// The values are not contiguous. Casting 2, 4, 5 or other numbers gives unnamed values.
        /// </summary>
        NewEvent = 1,
        NewRestore = 3,
        StatusReport = 6,
    }

    /// <summary>
    /// How detected motion is shown.
    /// </summary>
    public enum HighlightMotion
    {
        /// <summary>
        /// None is zero, so a default-initialized setting shows no highlight.
        /// </summary>
        None = 0,
        DrawAround = 1,
        Highlight = 2,
    }

    /// <summary>
    /// Sends media data.
    /// </summary>
    public interface IMediaSender<TData, TFormat> : IDisposable where TData : EventArgs
    {
        /// <summary>
        /// TData is constrained to EventArgs because EventHandler&lt;TData&gt; in .NET Framework
        /// 4.0 requires it.
        /// </summary>
        event EventHandler<TData> MediaDataSent;
        void SetPreferredSendFormats(List<TFormat> formats);
    }

    /// <summary>
    /// Converts speech to text.
    /// </summary>
    public interface ISpeechToText
    {
        string Name { get; }
        SpeechRecognizerInfo RecognizerInfo { get; }
        bool Initialized { get; }

        event EventHandler<SpeechDetectionEventArgs> WordRecognized;
        event EventHandler<SpeechDetectionEventArgs> WordHypothesized;
        event EventHandler SpeechDetected;
        event EventHandler RecognitionCompleted;

        /// <summary>
        /// The audio format given here describes the stream that StartRecognition later reads.
        /// </summary>
        bool Init(AudioFormat audioFormat, IEnumerable<string> choices);
        void StartRecognition(Stream stream);
        void StopRecognition();
        IEnumerable<SpeechRecognizerInfo> GetRecognizers();
        /// <summary>
        /// The ID should come from GetRecognizers. The result reports whether the change took
        /// place.
        /// </summary>
        bool ChangeRecognizer(string recognizerID);
        /// <summary>
        /// The interface does not extend IDisposable, so a using block cannot dispose it.
        /// </summary>
        void Dispose();
    }

    /// <summary>
    /// Converts text to speech.
    /// </summary>
    public interface ITextToSpeech
    {
        string Name { get; }
        /// <summary>
        /// Rate is settable, but the voice changes only through ChangeVoice or ChangeLanguage.
        /// </summary>
        int Rate { get; set; }
        string Voice { get; }
        AudioFormat Format { get; }

        List<VoiceInfo> GetAvailableVoices();
        bool ChangeVoice(string name);
        bool ChangeLanguage(string language);
        bool ChangeLanguage(string language, string name);
        /// <summary>
        /// The returned stream holds audio in the encoding described by Format.
        /// </summary>
        Stream Speak(string text);
        /// <summary>
        /// The interface does not extend IDisposable, so a using block cannot dispose it.
        /// </summary>
        void Dispose();
    }

    /// <summary>
    /// Receives video data.
    /// </summary>
    public interface IVideoReceiver : IMediaReceiver<VideoData, VideoFormat>, IDisposable
    {
        /// <summary>
        /// Each connect call should be matched by a disconnect for the same sender.
        /// </summary>
        void SenderConnected(IVideoSender sender);
        void SenderDisconnected(IVideoSender sender);
    }

    /// <summary>
    /// Sends video data.
    /// </summary>
    public interface IVideoSender : IMediaSender<VideoData, VideoFormat>, IDisposable
    {
        /// <summary>
        /// Each connect call should be matched by a disconnect for the same receiver.
        /// </summary>
        void ReceiverConnected(IVideoReceiver receiver);
        void ReceiverDisconnected(IVideoReceiver receiver);
    }

    /// <summary>
    /// Colors for showing motion.
    /// </summary>
    public enum MotionColor
    {
        /// <summary>
        /// Red is zero, so a default-initialized color is Red.
        /// </summary>
        Red = 0,
        Green = 1,
        Blue = 2,
    }

    /// <summary>
    /// Modes of word detection.
    /// </summary>
    public enum WordDetectionMode
    {
        /// <summary>
        /// VAD is zero, so it is the default mode.
        /// </summary>
        VAD = 0,
        Continuous = 1,
    }
}

namespace Ozeki.Media.MediaHandlers.ContactId
{
    /// <summary>
    /// Contact ID message types.
    /// </summary>
    public enum ContactIdMessageType
    {
        Preferred = 18,
        Optional = 98,
    }
}

namespace Ozeki.Media.MediaHandlers.Video
{
    /// <summary>
    /// Algorithms for creating anaglyph images.
    /// </summary>
    public enum AnaglyphAlgorithm
    {
        TrueAnaglyph = 0,
        GrayAnaglyph = 1,
        ColorAnaglyph = 2,
        HalfColorAnaglyph = 3,
        OptimizedAnaglyph = 4,
    }
}
