using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Media;

namespace DRARAVAN.Audio
{
    /// <summary>
    /// Finds beats as jumps of the low-band level (the lowest quarter of the visualization
    /// frequencies) well above the running average jump, and averages the last intervals between
    /// beats, leaving out those far from their median (missed or extra beats).
    /// </summary>
    public class BeatFinder
    {
        const float MinInterval = 0.3f, MaxInterval = 2, Memory = 1.5f;

        float[] _intervals = new float[8];
        int _count;
        float _time, _lastBeat = -MaxInterval, _level = -1, _averageRise, _bpm;

        /// <summary>Beats per minute; 0 until two beats are found.</summary>
        public float AverageBMP
        {
            get { return _bpm; }
        }

        public void Update(VisualizationData data, TimeSpan elapsed)
        {
            Update(data.Frequencies, elapsed);
        }

        internal void Update(IList<float> frequencies, TimeSpan elapsed)
        {
            int bands = frequencies.Count / 4;
            float level = 0, dt = (float)elapsed.TotalSeconds;
            for (int i = 0; i < bands; i++)
                level += frequencies[i] / bands;
            float rise = _level < 0 ? 0 : Math.Max(0, level - _level);
            _level = level;
            _time += dt;

            if (rise > 0.01f && rise > 2.5f * _averageRise && _time - _lastBeat > MinInterval)
            {
                if (_time - _lastBeat < MaxInterval)
                    AddInterval(_time - _lastBeat);
                _lastBeat = _time;
            }
            _averageRise += (rise - _averageRise) * Math.Min(1, dt / Memory);
        }

        void AddInterval(float interval)
        {
            _intervals[_count++ % _intervals.Length] = interval;
            float[] sorted = new float[Math.Min(_count, _intervals.Length)];
            Array.Copy(_intervals, sorted, sorted.Length);
            Array.Sort(sorted);
            float median = sorted[sorted.Length / 2], sum = 0;
            int used = 0;
            foreach (float kept in sorted)
                if (Math.Abs(kept - median) < median / 4)
                {
                    sum += kept;
                    used++;
                }
            _bpm = 60 * used / sum;
        }
    }
}
