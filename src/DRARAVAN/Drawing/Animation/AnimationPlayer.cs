using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing.Animation
{
    /// <summary>
    /// Plays a clip onto an array of bone transforms (relative to their parents).
    /// </summary>
    public class AnimationPlayer
    {
        public AnimationClip Clip;
        public Matrix[] BoneTransforms;
        public bool Looping;
        public float Speed = 1;

        public AnimationPlayer(AnimationClip clip, Matrix[] boneTransforms, bool looping)
        {
            throw new NotImplementedException();
        }

        /// <summary>True once a clip that does not loop has reached its end.</summary>
        public bool Finished
        {
            get { throw new NotImplementedException(); }
        }

        public bool Playing
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>Position in the clip, 0 at its start and 1 at its end.</summary>
        public float Progress
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public void Pause()
        {
            throw new NotImplementedException();
        }

        public void Play()
        {
            throw new NotImplementedException();
        }

        /// <summary>Advances by elapsed time times Speed and writes the bone transforms.</summary>
        public void Update(TimeSpan elapsed)
        {
            throw new NotImplementedException();
        }
    }
}
