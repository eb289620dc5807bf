namespace ElsaDex.Connector {
    using System;
    using System.Threading;
    using Ozeki.Media.MediaHandlers;

    /// <summary>
    /// Owns the mixer placed in front of one audio receiver and counts the senders linked into it.
    /// </summary>
    internal class ReceiveAudioMixerConnection : IDisposable {
        private IAudioReceiver audioReceiver;
        private MediaConnector mediaConnector;
        public AudioMixerMediaHandler Mixer { get; private set; }
        private int counter;
        private int disposed;

        public ReceiveAudioMixerConnection(IAudioReceiver receiver) {
            this.audioReceiver = receiver;
            this.mediaConnector = new MediaConnector();
            this.Mixer = new AudioMixerMediaHandler();
        }


        ~ReceiveAudioMixerConnection() {
            this.Dispose(false);
        }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing) {
            // Exchange makes disposal run once, whether it comes from Dispose or from the
            // finalizer.
            if (Interlocked.Exchange(ref this.disposed, 1) != 0) {
                return;
            }

            // From the finalizer the connector and mixer are left to their own finalizers.
            if (!disposing) {
                return;
            }

            // Errors while disposing are swallowed, so disposal never throws.
            try {
                this.mediaConnector.Dispose();
                this.Mixer.Dispose();
            } catch (Exception) {
            }
        }

        /// <summary>
        ///     Connect sender with mixers
        /// </summary>
        /// <param name="sender">Media sender</param>
        /// <returns>If connection has been succeeded</returns>
        public bool Connect(IAudioSender sender) {
            // The mixer-to-receiver link is requested on every Connect and its result is ignored.
            // Only the sender link decides the return value and the count.
            this.mediaConnector.Connect(this.Mixer, this.audioReceiver);
            if (this.mediaConnector.Connect(sender, this.Mixer)) {
                Interlocked.Increment(ref this.counter);
                return true;
            }

            return false;
        }


        /// <summary>
        ///     Check is mixer connected with sender
        /// </summary>
        /// <param name="sender">Media sender</param>
        /// <returns>Is mixer connected (true/false)</returns>
        public bool IsConnected(IAudioSender sender) {
            return this.mediaConnector.IsConnected(sender, this.Mixer);
        }

        /// <summary>
        ///     Disconnect sender from this mixer
        /// </summary>
        /// <param name="sender">Media sender</param>
        /// <returns>Mixer sender count</returns>
        public int Disconnect(IAudioSender sender) {
            // The count drops only when a link was actually removed, so an unknown or repeated
            // sender leaves it unchanged.
            if (this.mediaConnector.Disconnect(sender, this.Mixer)) {
                return Interlocked.Decrement(ref this.counter);
            }

            return this.counter;
        }
    }
}
