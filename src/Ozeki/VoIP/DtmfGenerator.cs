/*
 * Builds and recognises dual-tone keypad signals from a fixed 4×4 grid that pairs each key with
 * one low and one high frequency. A static constructor fills a key-to-frequency-pair map from that
 * grid once. Each instance takes its pair from the map and mixes two tone generators into 16-bit
 * samples returned as bytes. Detection works the other way: it measures all eight frequencies in a
 * buffer, keeps the two strongest and looks up the key whose pair holds both.
 */
using System;
using System.Collections.Generic;
using Ozeki.Media.DSP;
using Ozeki.Common;


namespace Ozeki.VoIP
{
    class DTMFFrequencyInfo
    {
        public DTMFFrequencyInfo(int lowFrequency, int highFrequency)
        {
            LowFrequency = lowFrequency;
            HighFrequency = highFrequency;
        }

        public int LowFrequency { get; private set; }
        public int HighFrequency { get; private set; }
    }

    class DtmfGenerator
    {
        private static readonly int[] dtmfFrequencies;
        private static readonly int[] columns;
        private static readonly int[] rows;
        private static readonly DtmfNamedEvents[,] dtmfTable;
        private static readonly Dictionary<DtmfNamedEvents, DTMFFrequencyInfo> frequencyTable;

        private FrequencyGenerator frequency1;
        private FrequencyGenerator frequency2;

        static DtmfGenerator()
        {
            dtmfFrequencies = new[] { 697, 770, 852, 941, 1209, 1336, 1477, 1633 };
            columns = new[] { 1209, 1336, 1477, 1633 };
            rows = new[] { 697, 770, 852, 941 };

            // Rows follow the low frequencies and columns the high ones, so Dtmf5 at row 1, column
            // 1 becomes 770 Hz and 1336 Hz. The cell for 941 Hz and 1336 Hz holds the enum's zero
            // value.
            dtmfTable = new[,] {     { DtmfNamedEvents.Dtmf1, DtmfNamedEvents.Dtmf2, DtmfNamedEvents.Dtmf3, DtmfNamedEvents.DtmfA },
                                        { DtmfNamedEvents.Dtmf4, DtmfNamedEvents.Dtmf5, DtmfNamedEvents.Dtmf6, DtmfNamedEvents.DtmfB },
                                        { DtmfNamedEvents.Dtmf7,  DtmfNamedEvents.Dtmf8, DtmfNamedEvents.Dtmf9, DtmfNamedEvents.DtmfC },
                                        { DtmfNamedEvents.DtmfStar, default(DtmfNamedEvents), DtmfNamedEvents.DtmfHashMark, DtmfNamedEvents.DtmfD }};
            
            frequencyTable = new Dictionary<DtmfNamedEvents, DTMFFrequencyInfo>();
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    DtmfNamedEvents currentDtmf = dtmfTable[row, column];
                    int lowFrequency = rows[row];
                    int highFrequency = columns[column];
                    // Add throws on a duplicate key, so every cell of the grid must hold a
                    // different event.
                    frequencyTable.Add(currentDtmf, new DTMFFrequencyInfo(lowFrequency, highFrequency));
                }
            }
        }


        public DtmfGenerator(DtmfNamedEvents dtmfNamedEvents)
        {
            // An event that is not in the map makes the dictionary indexer throw
            // KeyNotFoundException.
            DTMFFrequencyInfo frequencies = frequencyTable[dtmfNamedEvents];
            frequency1 = new FrequencyGenerator(frequencies.LowFrequency);
            frequency2 = new FrequencyGenerator(frequencies.HighFrequency);
        }


        public byte[] Generate(int duration, int volume = 20)
        {
            short[] result1 = frequency1.Generate(duration, volume);
            short[] result2 = frequency2.Generate(duration, volume);

            // result2 is indexed up to result1's length, so it must be at least that long.
            for (int i = 0; i < result1.Length; i++)
            {
                // A pair of loud samples is clipped to the 16-bit range.
                result1[i] = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, result1[i] + result2[i]));
            }

            return Converters.ToByteArray(result1);
        }

        /// <summary>
        /// Orders the magnitude and frequency pairs by magnitude, largest first.
        /// </summary>
        private static Comparison<OzTuple<float, int>> byMagnitudeDescending = (tuple, other) =>
        {
            return tuple.Item1 > other.Item1 ? -1 :1;
        };

        public static bool Detect(byte[] data, out DtmfNamedEvents? dtmfNamed, int sampleRate = 8000)
        {
            dtmfNamed = null;

            List<OzTuple<float, int>> result = new List<OzTuple<float, int>>();
            foreach (var item in dtmfFrequencies)
            {
                float mag = FrequencyAnalizator.GoertzelMag(item, sampleRate, data);
                result.Add(new OzTuple<float, int>(mag, item));
            }

            result.Sort(byMagnitudeDescending);
            // If the second-strongest tone barely outranks the third, no clear pair stands out and
            // the buffer is rejected.
            if (result[1].Item1 - result[2].Item1 < 0.01f)
            {
                return false;
            }

            foreach (var item in frequencyTable)
            {
                // Each entry holds one row frequency and one column frequency. If the two
                // strongest tones are both row frequencies or both column frequencies, no entry
                // matches and the method returns false.
                if (IsEquals(item.Value, result[0].Item2) && IsEquals(item.Value, result[1].Item2))
                {
                    dtmfNamed = item.Key;
                    return true;
                }
            }

            return false;
        }

        private static bool IsEquals(DTMFFrequencyInfo dtmfFrequencies, int currentFrequency)
        {
            return dtmfFrequencies.LowFrequency == currentFrequency || dtmfFrequencies.HighFrequency == currentFrequency;
        }

    }
}
