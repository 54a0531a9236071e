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

    /// <summary>Stands in for a gamer's avatar: only a body colour, made from a seed.</summary>
    public class AvatarDescription
    {
        private static Random _random = new Random();
        internal Color Color;

        internal AvatarDescription(int seed)
        {
            Random random = new Random(seed);
            Color = new Color(random.Next(64, 256), random.Next(64, 256), random.Next(64, 256));
        }

        public static AvatarDescription CreateRandom()
        {
            return new AvatarDescription(_random.Next());
        }

        /// <summary>The same gamertag always gives the same description.</summary>
        internal static AvatarDescription FromGamer(Gamer gamer)
        {
            int seed = 0;
            foreach (char c in gamer.Gamertag)
                seed = seed * 31 + c;
            return new AvatarDescription(seed);
        }
    }

    /// <summary>
    /// Ready at once; draws a box along each bone and one for the head, lit, in the
    /// description's colour. The skeleton is a rough human 1.8 units tall, feet at y=0, facing
    /// -Z; BindPose is relative to each bone's parent and lists parents before children.
    /// </summary>
    public class AvatarRenderer : IDisposable
    {
        internal static readonly int[] ParentBones = { -1, 0, 1, 2, 3, 2, 5, 6, 2, 8, 9, 1, 11, 12, 1, 14, 15 };
        internal static readonly Matrix[] BindPose = new Matrix[17];
        /// <summary>Thickness of the box from each bone's parent to the bone; 0 draws none.</summary>
        private static readonly float[] _widths = { 0, 0, 0.3f, 0.34f, 0.1f, 0.1f, 0.09f, 0.08f, 0.1f, 0.09f, 0.08f, 0.12f, 0.13f, 0.11f, 0.12f, 0.13f, 0.11f };
        private static readonly VertexPositionNormalTexture[] _cube = new VertexPositionNormalTexture[24];
        private static readonly short[] _cubeIndices = new short[36];
        public Matrix World;
        public Matrix View;
        public Matrix Projection;
        private AvatarDescription _description;
        private BasicEffect _effect;
        private Matrix[] _absolute = new Matrix[BindPose.Length];

        static AvatarRenderer()
        {
            float[] offsets =
            {
                0, 0, 0, 0, 0.95f, 0, 0, 0.25f, 0, 0, 0.3f, 0, 0, 0.08f, 0,
                -0.2f, 0.27f, 0, -0.05f, -0.28f, 0, 0, -0.26f, 0,
                0.2f, 0.27f, 0, 0.05f, -0.28f, 0, 0, -0.26f, 0,
                -0.1f, -0.05f, 0, 0, -0.44f, 0, 0, -0.46f, 0,
                0.1f, -0.05f, 0, 0, -0.44f, 0, 0, -0.46f, 0
            };
            for (int i = 0; i < BindPose.Length; i++)
                BindPose[i] = Matrix.CreateTranslation(offsets[i * 3], offsets[i * 3 + 1], offsets[i * 3 + 2]);

            // A unit box, x and z from -0.5 to 0.5, y from 0 to 1, faces wound clockwise.
            for (int f = 0; f < 6; f++)
            {
                Vector3 n = new Vector3(f % 3 == 0 ? 1 : 0, f % 3 == 1 ? 1 : 0, f % 3 == 2 ? 1 : 0) * (f < 3 ? 1 : -1);
                Vector3 s = new Vector3(n.Y, n.Z, n.X);
                Vector3 t = Vector3.Cross(n, s);
                for (int c = 0; c < 4; c++)
                {
                    Vector3 corner = (n + s * (c == 0 || c == 3 ? 1 : -1) + t * (c < 2 ? 1 : -1)) / 2 + new Vector3(0, 0.5f, 0);
                    _cube[f * 4 + c] = new VertexPositionNormalTexture(corner, n, Vector2.Zero);
                }

                for (int i = 0; i < 6; i++)
                    _cubeIndices[f * 6 + i] = (short)(f * 4 + new[] { 0, 2, 1, 0, 3, 2 }[i]);
            }
        }

        public AvatarRenderer(AvatarDescription description)
        {
            _description = description;
        }

        public AvatarRendererState State
        {
            get { return AvatarRendererState.Ready; }
        }

        /// <summary>Draws the avatar posed by bones (relative to their parents) at World.</summary>
        public void Draw(GraphicsDevice device, Matrix[] bones)
        {
            if (_effect == null)
            {
                _effect = new BasicEffect(device);
                _effect.EnableDefaultLighting();
                _effect.DiffuseColor = _description.Color.ToVector3();
            }

            _effect.View = View;
            _effect.Projection = Projection;
            for (int i = 0; i < bones.Length; i++)
            {
                int parent = ParentBones[i];
                _absolute[i] = bones[i] * (parent < 0 ? World : _absolute[parent]);
                if (_widths[i] > 0)
                    DrawBox(device, bones[i].Translation, _widths[i], _absolute[parent]);
            }

            DrawBox(device, new Vector3(0, 0.22f, 0), 0.2f, _absolute[(int)AvatarBone.Head]);
        }

        /// <summary>Draws a box of the given thickness from the origin of space to end.</summary>
        private void DrawBox(GraphicsDevice device, Vector3 end, float width, Matrix space)
        {
            Vector3 y = Vector3.Normalize(end);
            Vector3 x = Vector3.Normalize(Vector3.Cross(y, Math.Abs(y.Z) < 0.9f ? Vector3.UnitZ : Vector3.UnitX)) * width;
            Vector3 z = Vector3.Cross(x, y);
            _effect.World = new Matrix(x.X, x.Y, x.Z, 0, end.X, end.Y, end.Z, 0, z.X, z.Y, z.Z, 0, 0, 0, 0, 1) * space;
            _effect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _cube, 0, 24, _cubeIndices, 0, 12);
        }

        public void Dispose()
        {
        }
    }
}
