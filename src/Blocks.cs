using Microsoft.Xna.Framework;

namespace Hyperbolic
{
    /// <summary>
    /// What the special onTouch values of tiles do to the player. The values, as level files use
    /// them: 0 solid, 1 empty (both handled by Player), 2 deadly, 3 the fall below the map
    /// (reported by Level.GetCollision), 4 springboard, 5 conveyor to the left, 6 conveyor to the
    /// right, 7 an ActionObject that steps on while touched.
    /// </summary>
    public static class Blocks
    {
        public const int SOLID = 0, EMPTY = 1, DEADLY = 2, FALL = 3, SPRINGBOARD = 4, BOOST_LEFT = 5, BOOST_RIGHT = 6, ACTION = 7;

        /// <summary>
        /// Returns the value the player then treats the tile as: 0 solid or 1 passed through.
        /// </summary>
        public static int OnPlayerCollision(int x, int y, int collision, int blockCollision, Vector2 depth, Player player)
        {
            switch (collision)
            {
                case DEADLY:
                    player.Kill();
                    return EMPTY;
                case FALL:
                    if (player.isFallingIntoDeath)
                    {
                        player.isFallingIntoDeath = false;
                        player.Kill();
                    }
                    return EMPTY;
                case SPRINGBOARD:
                    player.isOnSpringBoard = blockCollision == Collision.BOTTOM;
                    if (player.isOnSpringBoard)
                    {
                        player.springBoardDepth = depth.Y;
                        player.Bounce();
                    }
                    return SOLID;
                case BOOST_LEFT:
                    player.BoostLeft();
                    return SOLID;
                case BOOST_RIGHT:
                    player.BoostRight();
                    return SOLID;
                case ACTION:
                    foreach (ForegroundLayer layer in player.Level.ForegroundLayers)
                    {
                        ActionObject actionObject = layer.objects[x, y] as ActionObject;
                        if (actionObject != null && actionObject.OnTouch == ACTION)
                        {
                            actionObject.Step();
                            break;
                        }
                    }
                    return SOLID;
                default:
                    return collision;
            }
        }
    }
}
