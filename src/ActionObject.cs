namespace Hyperbolic
{
    /// <summary>
    /// Tile that goes through a list of steps, each with its own picture and onTouch value. Each
    /// touch moves it one step on, and it stays at the last one.
    /// </summary>
    public class ActionObject : GameObject
    {
        int[] tiles;
        int[] onTouches;
        int step;

        public override int Tile
        {
            get { return tiles[step]; }
        }

        public override int OnTouch
        {
            get { return onTouches[step]; }
        }

        public ActionObject(int[] tiles, int[] onTouches, int tilesetIndex)
            : base(tiles[0], onTouches[0], tilesetIndex)
        {
            this.tiles = tiles;
            this.onTouches = onTouches;
        }

        public void Step()
        {
            if (step < tiles.Length - 1 && step < onTouches.Length - 1)
                step++;
        }
    }
}
