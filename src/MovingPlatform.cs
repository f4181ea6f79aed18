/*
 * A platform one tile high and a given number of tiles wide that moves back and forth along one
 * axis from its start position over a set number of tiles. Horizontal platforms speed up towards
 * the middle of their path and carry a standing player along; vertical ones move at a fixed speed.
 * The collision handler marks the player as standing, and Update clears that mark each frame, so
 * the carry only applies when a top collision was reported before that frame's Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
	public class MovingPlatform : Sprite
	{
		public const int VERTICAL = 0;
		public const int HORIZONTAL = 1;

		int movingDirection;

		int movingInterval;

		bool playerStanding;

		int tileWidth;

		Vector2 startPos;

		Vector2 direction;

		public MovingPlatform (Vector2 position, int movingDirection, int movingInterval, Texture2D texture, int width, Level level)
			: base(position, width * HyperbolicGame.Tilesize, HyperbolicGame.Tilesize, level)
		{
			this.texture = texture;
			tileWidth = width;

			this.movingDirection = movingDirection;
			this.movingInterval = movingInterval;
			startPos = position;
		
			// Unit vector along the axis; sign flips at the ends of the path.
			direction = movingDirection == VERTICAL ? new Vector2 (0, 1) : new Vector2 (1, 0);
		}

		public override void OnPlayerCollision (int collision, Player player)
		{
			// A top collision snaps the player's hitbox onto the top surface and marks them grounded.
			if (collision == Collision.TOP) {
				// Raises the player by the overlap: a hitbox bottom at 510 over a platform top at
				// 500 moves the player up by 10.
				player.Position = new Vector2 (player.Position.X, player.Position.Y - (player.Rect.Bottom - position.Y));
				player.Standing = true;
				player.isOnGround = true;

				playerStanding = true;
			}
		}

		public override void Update (GameTime gameTime)
		{
			float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

			if (movingDirection == HORIZONTAL) {
				float endPoint = startPos.X + movingInterval * HyperbolicGame.Tilesize;

				float center = (endPoint - startPos.X) / 2f;
				// Speed is 10000 divided by the distance from the middle of the path, clamped to
				// 30..250 px per second; on a 400 px path the middle is 200, so at the start the
				// speed is 50 and 40 px from the middle it is 250.
				float speed = MathHelper.Clamp (10000 / System.Math.Abs (center - (position.X - startPos.X)), 30, 250);

				// Direction flips once past either end, only while still heading outward, so the
				// platform can overshoot by one frame's step without turning back and forth there.
				if ((position.X > endPoint && direction.X > 0) || (position.X < startPos.X && direction.X < 0)) {
					direction.X *= -1f;
				}

				position.X += speed * elapsed * direction.X;

				if (playerStanding) {
					// The player moves by the same step as the platform so they stay on it.
					level.player.Position = new Vector2 (level.player.Position.X + speed * elapsed * direction.X, level.player.Position.Y);
				}
			} else {
				// Flips whenever the platform is outside the range from startPos.Y down to
				// interval tiles below it; the player is not carried vertically.
				if (position.Y > startPos.Y + movingInterval * HyperbolicGame.Tilesize || position.Y < startPos.Y) {
					direction.Y *= -1f;
				}

				position.Y += 200f * elapsed * direction.Y;
			}

			playerStanding = false;
		}

		public override void Draw (SpriteBatch spriteBatch)
		{
			// Draws one texture copy per tile, side by side from the left edge.
			for (int i = 0; i < tileWidth; i++) {
				spriteBatch.Draw (texture, new Rectangle ((int)position.X + i * HyperbolicGame.Tilesize, (int)position.Y, HyperbolicGame.Tilesize, HyperbolicGame.Tilesize), Color.White);
			}
		}
	}
}
