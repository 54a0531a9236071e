/*
 * Builds and animates the concert stage: render targets bound to the screen meshes, a crowd of
 * billboarded fans, camera-flash sparkles and particle emitters. The constructor scatters floor
 * positions that avoid the StageFloor triangles. It renders each Fan avatar into its own texture
 * through a separate scene and camera, then draws each texture as billboards at a slice of those
 * positions. Each frame, Draw may add random flash cards. OnUpdate turns the emitters off when the
 * DoEmit timer runs out and pins each emitter to its named bone.
 */
using System;
using System.Collections.Generic;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Collections;
using Microsoft.Xna.Framework.Content;
using DRARAVAN.Drawing.Particles;
using DRARAVAN.Avatars;
using DRARAVAN.Audio;
using Microsoft.Xna.Framework.GamerServices;

namespace DRARAVAN.AvatarSuperstar
{
    public class StageEntity : ModelEntity
    {
        /// <summary>
        /// This is the number of distinct fan avatars; each gets its own texture and billboard
        /// cloud.
        /// </summary>
        private const int AvatarTypes = 15;
        private BillboardCloud[] _billboards;
        private BillboardBatch _cameraFlashes;
        private Texture2D _flash;
        private Random _rand = new Random();
        /// <summary>
        /// Half the slots come from a wide area and half from a narrower one; all of them also
        /// serve as flash spawn points in Draw.
        /// </summary>
        private Vector3[] _fanLocations = new Vector3[2048];
        private List<Fan> Fans = new List<Fan>();
        private List<RenderTarget2D> _avatarTextures = new List<RenderTarget2D>();
        private List<ParticleEmitter> _emitters = new List<ParticleEmitter>();
        /// <summary>
        /// Targets are appended in mesh order, one per screen-mesh effect that has a diffuseTexture
        /// parameter, so the index order follows the model's mesh order.
        /// </summary>
        public List<RenderTarget2D> Screens = new List<RenderTarget2D>(3);
        /// <summary>
        /// Each name must match a skeleton bone; OnUpdate copies that bone's transform onto the
        /// emitter.
        /// </summary>
        public String[] EmitterNames = { "Emitter001", "Emitter002", "Emitter003", "Emitter004" };
        /// <summary>
        /// The countdown starts at zero, so the first update with nonzero elapsed time drops it
        /// below zero and switches off the emitters that the constructor left emitting.
        /// </summary>
        private TimeSpan emitTime = TimeSpan.Zero;
        public bool DoFlashes = true;

        public bool FansLoaded
        {
            get
            {
                // Returns true only when every fan reports Ready; an empty list also yields true.
                for (int i = 0; i < Fans.Count; i++)
                {
                    if (Fans[i].AvatarState != AvatarRendererState.Ready)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Activate the concert particles.
        /// </summary>
        public void DoEmit()
        {
            SoundManager.Instance.PlayInstance("CrowdCheerApplause");
            // Emitters stay on for three seconds; OnUpdate counts this down and turns them off
            // once it passes zero.
            emitTime = TimeSpan.FromSeconds(3);

            for (int i = 0; i < _emitters.Count; i++)
                _emitters[i].Emitting = true;
        }

        /// <summary>
        /// Have the fans cheer or stop cheering.
        /// </summary>
        public void SetFanExcitment(bool excited)
        {
            // Each fan reads this flag when it picks its next animation, so the change shows
            // gradually across the crowd.
            foreach (Fan fan in Fans)
                fan.Excited = excited;
        }

        /// <summary>
        /// Make the fans jump around faster or slower.
        /// </summary>
        public void SetFanSpeed(float speed)
        {
            for (int i = 0; i < Fans.Count; i++)
            {
                Fans[i].AnimationSpeed = speed;
            }
        }

        public StageEntity(AvatarSuperstarGame game, Model model) : base(model)
        {
            _flash = game.Content.Load<Texture2D>("Sparkle");
            _cameraFlashes = new BillboardBatch(game, 4);
            // setup rtts for screen display
            for (int i=0; i<model.Meshes.Count; i++)
            {
                ModelMesh mesh = model.Meshes[i];
                // Each screen mesh gets a render target for each effect with a diffuseTexture
                // parameter. That target becomes the effect's texture, so whatever is rendered
                // into Screens appears on the mesh.
                if (mesh.Name == "MainScreen")
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        EffectParameter texture = effect.Parameters["diffuseTexture"];
                        if (texture != null)
                        {
                            // The main screen uses a 1920x1080 target; the two smaller screens
                            // below use 256x256.
                            RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, 1920, 1080, false,
                                SurfaceFormat.Color, DepthFormat.Depth24);
                            Screens.Add(target);
                            texture.SetValue(target);
                        }
                    }
                }

                if (mesh.Name == "MainScreen01")
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        EffectParameter texture = effect.Parameters["diffuseTexture"];
                        if (texture != null)
                        {
                            RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, 256, 256, false,
                                SurfaceFormat.Color, DepthFormat.Depth24);
                            Screens.Add(target);
                            texture.SetValue(target);
                        }
                    }
                }

                if (mesh.Name == "MainScreen02")
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        EffectParameter texture = effect.Parameters["diffuseTexture"];
                        if (texture != null)
                        {
                            RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, 256, 256, false,
                                SurfaceFormat.Color, DepthFormat.Depth24);
                            Screens.Add(target);
                            texture.SetValue(target);
                        }
                    }
                }
            }

            // init billboard cards
            _billboards = new BillboardCloud[AvatarTypes];

            //init fan positions - get extracted model tris
            List<Triangle3D> tris = ExtractModelTris(model, true);
            //first pass is testing on the stage meshes
            int fanIndex = 0;
            // This first pass fills half of the positions with x in [-25, 25) and z in [-2, 25). A
            // point is resampled until a downward ray from height 100 misses every floor triangle,
            // so fans never stand on the stage.
            for (int i=0; i<_fanLocations.Length/2; i++)
            {
                bool found = false;
                Vector3 pos = Vector3.Zero;
                do
                {
                    found = false;
                     float x = (float) _rand.NextDouble();
                    x -= 0.5f;
                    float z = (float)_rand.NextDouble();
                    pos = new Vector3(x * 50.0f, 0, (z * 27) - 2);

                    //do intersect test 

                    Ray rr = new Ray(new Vector3(pos.X, 100, pos.Z), Vector3.Down);
                    for (int j = 0; j < tris.Count; j++)
                    {
                        Triangle3D t = tris[j];
                        float? res = t.Intersects(rr);
                        if (res.HasValue)
                        {
                            found = true;
                            break;
                        }
                    }

                } while (found);

                _fanLocations[fanIndex++] = pos;
            }

            

            // This second pass fills the other half from a smaller patch, with x in [-10, 10) and
            // z in [0, 15), using the same floor rejection test.
            for (int i = 0; i < _fanLocations.Length / 2; i++)
            {
                bool found = false;
                Vector3 pos = Vector3.Zero;
                do
                {
                    found = false;
                    float x = (float)_rand.NextDouble();
                    x -= 0.5f;
                    float z = (float)_rand.NextDouble();
                    pos = new Vector3(x * 20.0f, 0, (z * 15));
                    Ray rr = new Ray(new Vector3(pos.X, 100, pos.Z), Vector3.Down);
                    for (int j = 0; j < tris.Count; j++)
                    {
                        Triangle3D t = tris[j];
                        float? res = t.Intersects(rr);
                        if (res.HasValue)
                        {
                            found = true;
                            break;
                        }
                    }

                }
                while (found);

                _fanLocations[fanIndex++] = pos;
            }

            // Shuffling makes each cloud's consecutive slice mix positions from both passes
            // instead of taking a single region.
            ArrayTools.Randomize<Vector3>(_fanLocations, _rand);

            int loc = 0;
            // Integer division: 2048 / 15 gives 136 cards per cloud, so 2040 positions get a card
            // and the last 8 are used only for flashes.
            int perCloud = _fanLocations.Length / AvatarTypes;
            //configure several clouds of billboard avatars
            for (int i = 0; i < AvatarTypes; i++)
            {
                //create the creator and add it to this scene to be rendered in an rtt
                Fan fanner = new Fan();
                Fans.Add(fanner);

                // Each fan lives in its own scene registered with the performance screen. A
                // CameraView pairing this fan's target with camera1 is added to the screen's
                // views, and the billboards below use that target as their texture.
                Scene toRtt = new Scene();
                game._performanceScreeen.Scenes.Add(toRtt);
                toRtt.Children.Add(fanner);

                PerspectiveCamera camera1 = new PerspectiveCamera();
                

                camera1.LocalPosition = new Vector3(0.0f, 1, -1.5f);
                camera1.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.Pi); // rotate model 180 to look at user
                camera1.BackgroundColor = new Color(1, 1, 1, 1);

                toRtt.Children.Add(camera1);

                // The 256x512 size matches the 1 by 2 card size used below, so the avatar is not
                // stretched.
                RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, 256, 512, false, SurfaceFormat.Color, DepthFormat.Depth24);
                _avatarTextures.Add(target);
                game._performanceScreeen.Views.Add(new CameraView(target, camera1));

                // create the proper cloud
                _billboards[i] = new BillboardCloud(game);
                this.Children.Add(_billboards[i]);
                // Cards are collected between BeginSet and EndSet, and each cloud's cards are set
                // only here in the constructor.
                _billboards[i].BeginSet(BillBoardMode.SheetFacingFront);

                for (int j = 0; j < perCloud; j++)
                {
                    Vector3 pos = _fanLocations[loc++];
                    // Cards darken with distance from the origin: a position at length 12.5 is
                    // tinted mid grey, and one at length 25 is black.
                    Color c = Color.Lerp(Color.White, Color.Black, pos.Length() / 25.0f);
                    _billboards[i].DrawCard(_avatarTextures[i], pos, Vector3.Up, new Vector2(1.0f, 2.0f), c);
                }

                _billboards[i].EndSet(game.GraphicsDevice);
            }

            // init emitters
            for (int i=0; i<EmitterNames.Length; i++)
            {
                ParticleEmitter emitter = game.sprayEffect.CreateEmitter(game);
                _emitters.Add(emitter);
                emitter.Emitting = true;
                emitter.BlendState = BlendState.Additive;
                emitter.DrawPriority = 99;
                // The name is how OnUpdate finds the bone this emitter follows.
                emitter.Name = EmitterNames[i];
                this.Children.Add(emitter);
            }
        }

        /// <summary>
        /// Collects triangles from the mesh named StageFloor only and skips every other mesh.
        /// includeNoncoll is passed straight to the mesh extractor. If no mesh has that name, the
        /// list is empty and the fan placement rejects nothing.
        /// </summary>
        public static List<Triangle3D> ExtractModelTris(Model model, bool includeNoncoll)
        {
            List<Triangle3D> tris = new List<Triangle3D>();
            // Look up combined bone matrices for the entire model.            
            Matrix[] transforms = new Matrix[model.Bones.Count];
            // Absolute transforms fold in parent bones, so the extracted vertices are in model
            // space rather than relative to each mesh's own bone.
            model.CopyAbsoluteBoneTransformsTo(transforms);

            for (int d = 0; d < model.Meshes.Count; d++)
            {
                ModelMesh mesh = model.Meshes[d];
                if (mesh.Name != "StageFloor")
                    continue;

                List<Vector3> verts = new List<Vector3>();
                List<TriangleVertexIndices> indices = new List<TriangleVertexIndices>();

                DrawingTools.ExtractModelMeshData(mesh, ref transforms[mesh.ParentBone.Index], verts, indices, includeNoncoll);

                foreach (TriangleVertexIndices tri in indices)
                {
                    // Each index triple refers into verts for the same mesh, which is why both
                    // lists are rebuilt for every mesh.
                    Triangle3D tri3 = new Triangle3D(verts[tri.A], verts[tri.B], verts[tri.C]);
                    tris.Add(tri3);
                }
            }

            return tris;
        }

        /// <summary>
        /// Adjust fan instance directions
        /// </summary>
        /// <param name="faceFront"></param>
        public void SetFanFacing(bool faceFront)
        {
            for (int i = 0; i < Fans.Count; i++)
            {
                // Rotating the Fan avatars changes how they appear in their render textures, and
                // so on every billboard in their cloud.
                if (faceFront)
                    Fans[i].LocalRotation = Quaternion.Identity;
                else
                    Fans[i].LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.Pi);
            }
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            base.Draw(device, gameTime, view, projection);

            // draw flash burst
            if (DoFlashes && _rand.NextDouble() < 0.2)
            {
                _cameraFlashes.Begin(BillBoardMode.FacingAll);

                for (int i = 0; i < _rand.Next(4); i++)
                {
                    Vector3 pos = _fanLocations[_rand.Next(_fanLocations.Length)];
                    // Flashes are lifted to a fixed height of 1.8 above a fan's floor position,
                    // and their size ranges from 0 up to 0.5.
                    pos.Y = 1.8f;
                    float scale = ((float)_rand.NextDouble()) * 0.5f;
                    _cameraFlashes.DrawCard(_flash, pos, Vector3.Up, new Vector2(scale, scale), Color.White);
                }

                // Cards are transformed by this entity's LocalToWorld, so the fan positions are
                // treated as stage-local.
                _cameraFlashes.End(device, this.LocalToWorld, view, projection);
            }
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            base.OnUpdate(gameTime);
            emitTime -= gameTime.ElapsedGameTime;

            if (emitTime < TimeSpan.Zero)
            {
                for (int i = 0; i < _emitters.Count; i++)
                    _emitters[i].Emitting = false;
            }

            // This runs every update, so emitters track their bones even while emitting is off;
            // the Skeleton lookup needs each EmitterNames entry to exist as a bone.
            for (int i = 0; i < _emitters.Count; i++)
                _emitters[i].LocalToParent = Skeleton[_emitters[i].Name].Transform;
        }
    }
}
