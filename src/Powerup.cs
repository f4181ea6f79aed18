/*
 * A pickup that applies its effect to the player on contact and marks itself collected. The only
 * type, TYPE_SPEED_BOOST (0), calls Player.SpeedBoost and plays a sound.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    public class Powerup : Sprite, ICollectable
    { 
        public const int TYPE_SPEED_BOOST = 0;

        private int type;
        private float rotation;

        private bool collected;

        public bool Collected { get { return collected; } }

        public Powerup(int type, Vector2 position, Level level) : base(position, 64, 64, level)
        {
            this.type = type;

            if(type == TYPE_SPEED_BOOST)
            {
                animation = new Animation(level.LoadTexture("Sprites/powerup_speed_boost"), 1, 0, 64, 64);
            }
        }

        public override void OnPlayerCollision(int collision, Player player)
        {
            collected = true;

            if (type == TYPE_SPEED_BOOST)
                player.SpeedBoost();

            level.game.PlaySound("powerup_collected", 0.7f);
        }

        public override void Update(GameTime gameTime)
        {
            UpdateAnimation(gameTime);
            // Spins at 10 radians per second, independent of the animation frames.
            rotation += (float)gameTime.ElapsedGameTime.TotalSeconds * 10;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // The origin (32, 32) is the centre of the 64×64 frame, so the sprite spins about its
            // middle and is drawn centred on its position.
            animation.Draw(spriteBatch, position, Color.White, rotation, new Vector2(32, 32), SpriteEffects.None, 1f);
        }
    }
}
