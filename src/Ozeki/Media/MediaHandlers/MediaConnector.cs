/*
 * Links audio and video senders to receivers through the shared ConnectionContainer instance,
 * while keeping its own per-sender sets of the pairs it linked. Connect records a pair only after
 * the container accepts it. Disconnect removes the pair from the record before asking the
 * container to unlink it. Dispose unlinks every recorded pair. Audio and video records are guarded
 * by separate locks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ozeki.Media.Connector;

namespace Ozeki.Media.MediaHandlers {
    public class MediaConnector : IDisposable {
        /// <summary>
        /// Taken from ConnectionContainer.Instance, so every connector writes to the same
        /// container; the dictionaries below track only this connector's share.
        /// </summary>
        private readonly ConnectionContainer connectionContainer;
        /// <summary>
        /// Maps each sender to the receivers this connector linked it to; a sender's key is removed
        /// once its set empties, so no key holds an empty set.
        /// </summary>
        private readonly Dictionary<IAudioSender, HashSet<IAudioReceiver>> audioConnections;
        private readonly Dictionary<IVideoSender, HashSet<IVideoReceiver>> videoConnections;
        private int disposed = 0;

        public MediaConnector() {
            connectionContainer = ConnectionContainer.Instance;
            audioConnections = new Dictionary<IAudioSender, HashSet<IAudioReceiver>>();
            videoConnections = new Dictionary<IVideoSender, HashSet<IVideoReceiver>>();
        }

        // audio methods

        public bool IsConnected(IAudioSender sender, IAudioReceiver receiver) {
            if (sender == null) { return false; }
            if (receiver == null) { return false; }

            // The container is asked directly, so this reports links made by any connector, not
            // just the ones recorded here.
            return connectionContainer.IsConnected(sender, receiver);
        }

        public bool Connect(IAudioSender sender, IAudioReceiver receiver) {
            if (sender == null) { return false; }
            if (receiver == null) { return false; }

            lock (audioConnections) {
                // Only a pair that the container links here is recorded, so Dispose leaves
                // pairs made elsewhere alone.
                if (!connectionContainer.Connect(sender, receiver)) {
                    return false;
                }
                // A sender's set is created on its first successful link; Add does nothing for a
                // receiver already in the set.
                if (!audioConnections.ContainsKey(sender)) {
                    audioConnections[sender] = new HashSet<IAudioReceiver>();
                }
                audioConnections[sender].Add(receiver);
                return true;
            }
        }

        public bool Disconnect(IAudioSender sender, IAudioReceiver receiver) {
            if (sender == null) { return false; }
            if (receiver == null) { return false; }

            lock (audioConnections) {
                HashSet<IAudioReceiver> receivers;
                // A pair this connector never recorded returns false without reaching the
                // container, so this cannot undo a link another connector made.
                if (!audioConnections.TryGetValue(sender, out receivers) || !receivers.Remove(receiver)) {
                    return false;
                }

                // Removing the emptied set means a sender with no links here has no key at all.
                if (receivers.Count == 0) {
                    audioConnections.Remove(sender);
                }

                // The local record is already updated when the container is asked, and the
                // container's result is what the caller gets.
                return connectionContainer.Disconnect(sender, receiver);
            }
        }

        // video methods

        public bool Connect(IVideoSender sender, IVideoReceiver receiver) {
            if (sender == null) { return false; }
            if (receiver == null) { return false; }

            // Mirrors the audio Connect under the separate video lock, so audio and video Connect
            // calls do not block each other.
            lock (videoConnections) {
                if (!connectionContainer.Connect(sender, receiver)) {
                    return false;
                }
                if (!videoConnections.ContainsKey(sender)) {
                    videoConnections[sender] = new HashSet<IVideoReceiver>();
                }
                videoConnections[sender].Add(receiver);
                return true;
            }
        }

        public bool Disconnect(IVideoSender sender, IVideoReceiver receiver) {
            if (sender == null) { return false; }
            if (receiver == null) { return false; }

            lock (videoConnections) {
                HashSet<IVideoReceiver> receivers;
                // Same rule as audio: an unrecorded pair returns false and the container is left
                // untouched.
                if (!videoConnections.TryGetValue(sender, out receivers) || !receivers.Remove(receiver)) {
                    return false;
                }

                if (receivers.Count == 0) {
                    videoConnections.Remove(sender);
                }

                return connectionContainer.Disconnect(sender, receiver);
            }
        }

        ~MediaConnector() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not checked, so recorded pairs are unlinked from the container
        /// whether this runs from Dispose or from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (Interlocked.Exchange(ref disposed, 1) != 0) {
                return;
            }

            lock (audioConnections) {
                // Each recorded pair gets its own container Disconnect with the result ignored,
                // e.g. a sender linked to two receivers gives two calls, and then the record is
                // cleared.
                foreach (KeyValuePair<IAudioSender, HashSet<IAudioReceiver>> kvp in audioConnections) {
                    var sender = kvp.Key;
                    foreach (IAudioReceiver receiver in kvp.Value) {
                        connectionContainer.Disconnect(sender, receiver);
                    }
                }
                audioConnections.Clear();
            }

            lock (videoConnections) {
                foreach (KeyValuePair<IVideoSender, HashSet<IVideoReceiver>> kvp in videoConnections) {
                    var sender = kvp.Key;
                    foreach (IVideoReceiver receiver in kvp.Value) {
                        connectionContainer.Disconnect(sender, receiver);
                    }
                }
                videoConnections.Clear();
            }
        }
    }
}
