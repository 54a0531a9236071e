using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// A pass of a SceneScreen: sets its render target (null is the window), then raises
    /// AfterDraw.
    /// </summary>
    public class View
    {
        public RenderTarget2D Target;
        public event EventHandler<DrawEventArgs> AfterDraw;

        public View(RenderTarget2D target)
        {
            Target = target;
        }

        public virtual void Draw(GraphicsDevice device, GameTime gameTime)
        {
            device.SetRenderTarget(Target);
            OnAfterDraw(device, gameTime);
        }

        protected void OnAfterDraw(GraphicsDevice device, GameTime gameTime)
        {
            if (AfterDraw != null)
                AfterDraw(this, new DrawEventArgs(device, gameTime));
        }
    }

    /// <summary>
    /// Draws the scene that holds its camera, as that camera sees it, into its target.
    /// </summary>
    public class CameraView : View
    {
        public Camera Camera;

        public CameraView(RenderTarget2D target, Camera camera)
            : base(target)
        {
            Camera = camera;
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime)
        {
            device.SetRenderTarget(Target);
            device.Clear(Camera.BackgroundColor);
            Camera.Scene.Draw(device, gameTime, Camera);
            OnAfterDraw(device, gameTime);
        }
    }
}
