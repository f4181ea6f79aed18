/*
 * Holds a sizeX by sizeY grid of game objects indexed [x, y], with each cell starting null.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    public class ForegroundLayer
    {
        public GameObject[,] objects;

       
        public ForegroundLayer(int sizeX, int sizeY)
        {
            objects = new GameObject[sizeX, sizeY];
        }
    }
}
