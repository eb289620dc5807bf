using System;

namespace Ozeki.Media.MediaHandlers
{
    /// <summary>
    /// An audio receiver of one format that raises DataReceived with each piece of data.
    /// </summary>
    public class GenericAudioReceiver : AudioReceiver
    {
        public event EventHandler<AudioData> DataReceived;

        public GenericAudioReceiver(AudioFormat format)
        {
            SetReceiveFormats(format);
        }

        protected override void OnDataReceived(object sender, AudioData data)
        {
            var ev = DataReceived;
            if (ev != null)
            {
                ev(this, data);
            }
        }
    }
}
