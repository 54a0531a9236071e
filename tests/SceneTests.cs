/*
 * Unit tests of the drawing primitives that need no running game: ray-triangle hits, animation
 * playback, entity transform chains, draw ordering and particle spawning. Each test builds its
 * objects directly and checks numbers that can be worked out by hand.
 */
using System;
using System.Collections.Generic;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Animation;
using DRARAVAN.Drawing.Particles;
using Microsoft.Xna.Framework;
using Xunit;

namespace DRARAVAN.Tests
{
    public class SceneTests
    {
        [Fact]
        public void RayHitsTriangleFromEitherSideAndMissesOutside()
        {
            Triangle3D floor = new Triangle3D(new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(0, 0, 2));
            // The triangle lies in the y = 0 plane. A ray from y = 100 pointing down hits at
            // distance 100, and one from y = -3 pointing up hits at 3, so both faces count. The
            // point (1.5, 1.5) lies past the edge x + z = 2, and a ray pointing away from the
            // plane misses.
            Assert.Equal(100f, floor.Intersects(new Ray(new Vector3(0.5f, 100, 0.5f), Vector3.Down)).Value, 3);
            Assert.Equal(3f, floor.Intersects(new Ray(new Vector3(0.5f, -3, 0.5f), Vector3.Up)).Value, 3);
            Assert.Null(floor.Intersects(new Ray(new Vector3(1.5f, 100, 1.5f), Vector3.Down)));
            Assert.Null(floor.Intersects(new Ray(new Vector3(0.5f, 100, 0.5f), Vector3.Up)));
        }

        /// <summary>
        /// Two keys for bone 1, with x = 1 at 0 s and x = 2 at 1 s, in a clip lasting 2 s.
        /// </summary>
        private static AnimationClip TwoKeyClip()
        {
            List<Keyframe> keys = new List<Keyframe>();
            keys.Add(new Keyframe(1, TimeSpan.Zero, Matrix.CreateTranslation(1, 0, 0)));
            keys.Add(new Keyframe(1, TimeSpan.FromSeconds(1), Matrix.CreateTranslation(2, 0, 0)));
            return new AnimationClip(TimeSpan.FromSeconds(2), keys);
        }

        [Fact]
        public void PlayerStopsAtTheEndOrWrapsWhenLooping()
        {
            Matrix[] bones = new Matrix[2];
            // Constructing the player already poses the bones at time 0. At 1.5 s the second key
            // holds and progress is 1.5 / 2 = 0.75. One more second passes the end, so the
            // non-looping player finishes with progress held at 1.
            AnimationPlayer once = new AnimationPlayer(TwoKeyClip(), bones, false);
            Assert.Equal(1f, bones[1].Translation.X);
            once.Update(TimeSpan.FromSeconds(1.5));
            Assert.Equal(2f, bones[1].Translation.X);
            Assert.Equal(0.75f, once.Progress, 3);
            Assert.False(once.Finished);
            once.Update(TimeSpan.FromSeconds(1));
            Assert.True(once.Finished);
            Assert.False(once.Playing);
            Assert.Equal(1f, once.Progress, 3);

            // At speed 2, an update of 1.25 s advances 2.5 s, which wraps to 0.5 s in the 2 s
            // clip: progress is 0.25 and the first key gives x = 1. Updates while paused leave
            // progress alone. Setting Progress to 0.5 (1 s) poses the bones at once, giving x = 2.
            AnimationPlayer looping = new AnimationPlayer(TwoKeyClip(), bones, true);
            looping.Speed = 2;
            looping.Update(TimeSpan.FromSeconds(1.25));
            Assert.False(looping.Finished);
            Assert.Equal(0.25f, looping.Progress, 3);
            Assert.Equal(1f, bones[1].Translation.X);
            looping.Pause();
            looping.Update(TimeSpan.FromSeconds(1));
            Assert.Equal(0.25f, looping.Progress, 3);
            looping.Progress = 0.5f;
            Assert.Equal(2f, bones[1].Translation.X);
        }

        [Fact]
        public void ChildWorldTransformGoesThroughItsParent()
        {
            Entity parent = new Entity();
            Entity child = new Entity();
            parent.Children.Add(child);
            parent.LocalPosition = new Vector3(10, 0, 0);
            // A quarter turn about Up maps the child's local (1, 0, 0) to (0, 0, -1), so its world
            // point is (10, 0, -1). WorldToLocal of the parent maps it back to x = 1.
            parent.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.PiOver2);
            child.LocalPosition = new Vector3(1, 0, 0);
            Vector3 world = child.LocalToWorld.Translation;
            Assert.Equal(10f, world.X, 3);
            Assert.Equal(-1f, world.Z, 3);
            Assert.Equal(1f, Vector3.Transform(world, parent.WorldToLocal).X, 3);

            // Setting LocalToParent must be split back into LocalScale and LocalPosition.
            child.LocalToParent = Matrix.CreateScale(2) * Matrix.CreateTranslation(0, 3, 0);
            Assert.Equal(new Vector3(2), child.LocalScale);
            Assert.Equal(3f, child.LocalPosition.Y, 3);
        }

        [Fact]
        public void SceneDrawsVisibleEntitiesByPriorityKeepingTreeOrder()
        {
            Scene scene = new Scene();
            Entity a = new Entity(), b = new Entity(), c = new Entity(), hidden = new Entity(), d = new Entity();
            scene.Children.Add(a);
            a.Children.Add(b);
            scene.Children.Add(hidden);
            hidden.Children.Add(d);
            scene.Children.Add(c);
            a.DrawPriority = 5;
            hidden.Visible = false;
            // hidden and its child d are left out entirely. b and c keep their tree order, and a,
            // with the higher DrawPriority, comes last.
            Assert.Equal(new Entity[] { b, c, a }, scene.GetDrawList());
        }

        [Fact]
        public void EmitterSpawnsAtItsRateAndParticlesExpire()
        {
            ParticleEffect effect = new ParticleEffect();
            effect.ParticlesPerSecond = 10;
            effect.Lifetime = TimeSpan.FromSeconds(1);
            effect.MaxParticles = 8;
            ParticleEmitter emitter = effect.CreateEmitter(null);
            emitter.Emitting = true;
            // At 10 per second, 0.5 s spawns 5 particles. Another 0.4 s would bring the count to
            // 9, but it is capped at MaxParticles, 8. With emitting off, at 1.6 s the first five
            // are at least 1.1 s old and past their 1 s lifetime, leaving 3. Another 0.4 s expires
            // the rest.
            emitter.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5)));
            Assert.Equal(5, emitter.ActiveParticles);
            emitter.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.4)));
            Assert.Equal(8, emitter.ActiveParticles);
            emitter.Emitting = false;
            emitter.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.7)));
            Assert.Equal(3, emitter.ActiveParticles);
            emitter.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.4)));
            Assert.Equal(0, emitter.ActiveParticles);
        }
    }
}
