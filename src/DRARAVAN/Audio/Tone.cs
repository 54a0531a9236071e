using System;

namespace DRARAVAN.Audio
{
    /// <summary>
    /// A frequency as a semitone of the equal-tempered scale and its detune.
    /// </summary>
    public struct Tone
    {
        public int Semitone;
        public float Detune;

        public static Tone FromFrequency(float frequency)
        {
            throw new NotImplementedException();
        }
    }
}
