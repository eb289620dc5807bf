/*
 * Hands out audio data converters keyed by input and output format, creating each pair's converter
 * once through the factory and returning the same instance on later calls. Converters are stored
 * in two nested maps chosen by the output format's converter type, DMO or ACM; any other type gets
 * null and nothing is stored. Lookup and creation run under one lock, and Dispose disposes every
 * stored converter once.
 */
namespace Ozeki.Media.Converters
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Ozeki.Common;
    using Ozeki.Media.Audio;
    using Ozeki.Media.Audio.Converter;

    internal class AudioDataConverterCache : DisposableClass
    {
        /// <summary>
        /// The outer key is the input format and the inner key is the output format.
        /// </summary>
        Dictionary<AudioFormat, Dictionary<AudioFormat, IAudioDataConverter>> acmConverters;
        Dictionary<AudioFormat, Dictionary<AudioFormat, IAudioDataConverter>> dmoConverters;
        object sync;
        /// <summary>
        /// Stays 0 until the first Dispose sets it to 1.
        /// </summary>
        int disposed;

        public AudioDataConverterCache()
        {
            sync = new object();
            acmConverters = new Dictionary<AudioFormat, Dictionary<AudioFormat, IAudioDataConverter>>();
            dmoConverters = new Dictionary<AudioFormat, Dictionary<AudioFormat, IAudioDataConverter>>();
        }

        public IAudioDataConverter CreateOrGet(AudioFormat inputFormat, AudioFormat outputFormat)
        {
            lock (sync)
            {
                Dictionary<AudioFormat, Dictionary<AudioFormat, IAudioDataConverter>> converterDictionary;
                // Only the output format's converter type chooses the map; the input format's
                // converter type is not consulted.
                switch (outputFormat.AudioConverterType)
                {
                    case AudioConverterType.DMO:
                    {
                        converterDictionary = dmoConverters;
                        break;
                    }
                    case AudioConverterType.ACM:
                    {
                        converterDictionary = acmConverters;
                        break;
                    }
                    default:
                    {
                        return null;
                    }
                }

                if (!converterDictionary.ContainsKey(inputFormat))
                {
                    converterDictionary[inputFormat] = new Dictionary<AudioFormat, IAudioDataConverter>();
                }

                if (!converterDictionary[inputFormat].ContainsKey(outputFormat))
                {
                    // Creation runs inside the lock, so concurrent callers asking for the same
                    // pair get one shared converter.
                    IAudioDataConverter newConverter = AudioDataConverterFactory.CreateConverter(outputFormat.AudioConverterType, WaveFormatEx.AsWaveFormat(inputFormat), WaveFormatEx.AsWaveFormat(outputFormat));
                    converterDictionary[inputFormat].Add(outputFormat, newConverter);
                }

                return converterDictionary[inputFormat][outputFormat];
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Interlocked.Exchange lets only the first Dispose call dispose the converters;
            // repeated or concurrent calls return at once.
            if (Interlocked.Exchange(ref this.disposed, 1) != 0)
            {
                return;
            }

            foreach (var intermediateDictionary in this.acmConverters.Concat(this.dmoConverters))
            {
                foreach (var converter in intermediateDictionary.Value)
                {
                    converter.Value.Dispose();
                }
            }
        }
    }
}
