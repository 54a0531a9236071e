/*
 * Plays a library song through the shared MediaPlayer behind the SuperstarSong interface. Play
 * hands the song to MediaPlayer. Pause, Resume, Stop and IsPlaying read MediaPlayer.State, which
 * is global, so they reflect whatever MediaPlayer is doing, not only this instance. Artist, song
 * and album names are read from the Song on first request and then cached.
 */
using System;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;

namespace DRARAVAN.AvatarSuperstar
{
    public class MediaPlayerSong : SuperstarSong
    {
        private Song _song;
        private string _artistName;
        private string _songName;
        private string _albumName;

        public MediaPlayerSong(Song song)
        {
            _song = song;
        }

        public override void Play()
        {
            MediaPlayer.Play(_song);
            // Repeat is turned off, so the track plays once and IsPlaying turns false when
            // MediaPlayer returns to Stopped.
            MediaPlayer.IsRepeating = false;
            MediaPlayer.IsVisualizationEnabled = true;
        }

        public override void Pause()
        {
            if (MediaPlayer.State == MediaState.Playing)
                MediaPlayer.Pause();
        }

        public override void Resume()
        {
            if (MediaPlayer.State == MediaState.Paused)
                MediaPlayer.Resume();
        }

        public override void Stop()
        {
            // Stop is requested only while playback is active or paused.
            if (MediaPlayer.State == MediaState.Playing || MediaPlayer.State == MediaState.Paused)
                MediaPlayer.Stop();
        }

        public TimeSpan PlayPosition
        {
            get { return MediaPlayer.PlayPosition; }
        }

        public override bool IsPlaying
        {
            get
            {
                // A paused song counts as playing here; only the Stopped state reports false.
                return MediaPlayer.State != MediaState.Stopped;
            }
        }

        public override string ArtistName
        {
            get
            {
                // A null field means the name has not been fetched yet; after the first read, the
                // cached name is returned without touching the Song again.
                if (_artistName == null)
                    _artistName = _song.Artist.Name;

                return _artistName;
            }
        }

        public override string SongName
        {
            get
            {
                if (_songName == null)
                    _songName = _song.Name;

                return _songName;
            }
        }

        public override string AlbumName
        {
            get
            {
                if (_albumName == null)
                    _albumName = _song.Album.Name;

                return _albumName;
            }
        }
    }
}
