/*
 * Drives a crowd avatar that loops through randomly chosen animations. The constructor starts one
 * clip at once. Each update checks whether that clip has finished and, if so, picks the next one
 * from the excited list or the idle list, depending on Excited.
 */
using System;
using DRARAVAN.Drawing.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Avatars;

namespace DRARAVAN.AvatarSuperstar
{
    public class Fan : Avatar
    {
        private string[] idleAnims = { "Stand0", "Stand1", "Stand2", "Stand3", "Stand4", "Stand5", "Stand6", "Stand7" };
        private string[] excitedAnims = { "Stand0", "Stand1", "Celebrate", "Clap", "Shocked", "Laugh", "Surprised", "Wave" };
        private string animName;
        private Random rand = new Random();
        private AnimationPlayer animationPlayer;
        /// <summary>
        /// This flag is read only when the next animation is picked, so a change takes effect after
        /// the current clip finishes.
        /// </summary>
        public bool Excited;

        public Fan() : base(true)
        {
            PlayRandomAnim();
        }

        public float AnimationSpeed
        {
            set
            {
                // Has no effect while no animation player exists.
                if (animationPlayer != null)
                    animationPlayer.Speed = value;
            }
        }

        /// <summary>
        /// Pick an animation at random and play it.
        /// </summary>
        private void PlayRandomAnim()
        {
            if (Excited)
                animName = this.excitedAnims[rand.Next(this.excitedAnims.Length)];
            else
                animName = this.idleAnims[rand.Next(this.idleAnims.Length)];

            // The player is kept so that OnUpdate can poll Finished and AnimationSpeed can reach
            // it.
            animationPlayer = Animations.Play(animName, 0);
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // This check runs before base.OnUpdate, so a replacement clip is started before the
            // base update runs this frame.
            if (animationPlayer != null && animationPlayer.Finished)
            {
                PlayRandomAnim();
            }

            base.OnUpdate(gameTime);
        }
    }
}
