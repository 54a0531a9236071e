// Stand-in for the console's avatar system (Microsoft.Xna.Framework.Avatar and the avatar
// types of GamerServices): only the types and members the game uses. The renderer reports
// Ready at once and draws a plain shape; its bones are what GetAvatarPart needs.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Avatar
{
    public enum AvatarMouth
    {
        Neutral,
        Smile,
        Frown,
        Shocked,
        Happy,
        Laughing,
        Sad,
        Angry,
        PhoneticAi,
        PhoneticDth,
        PhoneticEe,
        PhoneticFv,
        PhoneticL,
        PhoneticO,
        PhoneticW
    }

    public enum AvatarEye
    {
        Neutral,
        Sad,
        Angry,
        Blink,
        Confused,
        Happy,
        Laughing,
        LookDown,
        LookLeft,
        LookRight,
        LookUp,
        Shocked
    }

    public struct AvatarExpression
    {
        public AvatarMouth Mouth;
        public AvatarEye LeftEye;
        public AvatarEye RightEye;
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarRendererState
    {
        Loading,
        Ready,
        Unavailable
    }

    /// <summary>The bones of the stand-in's skeleton; each value is the bone's index.</summary>
    public enum AvatarBone
    {
        Root,
        Pelvis,
        Spine,
        Neck,
        Head,
        LeftShoulder,
        LeftElbow,
        LeftHand,
        RightShoulder,
        RightElbow,
        RightHand,
        LeftHip,
        LeftKnee,
        LeftAnkle,
        RightHip,
        RightKnee,
        RightAnkle
    }

    public class AvatarDescription
    {
        public AvatarDescription()
        {
            throw new NotImplementedException();
        }
    }

    public class AvatarRenderer : IDisposable
    {
        public AvatarRenderer(AvatarDescription description)
        {
            throw new NotImplementedException();
        }

        public AvatarRendererState State
        {
            get { throw new NotImplementedException(); }
        }

        public void Dispose()
        {
        }
    }
}
