/*
 * Fixed explosion ranges that ParticleEffect reads as milliseconds and particle counts.
 * Random.Next(10, 10) returns 10, so every explosion releases a batch every 10 ms and lives 1000
 * to 2999 ms.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Hyperbolic
{
    public class ExplosionParticleSettings : ParticleSettings
    {
        public ExplosionParticleSettings()
        {
            minLife = 1000;
            maxLife = 3000;
            minParticlesPerRound = 100;
            maxParticlesPerRound = 600;
            minRoundTime = 10;
            maxRoundTime = 10;
            minParticles = 3000;
            maxParticles = 5000;
        }
    }
}
