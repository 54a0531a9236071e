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
            get { return Matrix.Invert(LocalToWorld); }
        }

        public abstract Matrix GetProjection(float aspectRatio);
    }

    public class PerspectiveCamera : Camera
    {
        /// <summary>
        /// Vertical; by default 2 units tall at 1.5 units away, so a fan camera 1.5 from an avatar
        /// and 1 up fills a 1x2 card with it at full size.
        /// </summary>
        public float FieldOfView = 2 * (float)Math.Atan(1 / 1.5);
        public float NearPlane = 0.1f;
        public float FarPlane = 1000f;

        public override Matrix GetProjection(float aspectRatio)
        {
            return Matrix.CreatePerspectiveFieldOfView(FieldOfView, aspectRatio, NearPlane, FarPlane);
        }
    }
}
