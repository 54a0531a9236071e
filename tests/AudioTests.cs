/*
 * Mono 16-bit test signals are built in memory and fed into DSP chains through a
 * SourceDataProcessor. Each run is polled until the end of its source stops it. The tests then
 * compare recorded bytes, measured pitch and levels with values worked out from the signal.
 */
using System;
using System.Diagnostics;
using System.Threading;
using DRARAVAN.Audio;
using DRARAVAN.Audio.SignalProcessing;
using DRARAVAN.Audio.SignalProcessing.Processors;
using DRARAVAN.Multimedia.Audio;
using Xunit;

namespace DRARAVAN.Tests
{
    public class AudioTests
    {
        const int Rate = 44100;

        static RawPCMData Signal(int samples, Func<int, double> sample)
        {
            // The signal is two bytes per sample: 16-bit mono at Rate, with values from -1 to 1
            // scaled by 32767. For example, 0.5 gives 16383.5, which Math.Round takes to the even
            // 16384.
            byte[] data = new byte[samples * 2];
            for (int i = 0; i < samples; i++)
            {
                short s = (short)Math.Round(sample(i) * 32767);
                // Each sample is stored low byte first.
                data[2 * i] = (byte)s;
                data[2 * i + 1] = (byte)(s >> 8);
            }
            return new RawPCMData(1, Rate, 16, data);
        }

        static RawPCMData Sine(double frequency, int samples)
        {
            return Signal(samples, i => 0.5 * Math.Sin(2 * Math.PI * frequency * i / Rate));
        }

        /// <summary>Runs a DSP over a non-looping source until the source's end stops it.</summary>
        static DSP Run(RawPCMData data, params Processor[] processors)
        {
            // The DSP is polled every millisecond for up to 20 s. The assertion turns a chain that
            // never stops into a failure instead of a hang.
            DSP dsp = new DSP();
            dsp.Processors.Add(new SourceDataProcessor(data));
            dsp.Processors.AddRange(processors);
            dsp.Start();
            Stopwatch watch = Stopwatch.StartNew();
            while (dsp.Running && watch.Elapsed.TotalSeconds < 20)
                Thread.Sleep(1);
            Assert.False(dsp.Running);
            return dsp;
        }

        static short Sample(byte[] data, int i)
        {
            // Casting to short restores the sign, so bytes 0x00 and 0x80 give -32768.
            return (short)(data[2 * i] | data[2 * i + 1] << 8);
        }

        static RealToSpectralGroup Spectral(int size, int overSampling, Processor child)
        {
            RealToSpectralGroup group = new RealToSpectralGroup();
            group.FFTSize = size;
            group.OverSampling = overSampling;
            if (child != null)
                group.Add(child);
            return group;
        }

        [Theory]
        [InlineData(440)]
        public void RecordChainMeasuresPitchAndLevelAndRecordsUpToCapacity(double frequency)
        {
            RawPCMData tone = Sine(frequency, Rate);
            // The capacity of 30000 bytes is 15000 samples, fewer than the tone's 44100. So
            // recording must end at capacity, leaving Recording false and holding exactly the
            // tone's first 30000 bytes.
            MemoryRecordProcessor recorder = new MemoryRecordProcessor(30000);
            RawToRealProcessorGroup real = new RawToRealProcessorGroup();
            RealLevelsProcessor levels = new RealLevelsProcessor();
            AnaylzeProcessor analyze = new AnaylzeProcessor();
            real.Add(levels);
            real.Add(Spectral(512, 1, analyze));
            recorder.StartRecord();

            DSP dsp = Run(tone, recorder, real);

            Assert.Equal(Rate, dsp.SampleRate);
            Assert.Equal(frequency, analyze.PrimaryFrequency.Value, frequency * 0.01);
            // Expected magnitude: 512 / 4 × 0.5 = 64, a quarter of the FFT size times the
            // amplitude, give or take 6.
            Assert.Equal(512 / 4 * 0.5, analyze.PrimaryFrequency.Magnitude, 6.0);
            Assert.Equal(0.5, levels.PeakLevel, 0.01);
            Assert.False(recorder.Recording);
            Assert.Equal(tone.Data.AsSpan(0, 30000).ToArray(), recorder.GetData());
        }

        [Fact]
        public void LoopingSourceKeepsTheDspRunningUntilStopped()
        {
            SourceDataProcessor source = new SourceDataProcessor(Sine(440, 1000));
            source.Loop = true;
            DSP dsp = new DSP();
            dsp.Processors.Add(source);
            dsp.Start();
            // Without looping, the 1000-sample source (about 23 ms) would have ended well before
            // 200 ms.
            Thread.Sleep(200);
            Assert.True(dsp.Running);
            dsp.Stop();
            Assert.False(dsp.Running);
        }

        [Theory]
        [InlineData(0, 69, 0)]
        [InlineData(-0.25, 68, 0.75)]
        public void ToneIsTheSemitoneBelowAndTheFractionAboveIt(double offset, int semitone, float detune)
        {
            // 440 Hz is semitone 69 with no detune. A quarter semitone lower falls on 68 plus
            // 0.75.
            Tone tone = Tone.FromFrequency((float)(440 * Math.Pow(2, offset / 12)));
            Assert.Equal(semitone, tone.Semitone);
            Assert.Equal(detune, tone.Detune, 0.001f);
        }

        [Fact]
        public void SpectralGroupResynthesizesTheSignalDelayedAndPassesItWhenInactive()
        {
            // A chirp whose frequency rises along the signal, at amplitude 0.4.
            RawPCMData chirp = Signal(20000, i => Math.Sin(i * i * 0.001) * 0.4);
            foreach (bool active in new bool[] { true, false })
            {
                RawToRealProcessorGroup real = new RawToRealProcessorGroup();
                RealToSpectralGroup spectral = Spectral(512, 4, null);
                spectral.Active = active;
                real.Add(spectral);
                MemoryRecordProcessor output = new MemoryRecordProcessor(40000);
                output.StartRecord();
                Run(chirp, real, output);
                byte[] data = output.GetData();
                // When active, the output trails the input by the FFT size of 512 samples. When
                // inactive it passes unchanged. Only samples 2000 to 18999 are compared, within ±2
                // for rounding.
                int lag = active ? 512 : 0;
                for (int i = 2000; i < 19000; i++)
                    Assert.InRange(Sample(data, i) - Sample(chirp.Data, i - lag), -2, 2);
            }
        }

        [Theory]
        [InlineData(447.7, 325.0, 329.63)]
        public void AutoTunerMovesDetunedNotesToTheNearestSemitoneAtTheirLevel(double first, double second, double tuned)
        {
            // The phase is summed continuously: 447.7 Hz for the first second, then 325 Hz for the
            // next, so the change has no jump.
            RawPCMData notes = Signal(Rate * 2, i => 0.5 * Math.Sin(2 * Math.PI * (first * Math.Min(i, Rate) + second * Math.Max(0, i - Rate)) / Rate));
            foreach (bool active in new bool[] { true, false })
            {
                RawToRealProcessorGroup real = new RawToRealProcessorGroup();
                RealToSpectralGroup tuner = Spectral(512, 3, new AutoTuner());
                tuner.Active = active;
                RealLevelsProcessor levels = new RealLevelsProcessor();
                AnaylzeProcessor analyze = new AnaylzeProcessor();
                real.Add(tuner);
                real.Add(levels);
                real.Add(Spectral(8192, 1, analyze));
                Run(notes, real);
                // The check is against the second note: 329.63 Hz, the semitone nearest 325 Hz,
                // when tuning, and 325 Hz itself when not. The level check shows tuning keeps the
                // amplitude near 0.5.
                Assert.Equal(active ? tuned : second, analyze.PrimaryFrequency.Value, 1.0);
                Assert.Equal(0.5, levels.PeakLevel, 0.03);
            }
        }

        [Fact]
        public void DelayAddsDecayingCopiesOnlyWhileActive()
        {
            // One click of 0.8 at sample 10, silence elsewhere.
            RawPCMData click = Signal(5000, i => i == 10 ? 0.8 : 0);
            foreach (bool active in new bool[] { true, false })
            {
                RawToRealProcessorGroup real = new RawToRealProcessorGroup();
                DelayProcessor delay = new DelayProcessor();
                delay.Delay = TimeSpan.FromMilliseconds(20);
                delay.Decay = 0.5f;
                delay.Active = active;
                real.Add(delay);
                MemoryRecordProcessor output = new MemoryRecordProcessor(10000);
                output.StartRecord();
                Run(click, real, output);
                byte[] data = output.GetData();
                // 882 samples, which is 20 ms at 44100 Hz.
                int step = Rate / 50;
                for (int i = 0; i < 5000; i++)
                {
                    // Echo n is expected at sample 10 + 882n at 0.8 × 32767 / 2ⁿ. Within 5000
                    // samples that gives n = 0 to 5, the last at 4420. When inactive only the
                    // click at n = 0 remains. The i >= 10 guard keeps negative remainders out.
                    int echo = (i - 10) % step == 0 && i >= 10 && (active || i == 10) ? (i - 10) / step : -1;
                    Assert.Equal(echo < 0 ? 0 : 0.8 * 32767 / Math.Pow(2, echo), Sample(data, i), 1.0);
                }
            }
        }

        [Theory]
        [InlineData(128)]
        public void BeatFinderAveragesTheRateOfLowBandPulses(float bpm)
        {
            BeatFinder finder = new BeatFinder();
            float[] frequencies = new float[256];
            Random random = new Random(1);
            double time = 0;
            for (int f = 0; f < 60 * 20; f++)
            {
                // Every seventh frame counts double, so the steps are uneven. The 1200 frames, 172
                // of them doubled, span 1372/60 ≈ 22.9 s.
                TimeSpan elapsed = TimeSpan.FromSeconds(f % 7 == 0 ? 2 / 60.0 : 1 / 60.0);
                time += elapsed.TotalSeconds;
                // Every fifth pulse is missed and a stray one comes between two others.
                double beat = time * bpm / 60;
                // A pulse covers the first tenth of each beat, about 47 ms at 128 bpm. Beats
                // numbered 3, 8, 13 and so on are skipped, and a stray pulse falls at beat 6.55.
                bool pulse = beat % 1 < 0.1 && (int)beat % 5 != 3 || Math.Abs(beat - 6.55) < 0.05;
                for (int i = 0; i < 256; i++)
                    frequencies[i] = (float)((i < 64 && pulse ? 0.8 : 0.5) + random.NextDouble() * 0.02);
                finder.Update(frequencies, elapsed);
                // At f = 30 the time is 36/60 = 0.6 s, beat 1.28, so two pulses have passed and
                // the average must still be 0.
                if (f == 30)
                    Assert.Equal(0, finder.AverageBMP);
            }
            // The tolerance is 2%, which is 2.56 bpm at 128.
            Assert.Equal(bpm, finder.AverageBMP, bpm * 0.02f);
        }
    }
}
