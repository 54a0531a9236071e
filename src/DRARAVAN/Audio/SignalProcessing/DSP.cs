using System;
using System.Collections.Generic;

namespace DRARAVAN.Audio.SignalProcessing
{
    /// <summary>
    /// Runs its processors in order, on a thread of its own, over the blocks that the first one
    /// (the source) produces.
    /// </summary>
    public class DSP
    {
        public List<Processor> Processors = new List<Processor>();

        public int SampleRate
        {
            get { throw new NotImplementedException(); }
        }

        public bool Running
        {
            get { throw new NotImplementedException(); }
        }

        public void Start()
        {
            throw new NotImplementedException();
        }

        public void Stop()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A step of the DSP chain.
    /// </summary>
    public abstract class Processor
    {
    }
}
