/*
 * Min/max ranges that a ParticleEffect draws from with Random.Next, upper bound excluded; times
 * are in milliseconds.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Hyperbolic
{
    public abstract class ParticleSettings
    {
        public int minLife, maxLife, minParticlesPerRound, maxParticlesPerRound, minRoundTime, maxRoundTime, minParticles, maxParticles;
    }
}
