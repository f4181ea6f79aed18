/*
 * Decorative object that drops under gravity and bounces off a fixed floor line rather than tiles.
 * It keeps bouncing for 3 seconds of updates; after that, Update does nothing and the object stays
 * where it is. LeaveScreen turns gravity off and sends it in a straight line at speed 50 instead.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    public class FallingHUDObject : BasicSprite
    {
        private float floor;
        private float time;

        public FallingHUDObject(Vector2 position, float floor, Texture2D texture, int width, int height ,Level level)
            : base(position, width, height, null, level)
        {
            this.texture = texture;
            this.floor = floor;
            Gravity = true;
            IgnoreSolidObjects = true;
            isJumping = true;
        }

        public void LeaveScreen(Vector2 direction)
        {
            MovingHorizontally = true;
            MovingVertically = true;
            MovingSpeed = 50;
            MovingDirection = direction;
            Gravity = false;
        }

        public override void Update(GameTime gameTime)
        {
            if (time < 3)
            {
                base.Update(gameTime);
                float deltaTime = (float) gameTime.ElapsedGameTime.TotalSeconds;
                time += deltaTime;

                // isOnGround is cleared every frame and set only on the frame the floor is reached
                // while falling.
                isOnGround = false;
                if (position.Y >= floor && isJumping && velocity.Y > 0)
                {
                    isJumping = false;
                    isOnGround = true;
                }

                if (!isJumping)
                {
                    // The relaunch uses the impact speed reversed, so a harder landing gives a
                    // stronger bounce.
                    Jump(0, -velocity.Y, 0.0004f*velocity.Y);
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(texture, new Rectangle((int) position.X, (int) position.Y, width, height), Color.White);
        }
    }
}
