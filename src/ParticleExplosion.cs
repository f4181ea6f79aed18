/*
 * Explosion particles that burst out from one point and fall back. Each Update moves only the live
 * window and adds downward speed equal to 50 times the effect's age in seconds, so the pull grows
 * as the effect ages.
 */
using Microsoft.Xna.Framework;

namespace Hyperbolic
{
    public class ParticleExplosion : ParticleEffect
    {
        private float time;

        public ParticleExplosion(Vector2 position, Level level) : base(position, new ExplosionParticleSettings(), null, level.LoadTexture("particle"), level.LoadTexture("explosion_color_map"), level) { }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            time += (float)gameTime.ElapsedGameTime.TotalSeconds;

            for (int i = endOfDeadParticlesIndex; i < endOfLiveParticlesIndex; i++)
            { 
                velocities[i].Y += 50 * time;
                points[i] += velocities[i] * (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
        }
    }
}
