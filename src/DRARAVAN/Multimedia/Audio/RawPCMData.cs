/*
 * Holds a block of interleaved PCM bytes together with the channel count, sample rate and bits per
 * sample needed to read them. The constructor stores the four values as given, without checking
 * them.
 */
using System;

namespace DRARAVAN.Multimedia.Audio
{
    /// <summary>
    /// Interleaved PCM samples with their format.
    /// </summary>
    public class RawPCMData
    {
        public int Channels;
        public int SampleRate;
        public int BitsPerSample;
        public byte[] Data;

        public RawPCMData(int channels, int sampleRate, int bitsPerSample, byte[] data)
        {
            Channels = channels;
            SampleRate = sampleRate;
            BitsPerSample = bitsPerSample;
            Data = data;
        }
    }
}
