using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing.Particles
{
    /// <summary>
    /// The settings of a particle effect, loaded from content; each emitter made from it runs
    /// its own particles.
    /// </summary>
    public class ParticleEffect
    {
        public Texture2D Texture;
        public float ParticlesPerSecond;
        public TimeSpan Lifetime;
        public Vector3 Velocity;
        public float VelocitySpread;
        public Vector3 Gravity;
        public float StartSize;
        public float EndSize;
        public Color StartColor;
        public Color EndColor;
        public int MaxParticles;

        public ParticleEmitter CreateEmitter(Game game)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Reads a ParticleEffect: Texture2D (object), Single particles per second, Int64 lifetime
    /// ticks, Vector3 velocity, Single velocity spread, Vector3 gravity, Single start size,
    /// Single end size, Color start, Color end, Int32 max particles.
    /// </summary>
    public class ParticleEffectReader : ContentTypeReader<ParticleEffect>
    {
        protected override ParticleEffect Read(ContentReader input, ParticleEffect existingInstance)
        {
            ParticleEffect effect = new ParticleEffect();
            effect.Texture = input.ReadObject<Texture2D>();
            effect.ParticlesPerSecond = input.ReadSingle();
            effect.Lifetime = TimeSpan.FromTicks(input.ReadInt64());
            effect.Velocity = input.ReadVector3();
            effect.VelocitySpread = input.ReadSingle();
            effect.Gravity = input.ReadVector3();
            effect.StartSize = input.ReadSingle();
            effect.EndSize = input.ReadSingle();
            effect.StartColor = input.ReadColor();
            effect.EndColor = input.ReadColor();
            effect.MaxParticles = input.ReadInt32();
            return effect;
        }
    }

    /// <summary>
    /// Spawns particles at its world position while Emitting; live particles run out their
    /// lifetime after it stops.
    /// </summary>
    public class ParticleEmitter : Entity
    {
        public bool Emitting;

        public ParticleEmitter(Game game, ParticleEffect effect)
        {
            throw new NotImplementedException();
        }

        public int ActiveParticles
        {
            get { throw new NotImplementedException(); }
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
}
