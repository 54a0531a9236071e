/*
 * Attaches a set of perspective cameras to a rigged model so that each camera follows the skeleton
 * bone of the same name. The constructor creates one camera per entry in cameraNames and parents
 * it to the rig. Every update copies each matching bone's pose onto its camera.
 */
using System;
using System.Collections.Generic;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DRARAVAN.AvatarSuperstar
{
    public class CamerasRig : ModelEntity
    {
        public List<Camera> cameras = new List<Camera>();
        /// <summary>
        /// Each name must match a bone in the model's skeleton, because OnUpdate looks cameras up
        /// by their Name.
        /// </summary>
        private string[] cameraNames = { "Camera Far", "Camera Face", "Camera Back", "Camera CloseUp" };

        public CamerasRig(Scene scene, Model model) : base(model)
        {
            for (int i = 0; i < this.cameraNames.Length; i++)
            {
                Camera camera = new PerspectiveCamera();
                cameras.Add(camera);
                camera.Name = this.cameraNames[i];
                this.Children.Add(camera);
            }
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            base.OnUpdate(gameTime);

            Matrix worldToLocal = this.WorldToLocal;

            for (int i = 0; i < cameras.Count; i++)
            {
                // Multiplying the world bone transform by WorldToLocal gives the bone's pose
                // relative to this rig, which is the space of the camera's local position.
                Matrix boneToLocal = this.WorldBoneTransforms[this.Skeleton[cameras[i].Name].Index] * worldToLocal;

                Vector3 scale, trans;
                Quaternion rot;
                // The bone's scale is discarded; only translation and rotation reach the camera.
                boneToLocal.Decompose(out scale, out rot, out trans);

                cameras[i].LocalPosition = trans;
                cameras[i].LocalRotation = rot;
            }
        }
    }
}
