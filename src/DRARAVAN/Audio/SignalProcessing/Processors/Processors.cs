using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Audio;
using DRARAVAN.Multimedia.Audio;

namespace DRARAVAN.Audio.SignalProcessing.Processors
{
    /// <summary>
    /// The source that reads a microphone (16-bit mono), capturing while the DSP runs.
    /// </summary>
    public class MicInputProcessor : Processor, IDisposable
    {
        Microphone _microphone;

        public MicInputProcessor(Microphone microphone)
        {
            _microphone = microphone;
            // MonoGame's OpenAL microphone hands out no data while BufferReady has no handler.
            _microphone.BufferReady += new EventHandler<EventArgs>(_microphone_BufferReady);
        }

        void _microphone_BufferReady(object sender, EventArgs e)
        {
        }

        internal override int SampleRate
        {
            get { return _microphone.SampleRate; }
        }

        internal override void Start(DSP dsp)
        {
            base.Start(dsp);
            _microphone.Start();
        }

        internal override void Stop()
        {
            _microphone.Stop();
        }

        internal override int Process(byte[] data, int count)
        {
            return _microphone.GetData(data);
        }

        public void Dispose()
        {
            _microphone.Stop();
            _microphone.BufferReady -= new EventHandler<EventArgs>(_microphone_BufferReady);
        }
    }

    /// <summary>
    /// The source that plays 16-bit mono PCM from memory, once or looping.
    /// </summary>
    public class SourceDataProcessor : Processor
    {
        public bool Loop;

        RawPCMData _data;
        int _offset;

        public SourceDataProcessor(RawPCMData data)
        {
            _data = data;
        }

        /// <summary>The next sample to play.</summary>
        public int Position
        {
            get { return _offset / 2; }
            set { _offset = value * 2; }
        }

        internal override int SampleRate
        {
            get { return _data.SampleRate; }
        }

        internal override int Process(byte[] data, int count)
        {
            int length = _data.Data.Length & ~1;
            if (_offset >= length)
            {
                if (!Loop || length == 0)
                    return -1;
                _offset = 0;
            }
            count = Math.Min(data.Length, length - _offset);
            Buffer.BlockCopy(_data.Data, _offset, data, 0, count);
            _offset += count;
            return count;
        }
    }

    /// <summary>
    /// Records the bytes passing through into memory until its capacity is full.
    /// </summary>
    public class MemoryRecordProcessor : Processor
    {
        byte[] _buffer;
        volatile int _recorded;
        volatile bool _recording;

        public MemoryRecordProcessor(int capacity)
        {
            _buffer = new byte[capacity];
        }

        /// <summary>Starts a new recording, dropping the previous one.</summary>
        public void StartRecord()
        {
            _recorded = 0;
            _recording = true;
        }

        public bool Recording
        {
            get { return _recording; }
        }

        public int BytesRecorded
        {
            get { return _recorded; }
        }

        /// <summary>A copy of the recorded bytes.</summary>
        public byte[] GetData()
        {
            byte[] data = new byte[_recorded];
            Buffer.BlockCopy(_buffer, 0, data, 0, data.Length);
            return data;
        }

        internal override int Process(byte[] data, int count)
        {
            if (_recording)
            {
                int n = Math.Min(count, _buffer.Length - _recorded);
                Buffer.BlockCopy(data, 0, _buffer, _recorded, n);
                _recorded += n;
                if (_recorded == _buffer.Length)
                    _recording = false;
            }
            return count;
        }
    }

    /// <summary>
    /// Plays the blocks on the speakers through a DynamicSoundEffectInstance. Blocks wait in a
    /// queue of their own and are submitted from BufferNeeded, which MonoGame raises on the game
    /// thread (the only thread that may touch the instance's buffer queue) once at Play and then
    /// once per finished buffer; while the DSP runs but nothing is pending or ready, a short
    /// silence keeps the events coming. With WaitForOutput the DSP thread waits while more than
    /// MaxBuffers blocks are pending, so a memory source plays in real time.
    /// </summary>
    public class OutputProcessor : Processor, IDisposable
    {
        const int MaxBuffers = 12;

        public bool WaitForOutput;

        DynamicSoundEffectInstance _instance;
        ConcurrentQueue<byte[]> _queue = new ConcurrentQueue<byte[]>();
        byte[] _silence = new byte[2048];

        internal override void Start(DSP dsp)
        {
            base.Start(dsp);
            if (_instance == null)
            {
                _instance = new DynamicSoundEffectInstance(dsp.SampleRate, AudioChannels.Mono);
                _instance.BufferNeeded += new EventHandler<EventArgs>(_instance_BufferNeeded);
            }
            _instance.Play();
        }

        /// <summary>
        /// Raised on the frame after a buffer finished: everything queued goes out as two buffers,
        /// so the next event comes while the second half still plays and a slow frame rate does
        /// not starve the speaker. Silence goes out only when nothing is pending, since a pending
        /// buffer raises the next event itself and silence between blocks would lengthen the take.
        /// </summary>
        void _instance_BufferNeeded(object sender, EventArgs e)
        {
            byte[] buffer;
            List<byte[]> blocks = new List<byte[]>();
            int length = 0;
            while (_queue.TryDequeue(out buffer))
            {
                blocks.Add(buffer);
                length += buffer.Length;
            }
            if (length == 0)
            {
                if (Dsp.Running && _instance.PendingBufferCount == 0)
                    _instance.SubmitBuffer(_silence);
                return;
            }
            byte[] merged = new byte[length];
            int offset = 0;
            foreach (byte[] block in blocks)
            {
                Buffer.BlockCopy(block, 0, merged, offset, block.Length);
                offset += block.Length;
            }
            int half = length / 4 * 2;
            if (half > 0)
                _instance.SubmitBuffer(merged, 0, half);
            _instance.SubmitBuffer(merged, half, length - half);
        }

        internal override void Stop()
        {
            _instance.Stop();
            _queue.Clear();
        }

        internal override int Process(byte[] data, int count)
        {
            byte[] buffer = new byte[count];
            Buffer.BlockCopy(data, 0, buffer, 0, count);
            _queue.Enqueue(buffer);
            while (WaitForOutput && !Dsp.Stopping && _queue.Count + _instance.PendingBufferCount > MaxBuffers)
                Thread.Sleep(5);
            return count;
        }

        public void Dispose()
        {
            if (_instance != null)
                _instance.Dispose();
        }
    }
}
