using System;
using System.Collections.Generic;
using System.Threading;

namespace DRARAVAN.Audio.SignalProcessing
{
    /// <summary>
    /// Runs its processors in order, on a thread of its own, over the blocks of 16-bit mono PCM
    /// that the first one (the source) produces. It stops by itself when the source runs out.
    /// </summary>
    public class DSP
    {
        const int BlockBytes = 4096;

        public List<Processor> Processors = new List<Processor>();

        Thread _thread;
        volatile bool _running;
        volatile bool _stopping;
        byte[] _block = new byte[BlockBytes];

        /// <summary>The source's sample rate.</summary>
        public int SampleRate
        {
            get { return Processors[0].SampleRate; }
        }

        public bool Running
        {
            get { return _running; }
        }

        internal bool Stopping
        {
            get { return _stopping; }
        }

        /// <summary>
        /// The processors' start work runs here, on the caller's thread, so a microphone that
        /// cannot start throws to the caller.
        /// </summary>
        public void Start()
        {
            if (_running)
                return;
            foreach (Processor processor in Processors)
                processor.Start(this);
            _stopping = false;
            _running = true;
            _thread = new Thread(Run);
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Ends the thread, then runs the processors' stop work on the caller's thread.
        /// </summary>
        public void Stop()
        {
            if (_thread == null)
                return;
            _stopping = true;
            _thread.Join();
            _thread = null;
            foreach (Processor processor in Processors)
                processor.Stop();
            _running = false;
        }

        void Run()
        {
            while (!_stopping)
            {
                int count = 0;
                foreach (Processor processor in Processors)
                {
                    count = processor.Process(_block, count);
                    if (count <= 0)
                        break;
                }
                if (count < 0)
                    break;
                if (count == 0)
                    Thread.Sleep(10);
            }
            _running = false;
        }

        /// <summary>
        /// In-place radix-2 FFT; the inverse divides by the length.
        /// </summary>
        internal static void FFT(float[] re, float[] im, bool inverse)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                    j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    float t = re[i]; re[i] = re[j]; re[j] = t;
                    t = im[i]; im[i] = im[j]; im[j] = t;
                }
            }
            for (int length = 2; length <= n; length <<= 1)
            {
                double angle = (inverse ? 2 : -2) * Math.PI / length;
                int half = length / 2;
                for (int k = 0; k < half; k++)
                {
                    float wr = (float)Math.Cos(angle * k), wi = (float)Math.Sin(angle * k);
                    for (int p = k; p < n; p += length)
                    {
                        int q = p + half;
                        float tr = re[q] * wr - im[q] * wi, ti = re[q] * wi + im[q] * wr;
                        re[q] = re[p] - tr;
                        im[q] = im[p] - ti;
                        re[p] += tr;
                        im[p] += ti;
                    }
                }
            }
            if (inverse)
                for (int i = 0; i < n; i++)
                {
                    re[i] /= n;
                    im[i] /= n;
                }
        }
    }

    /// <summary>
    /// A step of the DSP chain. A processor overrides the Process form for the level it works
    /// at: raw PCM bytes in the DSP itself, real samples under a RawToRealProcessorGroup, a
    /// spectrum under a RealToSpectralGroup.
    /// </summary>
    public abstract class Processor
    {
        /// <summary>The DSP that last started this processor.</summary>
        internal DSP Dsp;

        /// <summary>A source's sample rate; other processors read Dsp.SampleRate.</summary>
        internal virtual int SampleRate
        {
            get { return 0; }
        }

        internal virtual void Start(DSP dsp)
        {
            Dsp = dsp;
        }

        internal virtual void Stop()
        {
        }

        /// <summary>
        /// Works on count bytes of 16-bit mono PCM and returns the byte count passed on. A
        /// source fills data instead and returns the bytes read, 0 when none are ready yet and
        /// -1 once it has run out.
        /// </summary>
        internal virtual int Process(byte[] data, int count)
        {
            return count;
        }

        /// <summary>Works on count samples in -1..1.</summary>
        internal virtual void Process(float[] samples, int count)
        {
        }

        /// <summary>
        /// Works on bins 0..length/2 of a windowed frame's spectrum; frames are hop samples apart.
        /// </summary>
        internal virtual void Process(float[] re, float[] im, int hop)
        {
        }
    }

    /// <summary>
    /// A processor that runs child processors in order at its own level.
    /// </summary>
    public abstract class ProcessorGroup : Processor
    {
        protected List<Processor> Children = new List<Processor>();

        public void Add(Processor processor)
        {
            Children.Add(processor);
        }

        internal override void Start(DSP dsp)
        {
            base.Start(dsp);
            foreach (Processor child in Children)
                child.Start(dsp);
        }

        internal override void Stop()
        {
            foreach (Processor child in Children)
                child.Stop();
        }
    }
}
