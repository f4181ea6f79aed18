/*
 * Ball that hops in place repeatedly: once it lands, it waits on the ground while jumpCooldown
 * counts up to JUMP_COOLDOWN, then jumps again with the same fixed impulse. Gravity is turned on
 * in the constructor so each jump falls back down.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    public class BounceBall : BasicSprite
    {
        private float JUMP_COOLDOWN;

        private int bounceHeight;
        private float delay;

        public BounceBall(Vector2 position, Level level)
            : base(position, 64, 64, new Animation(level.LoadTexture("Sprites/ball" + level.game.CurrentWorldIndex),
                new Point(0, 0), 64, 64), level)
        {
            Gravity = true;
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            float time = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // A landing counts only while the ball is falling (positive Y is downward), so the
            // frame a jump starts is not taken as a landing.
            if (isOnGround && isJumping && velocity.Y > 0)
            {
                isJumping = false;
                jumpCooldown = 0;
            }

            if (!isJumping)
            {
                if (jumpCooldown < JUMP_COOLDOWN)
                {
                    jumpCooldown += time;
                }
                else
                {
                    isJumping = true;
                    Jump(0, -3000, 0.6f);
                }
            }
        }
    }
}
