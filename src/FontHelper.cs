/*
 * Text drawing helpers: one draws a string with an outline, and the other word-wraps a string into
 * centered lines of a given width. Both rely only on SpriteBatch.DrawString and SpriteFont
 * measurements.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Hyperbolic
{
    public class FontHelper
    {
        public static void DrawStringWithOutline(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, 
            Color backColor, Color foreColor, float rotation, Vector2 origin, float scale, SpriteEffects effects, float stroke)
        {
            // The outline is four copies shifted by stroke pixels left, up, right and down in the
            // back color. The fore color is drawn last so it sits on top; no diagonal copies are
            // drawn.
            spriteBatch.DrawString(font, text, new Vector2(position.X - stroke, position.Y), backColor, rotation, origin, scale, effects, 0);
            spriteBatch.DrawString(font, text, new Vector2(position.X, position.Y - stroke), backColor, rotation, origin, scale, effects, 0);
            spriteBatch.DrawString(font, text, new Vector2(position.X + stroke, position.Y), backColor, rotation, origin, scale, effects, 0);
            spriteBatch.DrawString(font, text, new Vector2(position.X, position.Y + stroke), backColor, rotation, origin, scale, effects, 0);
            spriteBatch.DrawString(font, text, position, foreColor, rotation, origin, scale, effects, 0);
        }

        public static void DrawStringInBox(SpriteBatch spriteBatch, SpriteFont font, string text,
            Vector2 position, int lineWidth, float scale, Color color)
        {
            // Words are split on single spaces, and each word is appended with a trailing space,
            // which counts when measuring and centering.
            string[] strings = text.Split(' ');

            List<string> lines = new List<string>();
            int lineCount = 0;

            // Start with an empty line. A new line is only begun once the current one holds a word.
            lines.Add("");

            foreach (string str in strings)
            {
                float strWidth = font.MeasureString(str).X * scale;
                float currentLineWidth = font.MeasureString(lines[lineCount]).X * scale;

                // Greedy wrap: a word moves to a new line only if the current line already holds
                // something, so a word wider than lineWidth still gets a line of its own.
                if (lines[lineCount] != "" && currentLineWidth + strWidth > lineWidth)
                {
                    lineCount++;    
                    lines.Add("");
                }
                lines[lineCount] += str + ' ';
            }

            float textHeight = font.MeasureString("A").Y*scale;

            for (int i = 0; i < lines.Count; i++)
            {
                float textWidth = font.MeasureString(lines[i]).X * scale;
                // For example, a lineWidth of 400 and a measured line of 300 gives a 50 pixel
                // indent. Line spacing is the height of "A".
                float centerOffset = (lineWidth - textWidth)/2;

                spriteBatch.DrawString(font, lines[i],
                    new Vector2(position.X + centerOffset, position.Y + textHeight*i), color, 0, Vector2.Zero, scale, SpriteEffects.None, 1);
            }
        }
    }
}
