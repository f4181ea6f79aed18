namespace Hyperbolic
{
    /// <summary>
    /// One tile of a foreground layer: its picture in the tileset and what touching it does (see
    /// Blocks).
    /// </summary>
    public class GameObject
    {
        int tile;
        int onTouch;

        public virtual int Tile
        {
            get { return tile; }
        }

        public virtual int OnTouch
        {
            get { return onTouch; }
        }

        public int TilesetIndex { get; private set; }

        public GameObject(int tile, int onTouch, int tilesetIndex)
        {
            this.tile = tile;
            this.onTouch = onTouch;
            TilesetIndex = tilesetIndex;
        }
    }
}
