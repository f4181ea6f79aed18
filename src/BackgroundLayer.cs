using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    /// <summary>
    /// One background picture of a level, read from its background element. Without a texture the
    /// layer is not drawn.
    /// </summary>
    public class BackgroundLayer
    {
        public Texture2D Texture { get; set; }
        public float OffsetX { get; set; }
        public float OffsetY { get; set; }
        public bool RepeatX { get; set; }
        public bool RepeatY { get; set; }
        public bool Scrolling { get; set; }
        public bool AutoScroll { get; set; }
        public float ScrollingSpeed { get; set; }
    }
}
