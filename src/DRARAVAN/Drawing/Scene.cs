using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// The root of a scene graph; draws its visible entities in DrawPriority order.
    /// </summary>
    public class Scene : Entity
    {
        public void Draw(GraphicsDevice device, GameTime gameTime, Camera camera)
        {
            throw new NotImplementedException();
        }
    }

    public class DrawEventArgs : EventArgs
    {
        public GraphicsDevice Device;
        public GameTime GameTime;

        public DrawEventArgs(GraphicsDevice device, GameTime gameTime)
        {
            Device = device;
            GameTime = gameTime;
        }
    }

    public class UpdateEventArgs : EventArgs
    {
        public GameTime GameTime;

        public UpdateEventArgs(GameTime gameTime)
        {
            GameTime = gameTime;
        }
    }
}
