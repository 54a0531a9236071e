/*
 * Processors that work on real samples. The group decodes 16-bit little-endian PCM bytes into
 * floats in -1..1, lets each child change them in place in order, then rounds and clamps them back
 * into the same bytes. Its children here read the peak level or add a feedback echo.
 * DelayProcessor sizes its buffer in Start from the DSP's sample rate, so it must be started
 * before Process.
 */
using System;

namespace DRARAVAN.Audio.SignalProcessing.Processors
{
    /// <summary>
    /// Turns the 16-bit blocks into samples in -1..1 for its children and their result back.
    /// </summary>
    public class RawToRealProcessorGroup : ProcessorGroup
    {
        /// <summary>
        /// Grows only and is reused across blocks, so it may be longer than the current count.
        /// </summary>
        float[] _samples = new float[0];

        internal override int Process(byte[] data, int count)
        {
            int n = count / 2;
            if (_samples.Length < n)
                _samples = new float[n];
            for (int i = 0; i < n; i++)
                _samples[i] = (short)(data[2 * i] | data[2 * i + 1] << 8) / 32768f;
            foreach (Processor child in Children)
                child.Process(_samples, n);
            for (int i = 0; i < n; i++)
            {
                // The clamp is needed because 1.0 scales to 32768, which no short holds, and an
                // echo can push samples past 1.
                int sample = Math.Clamp((int)Math.Round(_samples[i] * 32768f), -32768, 32767);
                data[2 * i] = (byte)sample;
                data[2 * i + 1] = (byte)(sample >> 8);
            }
            return count;
        }
    }

    /// <summary>
    /// The peak level, 0..1, of the latest block.
    /// </summary>
    public class RealLevelsProcessor : Processor
    {
        float _peak;

        public float PeakLevel
        {
            get { return _peak; }
        }

        internal override void Process(float[] samples, int count)
        {
            float peak = 0;
            for (int i = 0; i < count; i++)
                peak = Math.Max(peak, Math.Abs(samples[i]));
            _peak = Math.Min(peak, 1);
        }
    }

    /// <summary>
    /// An echo: the output comes back Delay later, scaled by Decay, again and again.
    /// </summary>
    public class DelayProcessor : Processor
    {
        public TimeSpan Delay;
        public float Decay;
        public bool Active = true;

        float[] _echo;
        int _index;

        internal override void Start(DSP dsp)
        {
            base.Start(dsp);
            // Delay 0.25 s at 44100 Hz gives 11025 samples. A buffer of unchanged length is kept,
            // so the echo carries over a restart.
            int length = Math.Max(1, (int)(Delay.TotalSeconds * dsp.SampleRate));
            if (_echo == null || _echo.Length != length)
            {
                _echo = new float[length];
                _index = 0;
            }
        }

        internal override void Process(float[] samples, int count)
        {
            if (!Active)
                return;
            for (int i = 0; i < count; i++)
            {
                samples[i] += Decay * _echo[_index];
                // Stores the output with its echo, so a sound returns with Decay, Decay², and so
                // on.
                _echo[_index] = samples[i];
                _index = (_index + 1) % _echo.Length;
            }
        }
    }
}
