/*
 * Builds one second of a 1 kHz sine as 50 frames of 16-bit mono PCM and sends it through a
 * MediaConnector to two CountingReceivers, one set for 16 kHz PCM and one for 8 kHz PCMU. It then
 * prints the frames and bytes each receiver counted. Both receivers are connected before SendTone
 * runs, and the counts are read only after the connector has been disposed.
 */
using System;
using System.Collections.Generic;
using Ozeki.Media;
using Ozeki.Media.MediaHandlers;

namespace ToneExample
{
    /// <summary>
    /// Sends one second of a 1 kHz tone, as 8 kHz 16-bit PCM in 20 ms frames.
    /// </summary>
    class ToneSender : AudioSender
    {
        public void SendTone()
        {
            var format = new AudioFormat(8000, 1, 16);
            // At 8000 Hz, 160 samples make 20 ms, so 50 frames hold 8000 samples, one second.
            for (int frame = 0; frame < 50; frame++)
            {
                var samples = new short[160];
                for (int i = 0; i < samples.Length; i++)
                    samples[i] = (short)(8000 * Math.Sin(2 * Math.PI * 1000 * (frame * 160 + i) / 8000));
                var data = new byte[samples.Length * 2];
                // BlockCopy copies the shorts' bytes as they lie in memory, giving 320 bytes per
                // frame.
                Buffer.BlockCopy(samples, 0, data, 0, data.Length);
                // The last argument grows by 20 per frame, the frame length in milliseconds: 0,
                // 20, …, 980.
                SendMediaData(new AudioData(format, data, frame * 20));
            }
        }
    }

    /// <summary>
    /// Takes audio in one format and counts what it gets.
    /// </summary>
    class CountingReceiver : AudioReceiver
    {
        public int Frames { get; private set; }
        public int Bytes { get; private set; }
        public AudioFormat LastFormat { get; private set; }

        public CountingReceiver(AudioFormat format)
        {
            SetReceiveFormats(format);
        }

        protected override void OnDataReceived(object sender, AudioData data)
        {
            Frames++;
            Bytes += data.Data.Length;
            // Only the format of the latest frame is kept.
            LastFormat = data.Format;
        }
    }

    class Program
    {
        static void Main()
        {
            var sender = new ToneSender();
            var receivers = new List<CountingReceiver>
            {
                new CountingReceiver(new AudioFormat(16000, 1, 16)),
                new CountingReceiver(new AudioFormat(8000, 1, 16, 20, AudioType.PCMU, 0))
            };

            using (var connector = new MediaConnector())
            {
                foreach (CountingReceiver receiver in receivers)
                    connector.Connect(sender, receiver);

                sender.SendTone();
            }

            foreach (CountingReceiver receiver in receivers)
                Console.WriteLine("receiver of {0}: {1} frames, {2} bytes", receiver.ReceiveFormats[0], receiver.Frames, receiver.Bytes);
        }
    }
}
