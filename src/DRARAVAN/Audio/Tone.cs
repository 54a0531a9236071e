using System;

namespace DRARAVAN.Audio
{
    /// <summary>
    /// A frequency as a semitone of the equal-tempered scale and its detune.
    /// </summary>
    public struct Tone
    {
        /// <summary>The semitone at or just below the frequency, as a MIDI note number (A4 = 69).</summary>
        public int Semitone;
        /// <summary>
        /// The fractional part of the position on the semitone scale, 0..1: 0 is on Semitone, 0.5
        /// halfway to the next. The distance to the nearest semitone is min(Detune, 1 - Detune).
        /// </summary>
        public float Detune;

        /// <summary>A frequency of 0 gives a NaN detune.</summary>
        public static Tone FromFrequency(float frequency)
        {
            double position = 69 + 12 * Math.Log2(frequency / 440.0), semitone = Math.Floor(position);
            Tone tone;
            tone.Semitone = (int)semitone;
            tone.Detune = (float)(position - semitone);
            return tone;
        }
    }
}
