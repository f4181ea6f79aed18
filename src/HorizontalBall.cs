/*
 * Ball that moves along the X axis at a constant speed with gravity off. direction becomes the X
 * component of its movement vector, and its texture depends on the current world index.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    public class HorizontalBall : BasicSprite
    {
        public HorizontalBall(Vector2 position, int speed, int direction, Level level) : 
            base(position, 64, 64, new Animation(level.LoadTexture("Sprites/ball" + level.game.CurrentWorldIndex), new Point(0, 0), 64, 64), level)
        {
            MovingDirection = new Vector2(direction, 0);
            MovingHorizontally = true;
            MovingSpeed = speed;
            Gravity = false;
        }
    }
}
