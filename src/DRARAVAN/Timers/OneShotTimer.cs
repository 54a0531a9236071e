using System;

namespace DRARAVAN.Timers
{
    /// <summary>
    /// Counts elapsed time up to MaxTime. With auto-reset it starts over once it has expired.
    /// </summary>
    public class OneShotTimer
    {
        public TimeSpan MaxTime;
        public TimeSpan ElaspedTime;
        private bool _autoReset;

        public OneShotTimer(TimeSpan maxTime)
            : this(maxTime, false)
        {
        }

        public OneShotTimer(TimeSpan maxTime, bool autoReset)
        {
            MaxTime = maxTime;
            _autoReset = autoReset;
        }

        public bool Expired
        {
            get { return ElaspedTime >= MaxTime; }
        }

        /// <summary>
        /// Share of MaxTime elapsed, from 0 to 1.
        /// </summary>
        public float PercentComplete
        {
            get
            {
                if (MaxTime <= TimeSpan.Zero)
                    return 1;
                return (float)Math.Min(1.0, ElaspedTime.TotalSeconds / MaxTime.TotalSeconds);
            }
        }

        public void Update(TimeSpan elapsed)
        {
            if (_autoReset && Expired)
                Reset();
            ElaspedTime += elapsed;
        }

        public void Reset()
        {
            ElaspedTime = TimeSpan.Zero;
        }
    }
}
