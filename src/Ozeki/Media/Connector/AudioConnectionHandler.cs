/*
 * Fans each audio packet raised by the sender out to every connected receiver, converting it where
 * a receiver cannot take the sent form. For each packet, a list starts with the original data and
 * grows with every decoded, converted or encoded form produced, so later receivers reuse forms
 * made for earlier ones. Conversion runs decode to PCM, then convert to one of the receiver's
 * formats, then encode; each step checks the list first and otherwise uses a decoder, converter or
 * encoder cache that lives as long as the handler. Adding or removing a receiver also notifies
 * both ends.
 */
namespace Ozeki.Media.Connector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Ozeki.Common;
    using Ozeki.Common.Concurrent;
    using Ozeki.Media.Audio.Converter;
    using Ozeki.Media.Codec;
    using Ozeki.Media.Converters;
    using Ozeki.Media.MediaHandlers;

    internal class AudioConnectionHandler : MediaConnectionHandler<IAudioSender, IAudioReceiver>
    {
        /// <summary>
        /// These caches are created with the handler, outlive single packets, and are disposed in
        /// Dispose, unlike the per-packet list below.
        /// </summary>
        AudioDecoderCache decoderCache;
        AudioDataConverterCache dataConverterCache;
        AudioEncoderCache encoderCache;

        /// <summary>
        /// The subscription starts here, so packets are handled as soon as the handler exists;
        /// Dispose removes it before disposing the caches.
        /// </summary>
        public AudioConnectionHandler(IAudioSender audioSender) : base(audioSender)
        {
            decoderCache = new AudioDecoderCache();
            dataConverterCache = new AudioDataConverterCache();
            encoderCache = new AudioEncoderCache();

            audioSender.MediaDataSent += mediaSender_MediaDataSent;
        }

        void mediaSender_MediaDataSent(object sender, AudioData data)
        {
            // A null packet, null Data or null Format drops the whole packet silently, so no
            // receiver is called.
            bool dataValid = ValidateAudioData(data);
            if (!dataValid)
            {
                return;
            }

            // This list lives only for the current packet, so converted forms are never reused
            // across packets; its first entry is always the original data.
            List<AudioData> audioDataCache = new List<AudioData>(1);
            audioDataCache.Add(data);

            foreach (IAudioReceiver mediaReceiver in mediaReceivers)
            {
                // Receivers with null or empty ReceiveFormats are skipped; reusing dataValid here
                // cannot undo the packet check, which has already passed.
                dataValid = ValidateMediaReceiver(mediaReceiver);
                if (!dataValid)
                {
                    continue;
                }

                // True until a cached form suits this receiver; then no conversion is needed.
                bool needsConversion = true;
                // Forms are tried in list order and the first match wins, so the original data is
                // preferred over any converted form.
                foreach (AudioData audioData in audioDataCache)
                {
                    if (IsSupportedFormat(audioData, mediaReceiver))
                    {
                        mediaReceiver.OnDataReceived(sender, audioData);
                        needsConversion = false;
                        break;
                    }
                }

                if (needsConversion)
                {
                    // The cache is extended, so the forms built for this receiver are offered to
                    // the later receivers too.
                    AudioData audioToSend = ConvertAudio(data, audioDataCache, mediaReceiver);
                    if (audioToSend == null)
                    {
                        // Only this receiver gets nothing for this packet.
                        continue;
                    }

                    mediaReceiver.OnDataReceived(sender, audioToSend);
                }
            }
        }

        /// <summary>
        /// A failed decode gives null data, which leaves selectedFormat null in ConvertFormat, so
        /// EncodeData returns null and the caller skips the receiver.
        /// </summary>
        AudioData ConvertAudio(AudioData data, List<AudioData> audioDataCache, IAudioReceiver mediaReceiver)
        {
            AudioData nativeData = DecodeData(data, audioDataCache);
            AudioFormat selectedFormat;

            nativeData = ConvertFormat(nativeData, audioDataCache, mediaReceiver, out selectedFormat);

            return EncodeData(nativeData, audioDataCache, selectedFormat);
        }

        /// <summary>
        /// PCM input is returned as it is and not added again, because it is already the list's
        /// first entry; PCM decoded for an earlier receiver is reused, and a failed decode adds
        /// nothing.
        /// </summary>
        AudioData DecodeData(AudioData data, List<AudioData> audioDataCache)
        {
            // Return with raw data
            if (data.Format.AudioCodecType == AudioType.PCM)
            {
                return data;
            }

            // Find data in the audio data cache
            AudioData decodedItem = audioDataCache.FirstOrDefault(item => item.Format.AudioCodecType == AudioType.PCM);

            if (decodedItem != null)
            {
                return decodedItem;
            }

            // Create a new instance of the data
            decodedItem = decoderCache.Decode(data);

            if (decodedItem != null)
            {
                audioDataCache.Add(decodedItem);
            }

            return decodedItem;
        }

        /// <summary>
        /// Only PCM is accepted, since input always comes from DecodeData; any other type throws
        /// InvalidOperationException. The target is chosen among the receiver's PCM formats, or, if
        /// it lists none, its first format of any type.
        /// </summary>
        AudioData ConvertFormat(AudioData data, List<AudioData> audioDataCache, IAudioReceiver mediaReceiver, out AudioFormat selectedFormat)
        {
            selectedFormat = null;
            if (data == null)
            {
                return null;
            }

            if (data.Format.AudioCodecType != AudioType.PCM)
            {
                throw new InvalidOperationException();
            }

            // Select raw audio formats
            List<AudioFormat> rawAudioFormats = new List<AudioFormat>();
            foreach (AudioFormat format in mediaReceiver.ReceiveFormats)
            {
                if (format.AudioCodecType == AudioType.PCM)
                {
                    rawAudioFormats.Add(format);
                }
            }

            // Check if the raw audio formats contain the source
            if (rawAudioFormats.Count > 0)
            {
                // Only bitrate, channels and sample rate are compared; for example 8000 Hz mono
                // data matches a receiver's 8000 Hz mono PCM entry and is returned unchanged, with
                // its own format as the target.
                foreach (AudioFormat rawFormat in rawAudioFormats)
                {
                    if ((data.Format.BitRate == rawFormat.BitRate)
                        && (data.Format.Channels == rawFormat.Channels)
                        && (data.Format.SampleRate == rawFormat.SampleRate))
                    {
                        selectedFormat = data.Format;
                        return data;
                    }
                }

                // No PCM entry matched, so the first PCM entry becomes the target; for example
                // 8000 Hz data sent to a receiver listing only 16000 Hz PCM is converted to 16000
                // Hz.
                selectedFormat = rawAudioFormats.FirstOrDefault();
            }
            else
            {
                // With no PCM entries the first listed format is the target; the PCM conversion
                // below then uses its rate and channels, and EncodeData produces the compressed
                // form.
                selectedFormat = mediaReceiver.ReceiveFormats.FirstOrDefault();
            }

            // Return if there is no supported format
            if (selectedFormat == default(AudioFormat))
            {
                return null;
            }

            // Create a new instance of the data
            IAudioDataConverter converter = dataConverterCache.CreateOrGet(data.Format, selectedFormat);
            byte[] resultBytes = converter.Convert(data.Data);

            if (resultBytes != null)
            {
                // The result is labelled PCM with the target's rate, channels, bitrate and
                // packetization time, and keeps the source timestamp; adding it to the list lets
                // later receivers reuse it.
                AudioFormat convertedFormat = new AudioFormat(selectedFormat.SampleRate, selectedFormat.Channels, selectedFormat.BitRate, selectedFormat.PacketizationTime, AudioType.PCM, 0);
                AudioData convertedData = new AudioData(convertedFormat, resultBytes, data.Timestamp);
                audioDataCache.Add(convertedData);

                return convertedData;
            }

            return null;
        }

        /// <summary>
        /// The list lookup hits when ConvertFormat returned the data under its own format or
        /// another receiver already produced this target; otherwise the encoder cache encodes and
        /// the result is added.
        /// </summary>
        AudioData EncodeData(AudioData data, List<AudioData> audioDataCache, AudioFormat selectedFormat)
        {
            if (selectedFormat == default(AudioFormat))
            {
                return null;
            }

            // Find data in the audio data cache
            AudioData encodedData = audioDataCache.FirstOrDefault(item => item.Format == selectedFormat);

            if (encodedData != null)
            {
                return encodedData;
            }

            // Create a new instance of the data
            encodedData = encoderCache.Encode(data, selectedFormat);

            if (encodedData != null)
            {
                audioDataCache.Add(encodedData);
            }

            return encodedData;
        }

        /// <summary>
        /// An empty byte array passes; only null references are rejected.
        /// </summary>
        bool ValidateAudioData(AudioData e)
        {
            if (e == default(AudioData))
            {
                return false;
            }

            if (e.Data == default(byte[]))
            {
                return false;
            }

            if (e.Format == default(AudioFormat))
            {
                return false;
            }

            return true;
        }

        bool ValidateMediaReceiver(IAudioReceiver mediaReceiver)
        {
            if (mediaReceiver == null)
            {
                return false;
            }

            if (mediaReceiver.ReceiveFormats == null)
            {
                return false;
            }

            if (mediaReceiver.ReceiveFormats.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A receiver that lists any format of type Unknown accepts every packet as it is; other
        /// entries must compare equal with ==.
        /// </summary>
        bool IsSupportedFormat(AudioData audioData, IAudioReceiver audioReceiver)
        {
            foreach (AudioFormat format in audioReceiver.ReceiveFormats)
            {
                if (audioData.Format == format  || format.AudioCodecType == AudioType.Unknown)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Notifications go out only when the base reports success, sender first and then receiver;
        /// a false result notifies neither side.
        /// </summary>
        public override bool AddReceiver(IAudioReceiver receiver)
        {
            bool success = base.AddReceiver(receiver);

            if (success)
            {
                mediaSender.ReceiverConnected(receiver);
                receiver.SenderConnected(mediaSender);
            }

            return success;
        }

        /// <summary>
        /// Mirrors AddReceiver: both ends are told of the disconnect only when the base removal
        /// succeeds.
        /// </summary>
        public override bool RemoveReceiver(IAudioReceiver receiver)
        {
            bool success = base.RemoveReceiver(receiver);

            if (success)
            {
                mediaSender.ReceiverDisconnected(receiver);
                receiver.SenderDisconnected(mediaSender);
            }

            return success;
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribed first, so the sender no longer calls into the disposed caches.
            mediaSender.MediaDataSent -= mediaSender_MediaDataSent;
            // The caches are disposed on every call, whatever the disposing flag, and the base is
            // disposed last.
            decoderCache.Dispose();
            encoderCache.Dispose();
            dataConverterCache.Dispose();
            base.Dispose(disposing);
        }
    }
}
