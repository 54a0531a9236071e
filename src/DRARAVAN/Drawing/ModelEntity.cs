/*
 * Draws a model as a scene entity, with optional bone animation. It keeps its own array of bone
 * transforms relative to their parents, which an AnimationPlayer writes. Each update copies that
 * array into the Model, takes the absolute bone transforms, and multiplies each by the entity's
 * world matrix into WorldBoneTransforms. Draw then places every mesh at its parent bone's entry
 * there, so the pose drawn is the one from the last update.
 */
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
        private Matrix[] _boneTransforms;
        private Matrix[] _absoluteTransforms;
        private AnimationPlayer _player;

        public ModelEntity(Model model)
        {
            Model = model;
            Skeleton = model.Bones;
            // All three arrays are sized to the bone count; the bind pose is copied in first, so
            // bones without keyframes keep it.
            _boneTransforms = new Matrix[model.Bones.Count];
            _absoluteTransforms = new Matrix[model.Bones.Count];
            WorldBoneTransforms = new Matrix[model.Bones.Count];
            model.CopyBoneTransformsTo(_boneTransforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    if (effect is BasicEffect)
                        ((BasicEffect)effect).EnableDefaultLighting();
                }
            }

            // Fills WorldBoneTransforms so a draw before the first update works, using the world
            // transform the entity has at construction.
            UpdateWorldBones();
        }

        /// <summary>
        /// Plays the named clip of the model's Tag; throws KeyNotFoundException when there is none.
        /// </summary>
        public AnimationPlayer PlayClip(string name, bool looping)
        {
            // A Tag that is not this dictionary type throws the same exception as a name missing
            // from the dictionary.
            Dictionary<string, AnimationClip> clips = Model.Tag as Dictionary<string, AnimationClip>;
            if (clips == null)
                throw new KeyNotFoundException(name);
            // Replaces any earlier player; the new one writes this entity's bone array and applies
            // its time-zero keyframes at once.
            _player = new AnimationPlayer(clips[name], _boneTransforms, looping);
            return _player;
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            if (_player != null)
            {
                _player.Update(gameTime.ElapsedGameTime);
                // The animated pose is written into the Model so that CopyAbsoluteBoneTransformsTo
                // below chains it through the bone hierarchy.
                Model.CopyBoneTransformsFrom(_boneTransforms);
            }

            // Runs even with no player, so moving the entity moves its bones.
            UpdateWorldBones();
            base.OnUpdate(gameTime);
        }

        private void UpdateWorldBones()
        {
            Matrix world = LocalToWorld;
            Model.CopyAbsoluteBoneTransformsTo(_absoluteTransforms);
            // Bone-to-model comes first, then model-to-world, following the row-vector order used
            // here.
            for (int i = 0; i < _absoluteTransforms.Length; i++)
                WorldBoneTransforms[i] = _absoluteTransforms[i] * world;
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            foreach (ModelMesh mesh in Model.Meshes)
            {
                Matrix world = WorldBoneTransforms[mesh.ParentBone.Index];
                foreach (Effect effect in mesh.Effects)
                {
                    BasicEffect basic = effect as BasicEffect;
                    if (basic != null)
                    {
                        basic.World = world;
                        basic.View = view;
                        basic.Projection = projection;
                    }
                    else if (effect.Parameters["WorldViewProj"] != null)
                        effect.Parameters["WorldViewProj"].SetValue(world * view * projection);
                }

                mesh.Draw();
            }
        }
    }
}
