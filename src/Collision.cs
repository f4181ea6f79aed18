namespace Hyperbolic
{
    /*
     
     This holds information about the side of the player that the collision took place and
     the object the player collided with.
     
     */
    public class Collision
    {
        /// <summary>
        /// Values for Side, and for the collision argument passed to OnPlayerCollision. NONE means
        /// no contact.
        /// </summary>
        public const int NONE = 0, TOP = 1, BOTTOM = 2, LEFT = 3, RIGHT = 4;

        public int Side { get; private set; }

        public GameObject Object { get; private set; }

        public Collision(int side, GameObject obj)
        {
            Side = side;
            Object = obj;
        }
    }
}
