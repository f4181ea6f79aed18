/*
 * A numbered coin that, once touched, flies toward its HUD slot and then sets its entry in
 * level.ScantCoinsCollected. The first contact starts the flight and a flash effect, and later
 * contacts are ignored.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    public class ScantCoin : Sprite, ICollectable
    {
        private int index;

        private bool collecting;
        private Vector2 iconPosition;
        private Vector2 direction;

        private bool collected;

        public bool Collected { get { return collected; } }

        public ScantCoin(Vector2 position, int index, Level level) : base(position, 64, 64, level)
        {
            this.animation = new Animation(level.LoadTexture("s_coin"), 12, 0, 64, 64);
            this.index = index;
            // HUD slots sit 30 px apart starting at x 8; index 2 gives (68, 30).
            iconPosition = new Vector2(index * 30 + 8, 30);
        }

        public override void OnPlayerCollision(int collision, Player player)
        {
            if (!collecting)
            {
                collecting = true;
                this.direction = new Vector2(-0.5f, -0.6f);
                level.GFXEffects.Add(new GFXEffect(this.position, level.LoadTexture("star_flash"), 4, 64, 64));
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (collecting)
            {
                // Moves (−10, −12) pixels per Update, tied to the frame rate rather than elapsed
                // time.
                position += direction * 20f;

                // Adds the camera offset to get screen space and compares only heights, so the
                // coin counts once it rises above the slot's Y.
                if (position.Y + level.Camera.Position.Y < iconPosition.Y)
                {
                    collected = true;
                    level.ScantCoinsCollected[index] = true;
                }
            }
            UpdateAnimation(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            animation.Draw(spriteBatch, this.position);
        }
    }
}
