/*
 * Defines the song abstraction the game plays through, along with an implementation backed by a
 * sound cue. SoundManagerSong stores its metadata at construction. Play asks the sound manager for
 * a new cue instance and keeps it, and Stop and IsPlaying treat a paused cue as still active.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using DRARAVAN.Audio;

namespace DRARAVAN.AvatarSuperstar
{
    public abstract class SuperstarSong
    {
        public abstract void Play();
        public abstract void Pause();
        public abstract void Resume();
        public abstract void Stop();
        public abstract string ArtistName { get; }
        public abstract string SongName { get; }
        public abstract string AlbumName { get; }
        public abstract bool IsPlaying { get; }
    }

    public class SoundManagerSong : SuperstarSong
    {
        private String _cueName;
        private Cue _cue;
        private string _artistName;
        private string _songName;
        private string _albumName;

        public SoundManagerSong(String cueName, string artistName, string songName, string albumName)
        {
            _cueName = cueName;
            _artistName = artistName;
            _songName = songName;
            _albumName = albumName;
        }

        public override void Play()
        {
            // Each call replaces the stored cue with a new instance; the previous cue is not
            // stopped here.
            _cue = SoundManager.Instance.PlayInstance(_cueName);
        }

        public override void Pause()
        {
            // Play must have run first, since _cue is null until then.
            _cue.Pause();
        }

        public override void Resume()
        {
            _cue.Resume();
        }

        public override void Stop()
        {
            if (_cue != null)
            {
                // A null cue means Play was never called. Otherwise the cue is stopped
                // immediately, without an authored fade, and only while it is playing or paused.
                if (_cue.IsPlaying || _cue.IsPaused)
                    _cue.Stop(AudioStopOptions.Immediate);
            }
        }

        public override bool IsPlaying
        {
            get {
                if (_cue == null)
                    return false;

                // Paused counts as playing, the same as in MediaPlayerSong, so IsPlaying stays
                // true until the cue is stopped or ends.
                return _cue.IsPlaying || _cue.IsPaused;
            }
        }

        public override string ArtistName
        {
            get { return _artistName; }
        }

        public override string SongName
        {
            get { return _songName; }
        }

        public override string AlbumName
        {
            get { return _albumName; }
        }
    }
}
