using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using DRARAVAN.Multimedia.Audio;

namespace DRARAVAN.Audio.SignalProcessing.Processors
{
    public class MicInputProcessor : Processor, IDisposable
    {
        public MicInputProcessor(Microphone microphone) { throw new NotImplementedException(); }
        public void Dispose() { throw new NotImplementedException(); }
    }

    public class SourceDataProcessor : Processor
    {
        public bool Loop;
        public SourceDataProcessor(RawPCMData data) { throw new NotImplementedException(); }
        public int Position { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    }

    public class MemoryRecordProcessor : Processor
    {
        public MemoryRecordProcessor(int capacity) { throw new NotImplementedException(); }
        public void StartRecord() { throw new NotImplementedException(); }
        public bool Recording { get { throw new NotImplementedException(); } }
        public int BytesRecorded { get { throw new NotImplementedException(); } }
        public byte[] GetData() { throw new NotImplementedException(); }
    }

    public class RawToRealProcessorGroup : Processor
    {
        public void Add(Processor processor) { throw new NotImplementedException(); }
    }

    public class RealLevelsProcessor : Processor
    {
        public float PeakLevel { get { throw new NotImplementedException(); } }
    }

    public class RealToSpectralGroup : Processor
    {
        public int OverSampling;
        public int FFTSize;
        public bool Active = true;
        public void Add(Processor processor) { throw new NotImplementedException(); }
    }

    public struct FrequencyReading
    {
        public float Value;
        public float Magnitude;
    }

    public class AnaylzeProcessor : Processor
    {
        public FrequencyReading PrimaryFrequency { get { throw new NotImplementedException(); } }
    }

    public class AutoTuner : Processor
    {
    }

    public class DelayProcessor : Processor
    {
        public TimeSpan Delay;
        public float Decay;
        public bool Active = true;
    }

    public class OutputProcessor : Processor, IDisposable
    {
        public bool WaitForOutput;
        public void Dispose() { throw new NotImplementedException(); }
    }
}
