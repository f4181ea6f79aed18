/*
 * Platform block that the player can stand on and that starts falling shortly after being stepped
 * on. The first landing sets playerStanding; fallingTimer then counts 0.1 seconds down, after
 * which gravity is switched on. playerStanding is never cleared, so stepping off does not stop the
 * fall.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    public class FallingBlock : BasicSprite
    {
        private bool playerStanding;
        private float fallingTimer = 0.1f;
        public FallingBlock(Vector2 position, Level level)
            : base(position, 64, 64,
            new Animation(level.game.Content.Load<Texture2D>("Textures/Sprites/falling_block"), 1, 0, 64, 64), level)
        {
            IgnoreSolidObjects = true;
        }

        public override void OnPlayerCollision(int collision, Player player)
        {
            // Only landings from above count: a TOP contact while the player is moving downward.
            if (collision == Collision.TOP && player.velocity.Y > 0)
            {
                // Snap the player's hitbox onto the top edge so they don't sink into the block.
                player.Position = new Vector2(player.Position.X, player.Position.Y - (player.Rect.Bottom - position.Y));
                player.Standing = true;
                player.isOnGround = true;
                playerStanding = true;
                player.isOnPlatform = true;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            float time = (float) gameTime.ElapsedGameTime.TotalSeconds;

            if (playerStanding)
            {
                if (fallingTimer > 0)
                {
                    fallingTimer -= time;
                }
                else
                {
                    Gravity = true;
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            animation.Draw(spriteBatch, position);
        }
    }
}
