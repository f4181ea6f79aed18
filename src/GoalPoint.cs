/*
 * Goal marker that finishes the level when the player touches it. Update is empty, so it never
 * moves or animates and simply draws in place.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    public class GoalPoint : Sprite
    {
        public GoalPoint(Vector2 position, Level level)
            : base(position, 64, 64, level)
        {
            animation = new Animation(level.LoadTexture("Sprites/goal_point"), new Point(0, 0), 64, 64);
        }

        public override void OnPlayerCollision(int collision, Player player)
        {
            level.Finish();
        }

        public override void Update(GameTime gameTime)
        {

        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            animation.Draw(spriteBatch, position);
        }
    }
}
