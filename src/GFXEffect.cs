/*
 * One-shot animated effect: it can wait delay milliseconds, then advances its animation on each
 * Update, and Done reports when the animation has repeated. The constructors differ only in
 * whether a sheet row and start frame are given and whether a delay is set. Without a delay, it
 * animates from the first update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    public class GFXEffect : Sprite
    {
        private float delay;
        private float delayTimer;

        public bool Done
        {
            get { return animation.Repeated; }
        }

        public GFXEffect(Vector2 position, Texture2D texture, int frameCount, int frameWidth, int frameHeight) 
            : base(position, texture.Width, texture.Height, null)
        {
            animation = new Animation(texture, frameCount, 0, frameWidth, frameHeight);
        }

        public GFXEffect(Vector2 position, Texture2D texture, int rowIndex, int frameCount, int startFrame, int frameWidth, int frameHeight)
            : base(position, texture.Width, texture.Height, null)
        {
            animation = new Animation(texture, rowIndex, frameCount, startFrame, frameWidth, frameHeight);
        }

        public GFXEffect(Vector2 position, Texture2D texture, int frameCount, int frameWidth, int frameHeight, float delay)
            : base(position, texture.Width, texture.Height, null)
        {
            animation = new Animation(texture, frameCount, 0, frameWidth, frameHeight);
            this.delay = delay;
        }

        public GFXEffect(Vector2 position, Texture2D texture, int rowIndex, int frameCount, int startFrame, int frameWidth, int frameHeight, float delay)
            : base(position, texture.Width, texture.Height, null)
        {
            animation = new Animation(texture, rowIndex, frameCount, startFrame, frameWidth, frameHeight);
            this.delay = delay;
        }

        public override void Update(GameTime gameTime)
        {
            if (delayTimer < delay)
            {
                // Milliseconds is the whole-millisecond part of the frame time, so at 16 ms frames
                // a 300 ms delay waits about 19 updates.
                delayTimer += gameTime.ElapsedGameTime.Milliseconds;
                return;
            }
            UpdateAnimation(gameTime); 
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            animation.Draw(spriteBatch, position, Color.White, false);
        }
    }
}
