/*
 * Builds the on-stage avatar that holds a microphone and casts a simple shadow. Both constructors,
 * one taking a player index and one taking an avatar description, parent the mic model to the
 * right-hand bone and add a shadow model as a child. Each update then slides the shadow beneath
 * the pelvis.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using DRARAVAN.Avatars;
using DRARAVAN.Collections;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Animation;

namespace DRARAVAN.AvatarSuperstar
{
    public class Singer : Avatar
    {
        ModelEntity shadowEnt;

        public Singer(PlayerIndex index, Model shadowModel, Model mic) : base(index)
        {
            // find right hand
            ModelEntity micEntity = new ModelEntity(mic);
            // Making the mic a child of the hand part lets it move with the hand as the avatar
            // animates.
            base.GetAvatarPart(AvatarBone.RightHand).Children.Add(micEntity);
            
            shadowEnt = new ModelEntity(shadowModel);
            this.shadowEnt.DrawPriority = 50;
            this.shadowEnt.BlendState = BlendState.AlphaBlend;
            // Depth is read but not written, so geometry in front hides the blended shadow, but
            // the shadow occludes nothing drawn after it.
            this.shadowEnt.DepthStencilState = DepthStencilState.DepthRead;
            this.Children.Add(shadowEnt);
        }

        public Singer(AvatarDescription desc, Model shadowModel, Model mic)
            : base(desc)
        {
            // find right hand
            ModelEntity micEntity = new ModelEntity(mic);
            base.GetAvatarPart(AvatarBone.RightHand).Children.Add(micEntity);

            shadowEnt = new ModelEntity(shadowModel);
            this.shadowEnt.DrawPriority = 50;
            this.shadowEnt.BlendState = BlendState.AlphaBlend;
            this.shadowEnt.DepthStencilState = DepthStencilState.DepthRead;
            this.Children.Add(shadowEnt);
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            Matrix m = this.GetAvatarPart(AvatarBone.Pelvis).LocalToParent;
            Vector3 trans, scale;
            Quaternion rot;

            m.Decompose(out scale, out rot, out trans);

            // Y is pinned to zero so the shadow stays at ground level while following the pelvis
            // horizontally; for example, a pelvis at (0.3, 0.9, -1) puts the shadow at (0.3, 0,
            // -1).
            this.shadowEnt.LocalPosition = new Vector3(trans.X, 0, trans.Z);
            
            base.OnUpdate(gameTime);
        }
    }
}
