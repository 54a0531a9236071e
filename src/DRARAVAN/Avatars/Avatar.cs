using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Avatar;
using Microsoft.Xna.Framework.GamerServices;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Animation;

namespace DRARAVAN.Avatars
{
    /// <summary>
    /// An avatar in the scene: a renderer for its description, a bone per AvatarBone that
    /// children can hang from, and clips from AvatarAnimationManager played by name.
    /// </summary>
    public class Avatar : Entity
    {
        public AvatarExpression Expression;
        public AvatarAnimationSet Animations;

        /// <summary>An avatar of a random description.</summary>
        public Avatar(bool random)
        {
            throw new NotImplementedException();
        }

        /// <summary>The avatar of the gamer signed in on that controller.</summary>
        public Avatar(PlayerIndex index)
        {
            throw new NotImplementedException();
        }

        public Avatar(AvatarDescription description)
        {
            throw new NotImplementedException();
        }

        public AvatarRendererState AvatarState
        {
            get { throw new NotImplementedException(); }
        }

        public Entity GetAvatarPart(AvatarBone bone)
        {
            throw new NotImplementedException();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            throw new NotImplementedException();
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The clips one avatar plays; a newly played clip replaces the current one.
    /// </summary>
    public class AvatarAnimationSet
    {
        public AnimationPlayer Play(string name)
        {
            throw new NotImplementedException();
        }

        public AnimationPlayer Play(string name, float startProgress)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The clips every avatar can play, registered by name with their looping.
    /// </summary>
    public class AvatarAnimationManager
    {
        public static readonly AvatarAnimationManager Instance = new AvatarAnimationManager();

        public void RegisterAnimation(string name, AnimationClip clip, bool looping)
        {
            throw new NotImplementedException();
        }
    }
}
