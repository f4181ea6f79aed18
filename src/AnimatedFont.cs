using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    /// <summary>
    /// Text that glides from a start to an end position, covering the given share of the
    /// remaining way each second, and disappears after its lifetime in seconds (0 keeps it).
    /// </summary>
    public class AnimatedFont
    {
        SpriteFont font;
        string text;
        Color color;
        Vector2 position;
        Vector2 endPosition;
        float speed;
        float lifeTime;
        float time;

        public AnimatedFont(SpriteFont font, string text, Color color, Vector2 startPosition, Vector2 endPosition, float speed, float lifeTime, Level level)
        {
            this.font = font;
            this.text = text;
            this.color = color;
            this.position = startPosition;
            this.endPosition = endPosition;
            this.speed = speed;
            this.lifeTime = lifeTime;
        }

        public void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            time += elapsed;
            position += (endPosition - position) * MathHelper.Min(speed * elapsed, 1f);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (lifeTime == 0 || time < lifeTime)
                FontHelper.DrawStringWithOutline(spriteBatch, font, text, position, Color.Black, color, 0f, Vector2.Zero, 1f, SpriteEffects.None, 3);
        }
    }
}
