using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// A camera looks down its local -Z axis; its view is the inverse of its world transform.
    /// </summary>
    public abstract class Camera : Entity
    {
        public Color BackgroundColor = Color.Black;

        public Matrix View
        {
            get { throw new NotImplementedException(); }
        }

        public abstract Matrix GetProjection(float aspectRatio);
    }

    public class PerspectiveCamera : Camera
    {
        public float FieldOfView = MathHelper.PiOver4;
        public float NearPlane = 0.1f;
        public float FarPlane = 1000f;

        public override Matrix GetProjection(float aspectRatio)
        {
            throw new NotImplementedException();
        }
    }
}
