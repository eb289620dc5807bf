/*
 * Keeps one process-wide registry of media links, keyed by sender, and routes each connect,
 * disconnect and query through it. Video links go straight into a per-sender
 * VideoConnectionHandler. An audio link between two plain endpoints goes through a mixer owned by
 * the receiver, so several senders reaching one receiver are joined there. Links with an
 * AudioMixerMediaHandler at either end skip that mixer and attach directly. Handlers and mixers
 * are created on first connect and disposed when their last peer leaves, with audio state guarded
 * by one lock and video state by another.
 */
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Common.Logger;
using Ozeki.Media.MediaHandlers;

namespace Ozeki.Media.Connector
{
    internal class ConnectionContainer
    {
        /// <summary>
        /// Created when the type is first used; the constructor is private, so Instance is the only
        /// way to reach it.
        /// </summary>
        static ConnectionContainer instance = new ConnectionContainer();

        private ILog _logger;
        
        /// <summary>
        /// One handler per sender, fanning its data out to the receivers attached to it; Connect
        /// creates it and Disconnect drops it once its receiver count reaches zero.
        /// </summary>
        private Dictionary<IAudioSender, AudioConnectionHandler> audioConnectionHandlers;
        private Dictionary<IVideoSender, VideoConnectionHandler> videoConnectionHandlers;

        /// <summary>
        /// One mixer per receiver that plain audio senders are joined through. This map has no lock
        /// of its own and is only touched inside lock(audioConnectionHandlers).
        /// </summary>
        private Dictionary<IAudioReceiver, ReceiveAudioMixerConnection> receiveMixers;
      
        private ConnectionContainer()
        {
            receiveMixers = new Dictionary<IAudioReceiver, ReceiveAudioMixerConnection>();
            audioConnectionHandlers = new Dictionary<IAudioSender, AudioConnectionHandler>();
            videoConnectionHandlers = new Dictionary<IVideoSender, VideoConnectionHandler>();

            _logger = LogManager.GetLogger("Media.Connections");
        }

        public static ConnectionContainer Instance
        {
            get
            {
                return instance;
            }
        }
        
        public bool Connect(IAudioSender sender, IAudioReceiver receiver)
        {
            LogManager.LogWithCode(_logger, UserCode.AdvancedDebug, string.Format("Connect: sender {0}@{1}@ receiver {2}@{3}@", sender, sender.GetHashCode(), receiver, receiver.GetHashCode()));

            // The same lock covers receiveMixers, so the handler map and the mixer map change
            // together.
            lock (audioConnectionHandlers)
            {
                if (!audioConnectionHandlers.ContainsKey(sender))
                {
                    audioConnectionHandlers[sender] = new AudioConnectionHandler(sender);
                }

                // When a mixer is at either end, the link is made directly on the sender's
                // handler, with no receive mixer in between.
                if (receiver is AudioMixerMediaHandler || sender is AudioMixerMediaHandler)
                {
                    bool res = audioConnectionHandlers[sender].AddReceiver(receiver);

                    if (sender is AudioMixerMediaHandler)
                        LogManager.LogWithCode(_logger, UserCode.AdvancedDebug, "Sender is Mixer res = true");

                    LogManager.LogWithCode(_logger, UserCode.AdvancedDebug, "Connect res:" + res);
                    return res;
                }

                // Reuses the receiver's mixer when another sender already feeds it, so a second
                // sender to the same receiver lands in the same mixer.
                if (receiveMixers.ContainsKey(receiver))
                    LogManager.LogWithCode(_logger, UserCode.AdvancedDebug, string.Format("Outer sender has been replaced to existing mixer @{0}@", receiveMixers[receiver].GetHashCode()));
                else
                {
                    receiveMixers[receiver] = new ReceiveAudioMixerConnection(receiver);
                    LogManager.LogWithCode(_logger, UserCode.AdvancedDebug, string.Format("Outer sender has been replaced to new mixer @{0}@.", receiveMixers[receiver].GetHashCode()));
                }

                ReceiveAudioMixerConnection receiveMixerConn = receiveMixers[receiver];
                // The reported result comes from joining the mixer. The sender's handler then
                // feeds the mixer rather than the receiver itself, and its AddReceiver result is
                // not used.
                bool result = receiveMixerConn.Connect(sender);
                audioConnectionHandlers[sender].AddReceiver(receiveMixerConn.Mixer);

                LogManager.LogWithCode(_logger, UserCode.AdvancedDebug, "Connect res: " + result);
                return result;
            }
        }

        public bool Disconnect(IAudioSender sender, IAudioReceiver receiver)
        {
            LogManager.LogWithCode(_logger, UserCode.AdvancedDebug, string.Format("Disconnect: sender {0} receiver {1}", sender, receiver));

            lock (audioConnectionHandlers)
            {
                if (!audioConnectionHandlers.ContainsKey(sender))
                    return false;
                
                // A mixer whose last sender leaves is removed and disposed. The receiver's next
                // Connect then builds a fresh mixer. The sender was linked to the mixer, and
                // unlinking it from the mixer removes the link.
                if (receiveMixers.ContainsKey(receiver))
                {
                    var receiveMixer = receiveMixers[receiver];
                    // Read before disconnecting, so the return value tells whether the link
                    // existed at all.
                    bool connected = receiveMixer.IsConnected(sender);
                    if (receiveMixer.Disconnect(sender) == 0)
                    {
                        receiveMixers.Remove(receiver);
                        receiveMixer.Dispose();
                    }
                    return connected;
                }

                // Links with no receive mixer, such as those with an AudioMixerMediaHandler at one
                // end, are removed from the sender's handler; an emptied handler is dropped and
                // disposed so a later Connect starts fresh.
                var connHandler = audioConnectionHandlers[sender];
                bool retVal = connHandler.RemoveReceiver(receiver);
                if (connHandler.ReceiverCount == 0)
                {
                    audioConnectionHandlers.Remove(sender);
                    connHandler.Dispose();
                }

                return retVal;
            }
        }

        public bool Connect (IVideoSender sender, IVideoReceiver receiver)
        {
            lock (videoConnectionHandlers)
            {
                if (!videoConnectionHandlers.ContainsKey(sender))
                {
                    videoConnectionHandlers[sender] = new VideoConnectionHandler(sender);
                }

                // Video has no mixing step: the receiver is attached to the sender's handler,
                // which does any format conversion frame by frame.
                return videoConnectionHandlers[sender].AddReceiver(receiver);
            }
        }

        public bool Disconnect(IVideoSender sender, IVideoReceiver receiver)
        {
            lock (videoConnectionHandlers)
            {
                if (!videoConnectionHandlers.ContainsKey(sender))
                    return false;

                var connHandler = videoConnectionHandlers[sender];

                bool retVal = connHandler.RemoveReceiver(receiver);

                if (connHandler.ReceiverCount == 0)
                {
                    videoConnectionHandlers.Remove(sender);
                    connHandler.Dispose();
                }

                return retVal;
            }
        }

        public bool IsConnected(IAudioSender sender, IAudioReceiver receiver)
        {
            lock (audioConnectionHandlers)
            {
                if (!audioConnectionHandlers.ContainsKey(sender))
                {
                    return false;
                }

                // When the receiver has a mixer, the sender's handler holds the mixer and not the
                // receiver, so the link counts only if the sender joined that mixer.
                if (receiveMixers.ContainsKey(receiver))
                {
                    return receiveMixers[receiver].IsConnected(sender);
                }

                return audioConnectionHandlers[sender].Contains(receiver);
            }
        }

        public bool IsConnected(IVideoSender sender, IVideoReceiver receiver)
        {
            lock (videoConnectionHandlers)
            {
                if (!videoConnectionHandlers.ContainsKey(sender))
                {
                    return false;
                }

                return videoConnectionHandlers[sender].Contains(receiver);
            }
        }
    }
}
