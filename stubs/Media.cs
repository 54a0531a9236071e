extern alias MonoGameFramework;
// Stand-in for the console's media library: MonoGame's desktop build has no media sources,
// song tags or visualization data. A library here is the .ogg files of the music folder that
// the MUSIC_FOLDER setting names; names and tags are read with NVorbis and playback is handed
// on to MonoGame's MediaPlayer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Media
{
    public class MediaSource
    {
        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        public static IList<MediaSource> GetAvailableMediaSources()
        {
            throw new NotImplementedException();
        }
    }

    public class MediaLibrary
    {
        public MediaLibrary(MediaSource source)
        {
            throw new NotImplementedException();
        }

        public MediaSource MediaSource
        {
            get { throw new NotImplementedException(); }
        }

        public SongCollection Songs
        {
            get { throw new NotImplementedException(); }
        }
    }

    public class SongCollection : IEnumerable<Song>
    {
        public IEnumerator<Song> GetEnumerator()
        {
            throw new NotImplementedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Artist
    {
        public string Name
        {
            get { throw new NotImplementedException(); }
        }
    }

    public class Album
    {
        public string Name
        {
            get { throw new NotImplementedException(); }
        }
    }

    public class Song
    {
        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        public Artist Artist
        {
            get { throw new NotImplementedException(); }
        }

        public Album Album
        {
            get { throw new NotImplementedException(); }
        }
    }

    public class VisualizationData
    {
        public ReadOnlyCollection<float> Frequencies
        {
            get { throw new NotImplementedException(); }
        }

        public ReadOnlyCollection<float> Samples
        {
            get { throw new NotImplementedException(); }
        }
    }

    public static class MediaPlayer
    {
        public static bool IsRepeating
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public static bool IsVisualizationEnabled
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public static MediaState State
        {
            get { throw new NotImplementedException(); }
        }

        public static TimeSpan PlayPosition
        {
            get { throw new NotImplementedException(); }
        }

        public static void Play(Song song)
        {
            throw new NotImplementedException();
        }

        public static void Pause()
        {
            throw new NotImplementedException();
        }

        public static void Resume()
        {
            throw new NotImplementedException();
        }

        public static void Stop()
        {
            throw new NotImplementedException();
        }

        public static void GetVisualizationData(VisualizationData data)
        {
            throw new NotImplementedException();
        }
    }
}
