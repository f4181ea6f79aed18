/*
 * Moves a sprite each frame in a fixed order: gravity, then any decaying jump, then steady
 * movement, then position, then tile collisions and animation. Jump only stores a launch velocity
 * and timer, which Update uses on later frames. HandleCollisions pushes the sprite back out of
 * tiles and shares its state with Update: it sets isOnGround, can end a jump early, and can
 * reverse MovingDirection. Touching the player on any side kills the player.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    /// <summary>
    /// Sprite that moves by itself: gravity, a jump it is given, steady movement in a direction,
    /// and solid tiles unless IgnoreSolidObjects is set. Touching one is deadly for the player.
    /// </summary>
    public class BasicSprite : Sprite
    {
        const float GRAVITY_ACCELERATION = 4500f;
        const float MAX_FALL_SPEED = 1200f;
        const float JUMP_POWER = 0.25f;

        public bool Gravity { get; set; }
        public bool IgnoreSolidObjects { get; set; }

        public bool MovingHorizontally { get; set; }
        public bool MovingVertically { get; set; }
        public float MovingSpeed { get; set; }
        public Vector2 MovingDirection { get; set; }

        protected bool isJumping;
        protected float jumpCooldown;

        private Vector2 jumpVelocity;
        private float jumpTime;
        private float jumpTimer;

        public BasicSprite(Vector2 position, int width, int height, Animation animation, Level level)
            : base(position, width, height, level)
        {
            this.animation = animation;
        }

        /// <summary>
        /// Launches with velocity (x, y), which dies away like the player's jump over time seconds.
        /// </summary>
        public void Jump(float x, float y, float time)
        {
            isJumping = true;
            jumpVelocity = new Vector2(x, y);
            jumpTime = time;
            jumpTimer = 0;
        }

        public override void OnPlayerCollision(int collision, Player player)
        {
            player.Kill();
        }

        public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // With frames of 1/60 s, each frame adds 75 to the downward speed, so a sprite falling
            // from rest reaches the 1200 cap after 16 frames.
            if (Gravity)
                velocity.Y = MathHelper.Min(velocity.Y + GRAVITY_ACCELERATION * elapsed, MAX_FALL_SPEED);

            // jumpTime and jumpTimer both start at 0, so this block does nothing until Jump gives
            // a positive time.
            if (jumpTimer < jumpTime)
            {
                jumpTimer += elapsed;
                // The whole velocity is replaced, so this frame's gravity on Y has no effect while
                // a jump lasts. The factor is 1 - (t/T)^0.25, which falls quickly at first. At t =
                // T/16 it is 1 - 0.5 = 0.5, so half the launch speed is left, and at t = T it
                // reaches 0.
                velocity = jumpVelocity * (1f - (float)Math.Pow(MathHelper.Min(jumpTimer / jumpTime, 1f), JUMP_POWER));
            }

            // Steady movement runs after the jump, so on its axis it overrides both the jump and
            // gravity.
            if (MovingHorizontally)
                velocity.X = MovingDirection.X * MovingSpeed;
            if (MovingVertically)
                velocity.Y = MovingDirection.Y * MovingSpeed;

            position += velocity * elapsed;

            if (!IgnoreSolidObjects)
                HandleCollisions();

            UpdateAnimation(gameTime);
        }

        /// <summary>
        /// Pushes the sprite out of every tile inside the map that is not empty; a side hit turns
        /// steady horizontal movement around.
        /// </summary>
        private void HandleCollisions()
        {
            // Reset on every pass, so it stays true only if a tile below is met in this frame.
            isOnGround = false;
            Rectangle bounds = Rect;
            int leftTile = (int)Math.Floor((float)bounds.Left / HyperbolicGame.Tilesize);
            // Ceiling minus one keeps an edge that lies exactly on a tile border out of the next
            // tile. With a tile size of 64 and a right edge at 128, this gives tile 1, not tile 2.
            int rightTile = (int)Math.Ceiling((float)bounds.Right / HyperbolicGame.Tilesize) - 1;
            int topTile = (int)Math.Floor((float)bounds.Top / HyperbolicGame.Tilesize);
            // Only the bottom index is clamped to the map height; the other three are left
            // unclamped.
            int bottomTile = Math.Min((int)Math.Ceiling((float)bounds.Bottom / HyperbolicGame.Tilesize) - 1, level.sizeY - 1);

            for (int y = topTile; y <= bottomTile; y++)
            {
                for (int x = leftTile; x <= rightTile; x++)
                {
                    if (level.GetCollision(x, y) == Blocks.EMPTY)
                        continue;

                    Rectangle tileBounds = new Rectangle(x * HyperbolicGame.Tilesize, y * HyperbolicGame.Tilesize, HyperbolicGame.Tilesize, HyperbolicGame.Tilesize);
                    // Rect is read again for each tile, so pushes from tiles already handled in
                    // this loop shift the depth measured here.
                    Vector2 depth = Rect.GetIntersectionDepth(tileBounds);

                    switch (Collides(tileBounds))
                    {
                        // BOTTOM means the tile lies below the sprite, so the sprite is standing
                        // on it.
                        case Collision.BOTTOM:
                            isOnGround = true;
                            position.Y += depth.Y;
                            break;
                        case Collision.TOP:
                            position.Y += depth.Y;
                            // Setting the timer to its end stops the jump block in Update, so a
                            // head hit ends the upward launch.
                            jumpTimer = jumpTime;
                            break;
                        case Collision.LEFT:
                        case Collision.RIGHT:
                            position.X += depth.X;
                            if (MovingHorizontally)
                                MovingDirection = new Vector2(-MovingDirection.X, MovingDirection.Y);
                            break;
                    }
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Draws at the raw position with no flip, whatever MovingDirection is.
            animation.Draw(spriteBatch, position);
        }
    }
}
