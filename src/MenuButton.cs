/*
 * A textured rectangle in layout coordinates that reports hits inside a slightly enlarged area and
 * draws itself with an optional tint, flip or scale.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
	public class MenuButton
	{

		/// <summary>
		/// Extra pixels added to the hit area, split equally on each side.
		/// </summary>
		private const int Scope = 30;

		int x, y;
		int width, height;
		Texture2D texture;

		public MenuButton (Texture2D texture, int x, int y, int width, int height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;

			this.texture = texture;

		}

		public bool Contains (Vector2 point)
		{
			// Hit box grows by 15 on each side: a button at (1150, 600) sized 100 by 100 accepts
			// points in (1135, 585) to (1265, 715).
			return new Rectangle (x - Scope / 2, y - Scope / 2, width + Scope, height + Scope).Contains (point);
		}

		public void Draw (SpriteBatch spriteBatch)
		{
			spriteBatch.Draw (texture, new Rectangle (x, y, width, height), Color.White);
		}

		public void Draw (SpriteBatch spriteBatch, Color color)
		{
			spriteBatch.Draw (texture, new Rectangle (x, y, width, height), color);
		}

		public void Draw (SpriteBatch spriteBatch, SpriteEffects effects)
		{
			spriteBatch.Draw (texture, new Rectangle (x, y, width, height), null, Color.White, 0, Vector2.Zero, effects, 0);
		}

		public void Draw (SpriteBatch spriteBatch, Color color, Vector2 scale)
		{
			spriteBatch.Draw (texture, new Rectangle ((int)(x * scale.X), (int)(y * scale.Y), (int)(width * scale.X), (int)(height * scale.Y)), color);
		}


	}
}
