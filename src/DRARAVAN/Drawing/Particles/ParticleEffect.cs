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
            return new ParticleEmitter(game, this);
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
        private ParticleEffect _effect;
        private BillboardBatch _batch;
        private Particle[] _particles;
        private int _count;
        private float _toSpawn;
        private Random _random = new Random();

        private struct Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public float Age;
        }

        public ParticleEmitter(Game game, ParticleEffect effect)
        {
            _effect = effect;
            _particles = new Particle[effect.MaxParticles];
            _batch = new BillboardBatch(game, effect.MaxParticles);
        }

        public int ActiveParticles
        {
            get { return _count; }
        }

        /// <summary>
        /// Ages and moves the particles (in world space), drops the expired ones, then spawns
        /// new ones while Emitting, up to MaxParticles.
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            for (int i = 0; i < _count; )
            {
                Particle p = _particles[i];
                p.Age += elapsed;
                if (p.Age >= _effect.Lifetime.TotalSeconds)
                {
                    _particles[i] = _particles[--_count];
                    continue;
                }

                p.Velocity += _effect.Gravity * elapsed;
                p.Position += p.Velocity * elapsed;
                _particles[i++] = p;
            }

            _toSpawn = Emitting ? _toSpawn + _effect.ParticlesPerSecond * elapsed : 0;
            Vector3 origin = LocalToWorld.Translation;
            for (; _toSpawn >= 1; _toSpawn--)
            {
                if (_count == _particles.Length)
                    continue;
                Vector3 spread = new Vector3((float)_random.NextDouble(), (float)_random.NextDouble(), (float)_random.NextDouble()) * 2 - Vector3.One;
                _particles[_count].Position = origin;
                _particles[_count].Velocity = _effect.Velocity + spread * _effect.VelocitySpread;
                _particles[_count++].Age = 0;
            }

            base.OnUpdate(gameTime);
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            _batch.Begin(BillBoardMode.FacingAll);
            for (int i = 0; i < _count; i++)
            {
                float lifeFraction = _particles[i].Age / (float)_effect.Lifetime.TotalSeconds;
                float size = MathHelper.Lerp(_effect.StartSize, _effect.EndSize, lifeFraction);
                _batch.DrawCard(_effect.Texture, _particles[i].Position, Vector3.Up, new Vector2(size, size), Color.Lerp(_effect.StartColor, _effect.EndColor, lifeFraction));
            }

            _batch.End(device, Matrix.Identity, view, projection);
        }
    }
}
