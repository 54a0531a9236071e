using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace DRARAVAN.Drawing.Animation
{
    public struct Keyframe
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;

        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }
    }

    /// <summary>
    /// Bone transforms (relative to the bone's parent) keyed in time, sorted by time.
    /// </summary>
    public class AnimationClip
    {
        public TimeSpan Duration;
        public List<Keyframe> Keyframes;

        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;
        }
    }

    /// <summary>
    /// Reads an AnimationClip: Int64 duration ticks, Int32 keyframe count, then per keyframe
    /// Int32 bone, Int64 time ticks, Matrix transform.
    /// </summary>
    public class AnimationClipReader : ContentTypeReader<AnimationClip>
    {
        protected override AnimationClip Read(ContentReader input, AnimationClip existingInstance)
        {
            TimeSpan duration = TimeSpan.FromTicks(input.ReadInt64());
            int count = input.ReadInt32();
            List<Keyframe> keyframes = new List<Keyframe>(count);
            for (int i = 0; i < count; i++)
            {
                int bone = input.ReadInt32();
                TimeSpan time = TimeSpan.FromTicks(input.ReadInt64());
                keyframes.Add(new Keyframe(bone, time, input.ReadMatrix()));
            }

            return new AnimationClip(duration, keyframes);
        }
    }
}
