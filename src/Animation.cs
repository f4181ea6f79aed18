using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    /// <summary>
    /// Frames of equal size laid side by side in one row of a sprite sheet.
    /// </summary>
    public class Animation
    {
        const float FRAME_TIME = 0.08f;

        Texture2D texture;
        int row;
        int frameCount;
        int startFrame;
        int frameWidth;
        int frameHeight;
        float frameTimer;

        /// <summary>
        /// Column of the frame shown; it runs from the start frame through frameCount frames.
        /// </summary>
        public int CurrentFrame { get; set; }

        /// <summary>
        /// Becomes true once the whole loop has played, and stays true.
        /// </summary>
        public bool Repeated { get; private set; }

        /// <summary>
        /// A single frame at column X, row Y.
        /// </summary>
        public Animation(Texture2D texture, Point frame, int frameWidth, int frameHeight)
            : this(texture, frame.Y, 1, frame.X, frameWidth, frameHeight)
        {
        }

        public Animation(Texture2D texture, int frameCount, int startFrame, int frameWidth, int frameHeight)
            : this(texture, 0, frameCount, startFrame, frameWidth, frameHeight)
        {
        }

        public Animation(Texture2D texture, int row, int frameCount, int startFrame, int frameWidth, int frameHeight)
        {
            this.texture = texture;
            this.row = row;
            this.frameCount = frameCount;
            this.startFrame = startFrame;
            this.frameWidth = frameWidth;
            this.frameHeight = frameHeight;
            CurrentFrame = startFrame;
        }

        public void Update(GameTime gameTime)
        {
            frameTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (frameTimer >= FRAME_TIME)
            {
                frameTimer -= FRAME_TIME;
                CurrentFrame++;

                if (CurrentFrame >= startFrame + frameCount)
                {
                    CurrentFrame = startFrame;
                    Repeated = true;
                }
            }
        }

        Rectangle SourceRectangle
        {
            get { return new Rectangle(CurrentFrame * frameWidth, row * frameHeight, frameWidth, frameHeight); }
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position)
        {
            Draw(spriteBatch, position, Color.White, false);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position, Color color, bool flip)
        {
            Draw(spriteBatch, position, color, 0, Vector2.Zero, flip ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            spriteBatch.Draw(texture, position, SourceRectangle, color, rotation, origin, 1f, effects, layerDepth);
        }
    }
}
