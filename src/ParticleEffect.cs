/*
 * Runs a particle burst as a sliding window over preallocated arrays. Particles between
 * endOfDeadParticlesIndex and endOfLiveParticlesIndex are alive; they are drawn here and moved by
 * subclasses. The constructor draws lifetime, batch size, total count and batch interval from the
 * settings, then fills every slot. Each Update releases at most one batch, and after the lifetime
 * ends it retires the oldest batch too.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using System;

namespace Hyperbolic
{
    public abstract class ParticleEffect
    {
        protected Vector2[] points;
        protected Vector2[] directions;
        protected Color[] colors;
        protected Vector2[] velocities;

        protected Vector2 position;
        private int lifeLeft;
        private int numParticlesPerRound;
        private int maxParticles;
        private int roundTime;
        protected int timeSinceLastRound;

        private ParticleSettings settings;
        private Effect effect;
        private Texture2D particleTexture, particleColorsTexture;

        protected int endOfLiveParticlesIndex;
        protected int endOfDeadParticlesIndex;

        private Level level;

        private Color[] possibleColors = { Color.AliceBlue, Color.BlueViolet, Color.Blue, Color.CadetBlue, Color.CornflowerBlue, Color.MediumSlateBlue, Color.DeepSkyBlue };

        /// <summary>
        /// True once the dead end reaches the array length, which means every particle has been
        /// released and retired.
        /// </summary>
        public bool IsDead { get { return endOfDeadParticlesIndex == maxParticles; } }

        public ParticleEffect(Vector2 position, ParticleSettings settings, Effect effect, Texture2D particleTexture, Texture2D particleColorsTexture, Level level)
        {
            this.position = position;
            this.settings = settings;
            this.effect = effect;
            this.particleTexture = particleTexture;
            this.particleColorsTexture = particleColorsTexture;
            this.level = level;

            // Random.Next excludes the upper bound, so a 1000 to 3000 range yields 1000 to 2999
            // ms; equal bounds return that value.
            lifeLeft = level.Random.Next(settings.minLife, settings.maxLife);
            numParticlesPerRound = level.Random.Next(settings.minParticlesPerRound, settings.maxParticlesPerRound);
            maxParticles = level.Random.Next(settings.minParticles, settings.maxParticles);
            roundTime = level.Random.Next(settings.minRoundTime, settings.maxRoundTime);

            Init();
        }

        private void Init()
        {
            points = new Vector2[maxParticles];
            directions = new Vector2[maxParticles];
            colors = new Color[maxParticles];
            velocities = new Vector2[maxParticles];
            // GetData copies pixels row by row, so pixel (x, y) sits at y * Width + x, which the
            // colour pick below relies on.
            Color[] colorMap = new Color[particleColorsTexture.Width * particleColorsTexture.Height];

            particleColorsTexture.GetData(colorMap);

            for (int i = 0; i < maxParticles; i++)
            {
                points[i] = new Vector2(position.X, position.Y);
                Vector2 dir = new Vector2((float)level.Random.NextDouble() * 2 - 1, (float)level.Random.NextDouble() * 2 - 1);
                dir.Normalize();
                directions[i] = dir;
                velocities[i].X = dir.X * (float)level.Random.NextDouble() * 250;
                // The vertical speed is a negated absolute value, so particles start moving up or
                // level, since screen Y grows downward. Horizontal spread is scaled by a second
                // random factor of up to 250.
                velocities[i].Y = -Math.Abs(dir.Y * 500);

                colors[i] = colorMap[(level.Random.Next(particleColorsTexture.Height) * particleColorsTexture.Width + level.Random.Next(particleColorsTexture.Width))];
            }
        }

        public virtual void Update(GameTime gameTime)
        {
            if (lifeLeft > 0)
            {
                lifeLeft -= gameTime.ElapsedGameTime.Milliseconds;
            }

            // Milliseconds is the millisecond component of the frame time, which equals the frame
            // length for frames under one second.
            timeSinceLastRound += gameTime.ElapsedGameTime.Milliseconds;

            if (timeSinceLastRound > roundTime)
            {
                // Only one batch is released per Update, and the remainder carries over: with
                // roundTime 10 and a 16 ms frame, 6 ms is kept.
                timeSinceLastRound -= roundTime;

                if (endOfLiveParticlesIndex < maxParticles)
                {
                    // Example: at 300 per round and 3500 in total, round 12 reaches 3600, which is
                    // clamped to 3500.
                    endOfLiveParticlesIndex += numParticlesPerRound;

                    if (endOfLiveParticlesIndex > maxParticles)
                    {
                        endOfLiveParticlesIndex = maxParticles;
                    }
                }

                // After the lifetime expires, the oldest particles retire in batches of the same
                // size, in release order.
                if (lifeLeft <= 0 && endOfDeadParticlesIndex < maxParticles)
                {
                    endOfDeadParticlesIndex += numParticlesPerRound;

                    if (endOfDeadParticlesIndex > maxParticles)
                    {
                        endOfDeadParticlesIndex = maxParticles;
                    }
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (endOfLiveParticlesIndex - endOfDeadParticlesIndex > 0)
            {
                for (int i = endOfDeadParticlesIndex; i < endOfLiveParticlesIndex; i++)
                {
                    // Each live particle is drawn as a 2×2 rectangle at its truncated position,
                    // with a fresh random colour from possibleColors on every draw.
                    spriteBatch.Draw(particleTexture, new Rectangle((int)points[i].X, (int)points[i].Y, 2, 2), possibleColors[level.Random.Next(possibleColors.Length)]);
                }
            }
        }
    }
}
