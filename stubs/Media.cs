/*
 * Each library lists the .ogg files of one folder, and each song reads its tags only when first
 * asked for them. MediaPlayer passes playback to MonoGame but keeps its own clock and
 * visualization flag. GetVisualizationData decodes the playing file again with a reader of its
 * own, which Play discards.
 */
extern alias MonoGameFramework;
// Stand-in for the console's media library: MonoGame's desktop build has no media sources,
// song tags or visualization data. A library here is the .ogg files of the music folder that
// the MUSIC_FOLDER setting names (default ~/Music); names and tags are read with NVorbis and
// playback is handed on to MonoGame's MediaPlayer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using NVorbis;
using MG = MonoGameFramework::Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Media
{
    public class MediaSource
    {
        private string _name;
        internal string Folder;

        public string Name
        {
            get { return _name; }
        }

        public static IList<MediaSource> GetAvailableMediaSources()
        {
            string folder = Environment.GetEnvironmentVariable("MUSIC_FOLDER");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Music");

            MediaSource source = new MediaSource();
            source.Folder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
            source._name = Path.GetFileName(source.Folder);
            return new MediaSource[] { source };
        }
    }

    public class MediaLibrary
    {
        private MediaSource _source;

        public MediaLibrary(MediaSource source)
        {
            _source = source;
        }

        public MediaSource MediaSource
        {
            get { return _source; }
        }

        public SongCollection Songs
        {
            get
            {
                // A missing folder is an empty library.
                string[] files = Directory.Exists(_source.Folder) ? Directory.GetFiles(_source.Folder, "*.ogg") : new string[0];
                Array.Sort(files, StringComparer.Ordinal);
                return new SongCollection(Array.ConvertAll(files, f => new Song(f)));
            }
        }
    }

    public class SongCollection : IEnumerable<Song>
    {
        private IList<Song> _songs;

        internal SongCollection(IList<Song> songs)
        {
            _songs = songs;
        }

        public IEnumerator<Song> GetEnumerator()
        {
            return _songs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Artist
    {
        private string _name;

        internal Artist(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }

    public class Album
    {
        private string _name;

        internal Album(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }

    public class Song
    {
        internal readonly string Path;
        private string _name;
        private Artist _artist;
        private Album _album;

        internal Song(string path)
        {
            Path = path;
        }

        public string Name
        {
            get { ReadTags(); return _name; }
        }

        public Artist Artist
        {
            get { ReadTags(); return _artist; }
        }

        public Album Album
        {
            get { ReadTags(); return _album; }
        }

        /// <summary>
        /// Reads the tags on first use; the game's thread and the artist lookup thread both call it.
        /// </summary>
        private void ReadTags()
        {
            lock (this)
            {
                if (_name != null)
                    return;

                using (VorbisReader reader = new VorbisReader(Path))
                {
                    _artist = new Artist(Tag(reader.Tags.Artist, "Unknown Artist"));
                    _album = new Album(Tag(reader.Tags.Album, "Unknown Album"));
                    _name = Tag(reader.Tags.Title, System.IO.Path.GetFileNameWithoutExtension(Path));
                }
            }
        }

        private static string Tag(string value, string missing)
        {
            return string.IsNullOrEmpty(value) ? missing : value;
        }
    }

    public class VisualizationData
    {
        internal float[] FrequencyData = new float[256];
        internal float[] SampleData = new float[256];
        private ReadOnlyCollection<float> _frequencies;
        private ReadOnlyCollection<float> _samples;

        public VisualizationData()
        {
            _frequencies = new ReadOnlyCollection<float>(FrequencyData);
            _samples = new ReadOnlyCollection<float>(SampleData);
        }

        public ReadOnlyCollection<float> Frequencies
        {
            get { return _frequencies; }
        }

        public ReadOnlyCollection<float> Samples
        {
            get { return _samples; }
        }
    }

    public static class MediaPlayer
    {
        private const int FftSize = 2048;
        private static bool _isVisualizationEnabled;
        private static Song _song;
        private static MG.Song _playing;
        private static Stopwatch _clock = new Stopwatch();
        private static VorbisReader _reader;
        private static List<float> _mono = new List<float>();
        private static long _monoStart;
        private static float[] _buffer = new float[0];
        private static float[] _re = new float[FftSize];
        private static float[] _im = new float[FftSize];

        public static bool IsRepeating
        {
            get { return MG.MediaPlayer.IsRepeating; }
            set { MG.MediaPlayer.IsRepeating = value; }
        }

        /// <summary>
        /// Kept here: MonoGame's own flag is always false and has no setter.
        /// </summary>
        public static bool IsVisualizationEnabled
        {
            get { return _isVisualizationEnabled; }
            set { _isVisualizationEnabled = value; }
        }

        public static MediaState State
        {
            get { return MG.MediaPlayer.State; }
        }

        /// <summary>
        /// Playing time from a clock kept here: MonoGame's PlayPosition is how far its decoder has
        /// read, up to 1.5 s ahead of the sound and moving in 0.5 s steps.
        /// </summary>
        public static TimeSpan PlayPosition
        {
            get { return State == MediaState.Stopped ? TimeSpan.Zero : _clock.Elapsed; }
        }

        public static void Play(Song song)
        {
            MG.Song old = _playing;
            _playing = MG.Song.FromUri(song.Name, new Uri(song.Path));
            MG.MediaPlayer.Play(_playing);
            _clock.Restart();
            if (old != null)
                old.Dispose();
            if (_reader != null)
                _reader.Dispose();
            _reader = null;
            _song = song;
        }

        public static void Pause()
        {
            MG.MediaPlayer.Pause();
            _clock.Stop();
        }

        public static void Resume()
        {
            MG.MediaPlayer.Resume();
            _clock.Start();
        }

        public static void Stop()
        {
            MG.MediaPlayer.Stop();
            _clock.Reset();
        }

        /// <summary>
        /// Decodes the playing file at the play position: 256 mono samples, and the spectrum of
        /// FftSize samples in 256 bands spaced logarithmically from 20 Hz to 20 kHz, each the
        /// band's peak power in decibels, 0 at -80 dB and 1 at a full-scale sine. The file is
        /// decoded forward only, as the position only moves forward within a play (NVorbis 0.10.5
        /// can fail seeking into a file's last page).
        /// </summary>
        public static void GetVisualizationData(VisualizationData data)
        {
            Array.Clear(data.FrequencyData);
            Array.Clear(data.SampleData);
            if (!_isVisualizationEnabled || _song == null || State != MediaState.Playing)
                return;

            if (_reader == null)
            {
                _reader = new VorbisReader(_song.Path);
                _buffer = new float[FftSize * _reader.Channels];
                _mono.Clear();
                _monoStart = 0;
            }
            int channels = _reader.Channels;
            // This is the clock's position in samples, so at 44100 Hz, 2 s gives 88200. Buffered
            // samples before it are dropped, and decoding goes on until FftSize samples lie from
            // it onward or the file ends. The loop below zero-pads any shortfall.
            long position = (long)(PlayPosition.TotalSeconds * _reader.SampleRate);
            while (true)
            {
                int drop = (int)Math.Clamp(position - _monoStart, 0, _mono.Count);
                _mono.RemoveRange(0, drop);
                _monoStart += drop;
                if (_mono.Count >= FftSize)
                    break;
                int read = _reader.ReadSamples(_buffer, 0, _buffer.Length) / channels;
                if (read == 0)
                    break;
                for (int i = 0; i < read; i++)
                {
                    float sum = 0;
                    for (int c = 0; c < channels; c++)
                        sum += _buffer[i * channels + c];
                    _mono.Add(sum / channels);
                }
            }

            for (int i = 0; i < FftSize; i++)
            {
                float sample = i < _mono.Count ? _mono[i] : 0;
                if (i < 256)
                    data.SampleData[i] = Math.Clamp(sample, -1f, 1f);
                _re[i] = sample * (float)(0.5 - 0.5 * Math.Cos(2 * Math.PI * i / FftSize));
                _im[i] = 0;
            }
            DRARAVAN.Audio.SignalProcessing.DSP.FFT(_re, _im, false);

            double binWidth = (double)_reader.SampleRate / FftSize;
            // This is FftSize²/16 = 262144, the square of FftSize/4, taken as the windowed
            // full-scale sine's peak. A power of 10⁻⁸ of it maps to 1 + (-8)/8 = 0.
            double fullScale = FftSize * FftSize / 16.0;
            for (int k = 0; k < 256; k++)
            {
                // At 44100 Hz a bin is about 21.5 Hz wide, so band 0 starts in bin 0. hi is forced
                // past lo so that narrow low bands still read one bin.
                int lo = (int)(20 * Math.Pow(1000, k / 256.0) / binWidth);
                int hi = Math.Max(lo + 1, (int)(20 * Math.Pow(1000, (k + 1) / 256.0) / binWidth));
                double power = 0;
                for (int j = lo; j < hi && j < FftSize / 2; j++)
                    power = Math.Max(power, (double)_re[j] * _re[j] + (double)_im[j] * _im[j]);
                if (power > 0)
                    data.FrequencyData[k] = (float)Math.Clamp(1 + Math.Log10(power / fullScale) / 8, 0, 1);
            }
        }
    }
}
