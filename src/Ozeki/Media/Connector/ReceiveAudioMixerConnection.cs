/*
 * Routes any number of audio senders through one shared mixer into a single receiver. It uses a
 * private MediaConnector to make the links and counts how many senders are attached, and
 * Disconnect returns the remaining count.
 */
using System;
using System.Threading;
using Ozeki.Media.MediaHandlers;

namespace Ozeki.Media.Connector {
    class ReceiveAudioMixerConnection : IDisposable {
        private readonly IAudioReceiver audioReceiver;
        private readonly MediaConnector mediaConnector;
        /// <summary>
        /// Number of senders that Connect linked into the mixer and Disconnect has not yet removed;
        /// it is changed only through Interlocked.
        /// </summary>
        private int counter;
        private int disposed = 0;

        public ReceiveAudioMixerConnection(IAudioReceiver receiver) {
            audioReceiver = receiver;
            mediaConnector = new MediaConnector();
            Mixer = new AudioMixerMediaHandler();
        }

        ~ReceiveAudioMixerConnection() {
            Dispose(false);
        }

        public AudioMixerMediaHandler Mixer { get; private set; }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing) {
            // Interlocked.Exchange lets only the first call, from Dispose or the finalizer, go
            // further; every later call returns at once.
            if (Interlocked.Exchange(ref disposed, 1) != 0) {
                return;
            }

            // From the finalizer the connector and mixer are left to their own finalizers.
            if (!disposing) {
                return;
            }

            try {
                mediaConnector.Dispose();
                Mixer.Dispose();
            } catch (Exception) { }
        }

        public bool Connect(IAudioSender sender) {
            // The mixer-to-receiver link is requested on every Connect and its result is ignored,
            // so only the sender-to-mixer link decides the return value and the count.
            mediaConnector.Connect(Mixer, audioReceiver);
            if (mediaConnector.Connect(sender, Mixer)) {
                Interlocked.Increment(ref counter);
                return true;
            }

            return false;
        }

        public bool IsConnected(IAudioSender sender) {
            return mediaConnector.IsConnected(sender, Mixer);
        }

        public int Disconnect(IAudioSender sender) {
            if (mediaConnector.Disconnect(sender, Mixer)) {
                return Interlocked.Decrement(ref counter);
            }
            
            // A pair that was not linked leaves the count unchanged, e.g. with 2 senders attached,
            // an unknown sender still returns 2.
            return counter;
        }
    }
}
