/*
 * An animated star pickup. Each contact marks it collected, adds one to the player's Stars (which
 * roll over into a life at 100) and spawns a flash effect at its position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    public class Star : Sprite, ICollectable
    {
        private bool collected;
        public bool Collected { get { return collected; } }

        public Star(Vector2 position, Level level) : base(position, 64, 64, level)
        {
            this.animation = new Animation(level.LoadTexture("star"), 4, 0, 64, 64);
        }

        public override void OnPlayerCollision(int collision, Player player)
        {
            collected = true;
            player.Stars += 1;
            level.GFXEffects.Add(new GFXEffect(this.position, level.LoadTexture("star_flash"), 4, 64, 64));
        }

        public override void Update(GameTime gameTime)
        {
            UpdateAnimation(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            animation.Draw(spriteBatch, position);
        }
    }
}
