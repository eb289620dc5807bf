using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Media.MediaHandlers
{
    /// <summary>
    /// Takes audio from several senders and sends one stream: their 16-bit PCM summed. It takes
    /// the PCM forms of its receivers' formats, so the senders' audio comes to it converted. With
    /// one sender the audio passes on unchanged; with more, a piece is sent once every sender
    /// has given one, or, for a sender that gives none, once another is a piece ahead.
    /// </summary>
    public class AudioMixerMediaHandler : AudioHandler
    {
        private readonly Dictionary<object, List<byte>> pending = new Dictionary<object, List<byte>>();
        private readonly object sync = new object();

        public override void OnDataReceived(object sender, AudioData data)
        {
            lock (sync)
            {
                if (pending.Count <= 1)
                {
                    SendData(data);
                    return;
                }

                List<byte> queue;
                if (!pending.TryGetValue(sender, out queue))
                    return;
                queue.AddRange(data.Data);

                int size = data.Data.Length;
                while (pending.Values.All(q => q.Count >= size) || queue.Count >= 2 * size)
                {
                    var mixed = new int[size / 2];
                    foreach (List<byte> q in pending.Values)
                    {
                        int available = Math.Min(size, q.Count);
                        for (int i = 0; i + 1 < available; i += 2)
                            mixed[i / 2] += (short)(q[i] | q[i + 1] << 8);
                        q.RemoveRange(0, available);
                    }
                    var bytes = new byte[size];
                    for (int i = 0; i < mixed.Length; i++)
                    {
                        short sample = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, mixed[i]));
                        bytes[2 * i] = (byte)sample;
                        bytes[2 * i + 1] = (byte)(sample >> 8);
                    }
                    SendData(new AudioData(data.Format, bytes, data.Timestamp));
                }
            }
        }

        protected override void SenderConnected(IAudioSender sender)
        {
            lock (sync)
                pending[sender] = new List<byte>();
        }

        protected override void SenderDisconnected(IAudioSender sender)
        {
            lock (sync)
                pending.Remove(sender);
        }

        /// <summary>
        /// Takes the PCM form of each format of the receiver; a receiver with none changes nothing.
        /// </summary>
        protected override void ReceiverConnected(IAudioReceiver receiver)
        {
            if (receiver.ReceiveFormats == null)
                return;
            SetSupportedFormats(receiver.ReceiveFormats
                .Select(f => f.AudioCodecType == AudioType.Unknown ? f : new AudioFormat(f.SampleRate, f.Channels, 16, f.PacketizationTime))
                .ToArray());
        }
    }
}
