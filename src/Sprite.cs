using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    /// <summary>
    /// Base of everything that moves or can be touched in a level. The level may be null for
    /// sprites that live outside one.
    /// </summary>
    public class Sprite
    {
        public Vector2 position;
        public Vector2 velocity;
        protected int width;
        protected int height;
        protected Texture2D texture;
        protected Animation animation;
        protected Level level;

        public bool isOnGround;
        protected bool isDying;

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public virtual Rectangle Rect
        {
            get { return new Rectangle((int)position.X, (int)position.Y, width, height); }
        }

        public Sprite(Vector2 position, int width, int height, Level level)
        {
            this.position = position;
            this.width = width;
            this.height = height;
            this.level = level;
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
        }

        public virtual void OnPlayerCollision(int collision, Player player)
        {
        }

        public virtual void OnSpriteCollision(int collision, Sprite sprite)
        {
        }

        /// <summary>
        /// Returns the side of this sprite that the rectangle overlaps, as a Collision constant:
        /// the axis of the smaller overlap decides, so BOTTOM means the rectangle is below.
        /// </summary>
        public int Collides(Rectangle rect)
        {
            Vector2 depth = Rect.GetIntersectionDepth(rect);

            if (depth == Vector2.Zero)
                return Collision.NONE;

            if (System.Math.Abs(depth.Y) < System.Math.Abs(depth.X))
                return depth.Y < 0 ? Collision.BOTTOM : Collision.TOP;

            return depth.X < 0 ? Collision.RIGHT : Collision.LEFT;
        }

        public void UpdateAnimation(GameTime gameTime)
        {
            if (animation != null)
                animation.Update(gameTime);
        }

        /// <summary>
        /// True when the sprite lies within the tiles drawn for the camera, two spare on each side.
        /// </summary>
        public bool isOnScreen(int cameraTileX, int cameraTileY)
        {
            Rectangle rect = Rect;
            Rectangle screen = new Rectangle((cameraTileX - 2) * HyperbolicGame.DrawingTilesize, (cameraTileY - 2) * HyperbolicGame.DrawingTilesize,
                HyperbolicGame.Width + 4 * HyperbolicGame.DrawingTilesize, HyperbolicGame.Height + 4 * HyperbolicGame.DrawingTilesize);

            return screen.Intersects(new Rectangle(rect.X, rect.Y, System.Math.Max(rect.Width, 1), System.Math.Max(rect.Height, 1)));
        }
    }
}
