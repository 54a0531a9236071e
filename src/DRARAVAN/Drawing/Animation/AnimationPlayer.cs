using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing.Animation
{
    /// <summary>
    /// Plays a clip onto an array of bone transforms (relative to their parents): each keyed
    /// bone takes its last keyframe at or before the current time.
    /// </summary>
    public class AnimationPlayer
    {
        public AnimationClip Clip;
        public Matrix[] BoneTransforms;
        public bool Looping;
        public float Speed = 1;
        private TimeSpan _time;
        private bool _paused;
        private bool _finished;

        public AnimationPlayer(AnimationClip clip, Matrix[] boneTransforms, bool looping)
        {
            Clip = clip;
            BoneTransforms = boneTransforms;
            Looping = looping;
            Apply();
        }

        /// <summary>True once a clip that does not loop has reached its end.</summary>
        public bool Finished
        {
            get { return _finished; }
        }

        public bool Playing
        {
            get { return !_paused && !_finished; }
        }

        /// <summary>Position in the clip, 0 at its start and 1 at its end.</summary>
        public float Progress
        {
            get { return Clip.Duration.Ticks == 0 ? 1 : (float)_time.Ticks / Clip.Duration.Ticks; }
            set
            {
                _time = TimeSpan.FromTicks((long)(MathHelper.Clamp(value, 0, 1) * Clip.Duration.Ticks));
                _finished = false;
                Apply();
            }
        }

        public void Pause()
        {
            _paused = true;
        }

        public void Play()
        {
            _paused = false;
        }

        /// <summary>Advances by elapsed time times Speed and writes the bone transforms.</summary>
        public void Update(TimeSpan elapsed)
        {
            if (!Playing)
                return;
            _time += TimeSpan.FromTicks((long)(elapsed.Ticks * Speed));
            if (_time >= Clip.Duration)
            {
                if (Looping && Clip.Duration.Ticks > 0)
                    _time = TimeSpan.FromTicks(_time.Ticks % Clip.Duration.Ticks);
                else
                {
                    _time = Clip.Duration;
                    _finished = true;
                }
            }

            Apply();
        }

        private void Apply()
        {
            foreach (Keyframe keyframe in Clip.Keyframes)
            {
                if (keyframe.Time > _time)
                    break;
                BoneTransforms[keyframe.Bone] = keyframe.Transform;
            }
        }
    }
}
