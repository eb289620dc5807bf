/*
 * Keeps one process-wide registry of media links, keyed by sender, and handles every connect,
 * disconnect and query through it. Video links go straight to a per-sender VideoConnectionHandler.
 * Audio links between two ordinary endpoints go through a per-receiver
 * ReceiveAudioMixerConnection, so several senders reaching one receiver are mixed. Audio links
 * where either end is already an AudioMixerMediaHandler go to the sender's AudioConnectionHandler.
 * Handlers and mixers are created on first connect, and removed and disposed once their last link
 * is gone; audio state, the mixer map included, is guarded by the audio dictionary's lock and
 * video state by the video dictionary's.
 */
namespace ElsaDex.Connector {
    using System;
    using System.Collections.Generic;
    using Ozeki.Common.Logger;
    using Ozeki.Media.MediaHandlers;
    using Ozeki.Media.Connector;

    class ConnectionContainer {
        /// <summary>
        /// Created eagerly when the type is first used; the private constructor leaves Instance as
        /// the only way to reach it.
        /// </summary>
        private static ConnectionContainer instance = new ConnectionContainer();
        private ILog _logger;

        private ConnectionContainer() {
            this.receiveMixers = new Dictionary<IAudioReceiver, ReceiveAudioMixerConnection>();
            this.audioConnectionHandlers = new Dictionary<IAudioSender, AudioConnectionHandler>();
            this.videoConnectionHandlers = new Dictionary<IVideoSender, VideoConnectionHandler>();
            _logger = LogManager.GetLogger("Media.Connections");
        }

        public static ConnectionContainer Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// One handler per audio sender. Connect creates it on first use even when the link itself
        /// goes through a mixer, and IsConnected and Disconnect return false when it is absent.
        /// </summary>
        private Dictionary<IAudioSender, AudioConnectionHandler> audioConnectionHandlers;

        private Dictionary<IVideoSender, VideoConnectionHandler> videoConnectionHandlers;

        /// <summary>
        /// One mixer per receiver for audio linked between ordinary endpoints; read and written
        /// only under the audioConnectionHandlers lock.
        /// </summary>
        private Dictionary<IAudioReceiver, ReceiveAudioMixerConnection> receiveMixers;

        public bool Connect(IAudioSender sender, IAudioReceiver receiver)
        {
            LogManager.LogWithCode(_logger, 0xD8D3,
                $"Connect: sender {sender}@{sender.GetHashCode()}@ receiver {receiver}@{receiver.GetHashCode()}@");
            lock (this.audioConnectionHandlers)
            {
                if (!this.audioConnectionHandlers.ContainsKey(sender))
                {
                    this.audioConnectionHandlers[sender] = new AudioConnectionHandler(sender);
                }

                // When either end is already a mixer, the link is made directly on the sender's
                // handler instead of through a per-receiver mixer.
                if (!(receiver is AudioMixerMediaHandler) && !(sender is AudioMixerMediaHandler))
                {
                    // A second sender to the same receiver reuses that receiver's mixer, so both
                    // senders are mixed into it.
                    if (this.receiveMixers.ContainsKey(receiver))
                    {
                        LogManager.LogWithCode(_logger, 0xD8D3,
                            $"Outer sender has been replaced to existing mixer @{this.receiveMixers[receiver].GetHashCode()}@");
                    }
                    else
                    {
                        this.receiveMixers[receiver] = new ReceiveAudioMixerConnection(receiver);
                        LogManager.LogWithCode(_logger, 0xD8D3,
                            $"Outer sender has been replaced to new mixer @{this.receiveMixers[receiver].GetHashCode()}@.");
                    }
                    var receiveMixer = this.receiveMixers[receiver];
                    // The mixer connection links the sender into the mixer and carries the audio on
                    // to the real receiver, so the sender's handler here does not feed it again.
                    var result = receiveMixer.Connect(sender);
                    LogManager.LogWithCode(_logger, 0xD8D3, "Connect res: " + result);
                    return result;
                }

                // AddReceiver's result is passed back unchanged.
                var res = this.audioConnectionHandlers[sender].AddReceiver(receiver);
                if (sender is AudioMixerMediaHandler)
                    LogManager.LogWithCode(_logger, 0xD8D3, "Sender is Mixer res = true");
                LogManager.LogWithCode(_logger, 0xD8D3, "Connect res:" + res);
                return res;
            }
        }

        public bool Disconnect(IAudioSender sender, IAudioReceiver receiver)
        {
            LogManager.LogWithCode(_logger, 0xD8D3, $"Disconnect: sender {sender} receiver {receiver}");
            lock (this.audioConnectionHandlers)
            {
                if (!this.audioConnectionHandlers.ContainsKey(sender))
                {
                    return false;
                }

                // A receiver with a mixer was linked through it, so the link is checked and
                // removed at the mixer. connected is captured before unlinking, so the return
                // reports whether this sender was actually linked.
                if (this.receiveMixers.ContainsKey(receiver))
                {
                    var mixer = this.receiveMixers[receiver];
                    bool connected = mixer.IsConnected(sender);
                    // Disconnect returns the mixer's remaining sender count. At zero the mixer is
                    // dropped and disposed, and the next Connect to this receiver builds a fresh
                    // one.
                    if (mixer.Disconnect(sender) == 0)
                    {
                        this.receiveMixers.Remove(receiver);
                        mixer.Dispose();
                    }
                    // The sender was linked through the mixer, and unlinking it there removes the link.
                    return connected;
                }
                if (!this.audioConnectionHandlers.ContainsKey(sender))
                {
                    return false;
                }

                var av = this.audioConnectionHandlers[sender];
                var result = av.RemoveReceiver(receiver);

                // Once the last receiver is gone, the handler is removed and disposed, so a later
                // Connect for this sender starts a new one.
                if (av.ReceiverCount == 0)
                {
                    this.audioConnectionHandlers.Remove(sender);
                    av.Dispose();
                }

                return result;
            }
        }

        public bool Connect(IVideoSender sender, IVideoReceiver receiver)
        {
            // Video uses its own lock, so audio and video calls do not block each other.
            lock (this.videoConnectionHandlers)
            {
                if (!this.videoConnectionHandlers.ContainsKey(sender))
                {
                    this.videoConnectionHandlers[sender] = new VideoConnectionHandler(sender);
                }

                return this.videoConnectionHandlers[sender].AddReceiver(receiver);
            }
        }

        public bool Disconnect(IVideoSender sender, IVideoReceiver receiver)
        {
            lock (this.videoConnectionHandlers)
            {
                if (!this.videoConnectionHandlers.ContainsKey(sender))
                {
                    return false;
                }

                var av = this.videoConnectionHandlers[sender];
                var result = av.RemoveReceiver(receiver);

                // As with audio, an emptied handler is removed and disposed.
                if (av.ReceiverCount == 0)
                {
                    this.videoConnectionHandlers.Remove(sender);
                    av.Dispose();
                }

                return result;
            }
        }

        public bool IsConnected(IAudioSender sender, IAudioReceiver receiver)
        {
            lock (this.audioConnectionHandlers)
            {
                if (!this.audioConnectionHandlers.ContainsKey(sender))
                {
                    return false;
                }

                // Same routing as Disconnect: a receiver that has a mixer answers through the
                // mixer.
                if (this.receiveMixers.ContainsKey(receiver))
                {
                    return this.receiveMixers[receiver].IsConnected(sender);
                }

                return this.audioConnectionHandlers[sender].Contains(receiver);
            }
        }

        public bool IsConnected(IVideoSender sender, IVideoReceiver receiver)
        {
            lock (this.videoConnectionHandlers)
            {
                if (!this.videoConnectionHandlers.ContainsKey(sender))
                {
                    return false;
                }

                return this.videoConnectionHandlers[sender].Contains(receiver);
            }
        }
    }
}
