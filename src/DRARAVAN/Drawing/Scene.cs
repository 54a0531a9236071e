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
        private List<Entity> _drawList = new List<Entity>();

        /// <summary>
        /// Restores back-face culling and linear sampling (a SpriteBatch may have changed them),
        /// then draws each entity with its own blend and depth states.
        /// </summary>
        public void Draw(GraphicsDevice device, GameTime gameTime, Camera camera)
        {
            Matrix view = camera.View;
            Matrix projection = camera.GetProjection(device.Viewport.AspectRatio);
            device.RasterizerState = RasterizerState.CullCounterClockwise;
            device.SamplerStates[0] = SamplerState.LinearWrap;
            foreach (Entity entity in GetDrawList())
            {
                device.BlendState = entity.BlendState;
                device.DepthStencilState = entity.DepthStencilState;
                entity.Draw(device, gameTime, view, projection);
            }
        }

        /// <summary>
        /// The visible entities under the scene, depth first, stably sorted by DrawPriority.
        /// </summary>
        internal List<Entity> GetDrawList()
        {
            _drawList.Clear();
            Collect(this);
            for (int i = 1; i < _drawList.Count; i++)
            {
                Entity entity = _drawList[i];
                int j = i;
                for (; j > 0 && _drawList[j - 1].DrawPriority > entity.DrawPriority; j--)
                    _drawList[j] = _drawList[j - 1];
                _drawList[j] = entity;
            }

            return _drawList;
        }

        private void Collect(Entity parent)
        {
            foreach (Entity child in parent.Children)
            {
                if (child.Visible)
                {
                    _drawList.Add(child);
                    Collect(child);
                }
            }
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
