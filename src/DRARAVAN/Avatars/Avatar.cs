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
        private AvatarRenderer _renderer;
        private Matrix[] _bones;
        private Entity[] _parts;

        /// <summary>An avatar of a random description.</summary>
        public Avatar(bool random)
            : this(AvatarDescription.CreateRandom())
        {
        }

        /// <summary>The avatar of the gamer signed in on that controller.</summary>
        public Avatar(PlayerIndex index)
            : this(AvatarDescription.FromGamer(Gamer.SignedInGamers[index]))
        {
        }

        /// <summary>
        /// Starts in the bind pose; each bone's entity hangs under its parent bone's entity,
        /// the root's under the avatar.
        /// </summary>
        public Avatar(AvatarDescription description)
        {
            _renderer = new AvatarRenderer(description);
            _bones = (Matrix[])AvatarRenderer.BindPose.Clone();
            _parts = new Entity[_bones.Length];
            for (int i = 0; i < _bones.Length; i++)
            {
                _parts[i] = new Entity();
                _parts[i].LocalToParent = _bones[i];
                int parent = AvatarRenderer.ParentBones[i];
                (parent < 0 ? this : _parts[parent]).Children.Add(_parts[i]);
            }

            Animations = new AvatarAnimationSet(_bones);
        }

        public AvatarRendererState AvatarState
        {
            get { return _renderer.State; }
        }

        public Entity GetAvatarPart(AvatarBone bone)
        {
            return _parts[(int)bone];
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            if (Animations.Current != null)
                Animations.Current.Update(gameTime.ElapsedGameTime);
            for (int i = 0; i < _bones.Length; i++)
                _parts[i].LocalToParent = _bones[i];
            base.OnUpdate(gameTime);
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            _renderer.World = LocalToWorld;
            _renderer.View = view;
            _renderer.Projection = projection;
            _renderer.Draw(device, _bones);
        }
    }

    /// <summary>
    /// The clips one avatar plays; a newly played clip replaces the current one.
    /// </summary>
    public class AvatarAnimationSet
    {
        internal AnimationPlayer Current;
        private Matrix[] _bones;

        internal AvatarAnimationSet(Matrix[] bones)
        {
            _bones = bones;
        }

        public AnimationPlayer Play(string name)
        {
            return Play(name, 0);
        }

        /// <summary>
        /// Plays the registered clip from startProgress (0 to 1), with its registered looping,
        /// starting over from the bind pose.
        /// </summary>
        public AnimationPlayer Play(string name, float startProgress)
        {
            AvatarAnimationManager manager = AvatarAnimationManager.Instance;
            Array.Copy(AvatarRenderer.BindPose, _bones, _bones.Length);
            Current = new AnimationPlayer(manager.Clips[name], _bones, manager.Looping[name]);
            Current.Progress = startProgress;
            return Current;
        }
    }

    /// <summary>
    /// The clips every avatar can play, registered by name with their looping.
    /// </summary>
    public class AvatarAnimationManager
    {
        public static readonly AvatarAnimationManager Instance = new AvatarAnimationManager();
        internal Dictionary<string, AnimationClip> Clips = new Dictionary<string, AnimationClip>();
        internal Dictionary<string, bool> Looping = new Dictionary<string, bool>();

        public void RegisterAnimation(string name, AnimationClip clip, bool looping)
        {
            Clips[name] = clip;
            Looping[name] = looping;
        }
    }
}
