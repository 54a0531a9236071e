using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing.Animation;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// Draws a model; its bones can be animated by the clips stored in the model's Tag (a
    /// dictionary of AnimationClip by name).
    /// </summary>
    public class ModelEntity : Entity
    {
        public Model Model;
        public ModelBoneCollection Skeleton;
        public Matrix[] WorldBoneTransforms;

        public ModelEntity(Model model)
        {
            throw new NotImplementedException();
        }

        public AnimationPlayer PlayClip(string name, bool looping)
        {
            throw new NotImplementedException();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            base.OnUpdate(gameTime);
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            throw new NotImplementedException();
        }
    }
}
