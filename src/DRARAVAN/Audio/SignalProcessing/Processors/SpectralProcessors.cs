using System;

namespace DRARAVAN.Audio.SignalProcessing.Processors
{
    /// <summary>
    /// Short-time Fourier transform for its children: frames of FFTSize samples, Hann-windowed,
    /// hop = FFTSize / OverSampling apart, are transformed, handed to the children, transformed
    /// back and overlap-added (windowed again, divided by the summed squared window, at least 0.5,
    /// so with OverSampling 1 the frame edges fade). The output lags the input by FFTSize
    /// samples. Inactive, it passes the signal untouched.
    /// </summary>
    public class RealToSpectralGroup : ProcessorGroup
    {
        public int OverSampling;
        public int FFTSize;
        public bool Active = true;

        float[] _input, _output, _sum, _window, _norm, _re, _im;
        int _hop, _fill;

        internal override void Start(DSP dsp)
        {
            int n = FFTSize;
            if (_window == null || _window.Length != n)
            {
                _hop = n / OverSampling;
                _input = new float[n];
                _sum = new float[n];
                _re = new float[n];
                _im = new float[n];
                _window = new float[n];
                _output = new float[_hop];
                _norm = new float[_hop];
                for (int i = 0; i < n; i++)
                    _window[i] = (float)(0.5 - 0.5 * Math.Cos(2 * Math.PI * (i + 0.5) / n));
                for (int i = 0; i < n; i++)
                    _norm[i % _hop] += _window[i] * _window[i];
                for (int i = 0; i < _hop; i++)
                    _norm[i] = Math.Max(_norm[i], 0.5f);
                _fill = n - _hop;
            }
            base.Start(dsp);
        }

        internal override void Process(float[] samples, int count)
        {
            if (!Active)
                return;
            int n = FFTSize, overlap = n - _hop;
            for (int i = 0; i < count; i++)
            {
                _input[_fill] = samples[i];
                samples[i] = _output[_fill - overlap];
                if (++_fill < n)
                    continue;
                _fill = overlap;

                for (int k = 0; k < n; k++)
                {
                    _re[k] = _input[k] * _window[k];
                    _im[k] = 0;
                }
                DSP.FFT(_re, _im, false);
                foreach (Processor child in Children)
                    child.Process(_re, _im, _hop);
                for (int k = 1; k < n / 2; k++)
                {
                    _re[n - k] = _re[k];
                    _im[n - k] = -_im[k];
                }
                DSP.FFT(_re, _im, true);

                for (int k = 0; k < n; k++)
                    _sum[k] += _re[k] * _window[k];
                for (int k = 0; k < _hop; k++)
                    _output[k] = _sum[k] / _norm[k];
                Array.Copy(_sum, _hop, _sum, 0, overlap);
                Array.Clear(_sum, overlap, _hop);
                Array.Copy(_input, _hop, _input, 0, overlap);
            }
        }
    }

    public struct FrequencyReading
    {
        /// <summary>Hertz.</summary>
        public float Value;
        /// <summary>The FFT magnitude of the windowed frame: a full-scale sine gives FFTSize / 4.</summary>
        public float Magnitude;
    }

    /// <summary>
    /// Reads the strongest bin of each spectrum, its frequency and height interpolated from its
    /// neighbours (a parabola through the log magnitudes).
    /// </summary>
    public class AnaylzeProcessor : Processor
    {
        FrequencyReading _primary;

        public FrequencyReading PrimaryFrequency
        {
            get { return _primary; }
        }

        internal override void Process(float[] re, float[] im, int hop)
        {
            int n = re.Length, peak = 1;
            for (int k = 2; k < n / 2; k++)
                if (re[k] * re[k] + im[k] * im[k] > re[peak] * re[peak] + im[peak] * im[peak])
                    peak = k;
            double a = LogMagnitude(re, im, peak - 1), b = LogMagnitude(re, im, peak), c = LogMagnitude(re, im, peak + 1);
            double curve = a - 2 * b + c, offset = curve < 0 ? 0.5 * (a - c) / curve : 0;
            FrequencyReading reading;
            reading.Value = (float)((peak + offset) * Dsp.SampleRate / n);
            reading.Magnitude = (float)Math.Exp(b - 0.25 * (a - c) * offset);
            _primary = reading;
        }

        static double LogMagnitude(float[] re, float[] im, int k)
        {
            return 0.5 * Math.Log(re[k] * re[k] + im[k] * im[k] + 1e-20);
        }
    }

    /// <summary>
    /// Pitch correction: a phase vocoder finds the true frequency of every bin, and the whole
    /// spectrum is shifted by the ratio that puts the strongest one on the nearest semitone.
    /// Each bin's phase then follows its nearest spectral peak (identity phase locking), so
    /// every partial keeps the shape, and so the loudness, it had.
    /// </summary>
    public class AutoTuner : Processor
    {
        float[] _phase, _sumPhase, _magnitude, _frequency, _shiftedMagnitude, _shiftedFrequency;
        int[] _source, _peak;

        internal override void Process(float[] re, float[] im, int hop)
        {
            int n = re.Length, half = n / 2, strongest = 1;
            if (_frequency == null || _frequency.Length != half + 1)
            {
                _phase = new float[half + 1];
                _sumPhase = new float[half + 1];
                _magnitude = new float[half + 1];
                _frequency = new float[half + 1];
                _shiftedMagnitude = new float[half + 1];
                _shiftedFrequency = new float[half + 1];
                _source = new int[half + 1];
                _peak = new int[half + 1];
            }
            double rate = Dsp.SampleRate, step = 2 * Math.PI * hop / n;
            for (int k = 0; k <= half; k++)
            {
                double phase = Math.Atan2(im[k], re[k]), change = phase - _phase[k] - k * step;
                _phase[k] = (float)phase;
                change -= 2 * Math.PI * Math.Round(change / (2 * Math.PI));
                _magnitude[k] = (float)Math.Sqrt(re[k] * re[k] + im[k] * im[k]);
                _frequency[k] = (float)((k + change / step) * rate / n);
                if (k > 0 && _magnitude[k] > _magnitude[strongest])
                    strongest = k;
            }

            double ratio = 1;
            if (_frequency[strongest] > 0)
                ratio = Math.Pow(2, Math.Round(12 * Math.Log2(_frequency[strongest] / 440.0)) / 12) * 440 / _frequency[strongest];
            Array.Clear(_shiftedMagnitude);
            Array.Clear(_shiftedFrequency);
            for (int k = 0; k <= half; k++)
            {
                int target = (int)Math.Round(k * ratio);
                if (target > half)
                    break;
                _shiftedMagnitude[target] += _magnitude[k];
                _shiftedFrequency[target] = (float)(_frequency[k] * ratio);
                _source[target] = k;
            }

            int last = -1;
            for (int k = 0; k <= half + 1; k++)
            {
                bool peak = k <= half && _shiftedMagnitude[k] > (k > 0 ? _shiftedMagnitude[k - 1] : 0)
                    && _shiftedMagnitude[k] >= (k < half ? _shiftedMagnitude[k + 1] : 0);
                if (!peak && k <= half)
                    continue;
                for (int j = last + 1; j < k; j++)
                    _peak[j] = last >= 0 && (j - last <= k - j || k > half) ? last : k > half ? j : k;
                if (k <= half)
                    _peak[k] = last = k;
            }
            for (int k = 0; k <= half; k++)
                _sumPhase[k] = (float)((_sumPhase[k] + 2 * Math.PI * _shiftedFrequency[k] * hop / rate) % (2 * Math.PI));
            for (int k = 0; k <= half; k++)
            {
                int p = _peak[k];
                double phase = _sumPhase[p] + _phase[_source[k]] - _phase[_source[p]];
                re[k] = _shiftedMagnitude[k] * (float)Math.Cos(phase);
                im[k] = _shiftedMagnitude[k] * (float)Math.Sin(phase);
                if (p != k)
                    _sumPhase[k] = (float)(phase % (2 * Math.PI));
            }
        }
    }
}
