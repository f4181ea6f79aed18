/*
 * Flame jet that repeatedly retracts and extends. After fireTimer passes fireInterval ms, it
 * changes height by 32 pixels every MOVE_INTERVAL ms until it reaches 0 or 128, then waits another
 * fireInterval. It kills the player only while its height is above zero. rising starts false, so
 * the first phase after the wait is the retracting one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    public class FireBlast : Sprite
    {
        private const int MOVE_INTERVAL = 50;
        private int fireInterval;
        private Vector2 apex;
        private bool upsideDown;
        
        private float fireTimer;
        private float moveTimer;
        private bool rising;
         
        public FireBlast(Vector2 apex, int delay, bool upsideDown, int fireInterval, Level level) : 
            base(apex, 64, 128, level)
        {
            this.apex = apex;
            this.upsideDown = upsideDown;
            this.fireInterval = fireInterval;
            position = apex;
            // A negative start delays the first phase by delay ms: with a delay of 500 and an
            // interval of 2000, it starts after about 2500 ms.
            fireTimer = -delay;

            texture = level.LoadTexture("Sprites/fire_blast");

            animation = new Animation(texture, 5, 0, 64, 128);
        }

        public override void OnPlayerCollision(int collision, Player player)
        {
            if (height > 0)
                player.Kill();
        }

        public override void Update(GameTime gameTime)
        {
            float time = (float) gameTime.ElapsedGameTime.TotalMilliseconds;

            if (fireTimer > fireInterval)
            {
                if (moveTimer > MOVE_INTERVAL)
                {
                    moveTimer = 0;

                    if (rising)
                    {
                        // An upright flame grows upward, so its top edge moves up with the height.
                        // An upside-down one keeps its top at the apex and grows downward.
                        if (!upsideDown) position.Y -= 32;
                        height += 32;
                        // Four 32-pixel steps span 0 to 128, and the frame index steps with them
                        // so the drawn sprite shows the current length.
                        animation.CurrentFrame--;
                        if (height >= 128)
                        {
                            rising = false;
                            fireTimer = 0;
                        }
                    }
                    else
                    {
                        if (!upsideDown) position.Y += 32;
                        height -= 32;
                        animation.CurrentFrame++;
                        if (height <= 0)
                        {
                            rising = true;
                            fireTimer = 0;
                        }
                    }
                }
                else
                {
                    moveTimer += time;                  
                }
            }
            else
            {
                fireTimer += time;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            animation.Draw(spriteBatch, apex, Color.White, 0, Vector2.Zero, upsideDown? SpriteEffects.FlipVertically : SpriteEffects.None, 0);
        }
    }
}
