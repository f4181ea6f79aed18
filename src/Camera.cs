/*
 * Follows the player with a dead-zone window. While the player's on-screen position stays inside
 * the band set by the ScrollPos limits, the camera holds still. When the player leaves the band,
 * the camera shifts just enough to put them back on that edge, clamped to the level bounds. Each
 * Update also moves the level's scrolling background layers, and GetMatrix turns the offset into a
 * draw translation.
 */
using Microsoft.Xna.Framework;

namespace Hyperbolic
{
    public class Camera
    {
        float timeElapsed;

        Vector2 position;
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public bool VerticalScrolling { get; set; }
        public float ScrollingSpeed { get; set; }

        Level level;

        int ScrollPosXLeft = (int) (HyperbolicGame.Width / 2.67f);
        int ScrollPosXRight = HyperbolicGame.Width / 2;
        int ScrollPosYUp = (int) (HyperbolicGame.Height / 4.5f);
        int ScrollPosYDown = (int) (HyperbolicGame.Height/1.8f);

        public Camera(Level level)
        {
            this.level = level;
            Reset();
        }
        /// <summary>
        /// The constructor calls this while VerticalScrolling is still false, so at that point only
        /// X is reset.
        /// </summary>
        public void Reset()
        {
            timeElapsed = 0;
            position.X = 0;
            if (VerticalScrolling)
            {
                position.Y = -level.sizeY*HyperbolicGame.Tilesize;
            }
        }

        public void Update(GameTime gameTime)
        { 
            float time = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Vector2 playerPositionOnScreen = level.player.Position + position;
            float prevX = position.X;

            if (playerPositionOnScreen.X > ScrollPosXRight)
            {
                // The offset is negative world X: a player at X 1000 with a right limit of 640
                // gives -360, which draws the player at screen X 640. The clamp keeps the offset
                // between 0 (level's left edge at screen left) and minus the level width less the
                // screen width (level's right edge at screen right).
                position.X = MathHelper.Clamp(-level.player.Position.X + ScrollPosXRight, -(level.sizeX*HyperbolicGame.DrawingTilesize - HyperbolicGame.Width), 0);
            }
            else if (playerPositionOnScreen.X < ScrollPosXLeft)
            {
                position.X = MathHelper.Clamp(-level.player.Position.X + ScrollPosXLeft, -(level.sizeX * HyperbolicGame.DrawingTilesize - HyperbolicGame.Width), 0);
            }
            if (playerPositionOnScreen.Y > ScrollPosYDown)
            {
                position.Y = MathHelper.Clamp(-level.player.Position.Y + ScrollPosYDown, -(level.sizeY * HyperbolicGame.DrawingTilesize - HyperbolicGame.Height), 0);
            }
            else if (playerPositionOnScreen.Y < ScrollPosYUp)
            {
                position.Y = MathHelper.Clamp(-level.player.Position.Y + ScrollPosYUp, -(level.sizeY * HyperbolicGame.DrawingTilesize - HyperbolicGame.Height), 0);
            }

            //Background parallax scrolling
            int i;
            BackgroundLayer layer;
            float speed;
            for (i = 0; i < level.BackgroundLayers.Length; i++)
            {
                layer = level.BackgroundLayers[i];
                if (layer.Scrolling)
                {
                    speed = layer.ScrollingSpeed;

                    if (layer.AutoScroll)
                    {
                        level.BackgroundLayers[i].OffsetX -= speed;
                    }
                    else
                    {
                        // prevX - position.X is this frame's camera shift, so a layer with speed
                        // 0.5 moves half as far as the foreground. Auto layers instead drift a
                        // fixed amount on each Update.
                        level.BackgroundLayers[i].OffsetX -= (prevX - position.X)*speed;
                    }

                    // Once a layer has slid a full texture width, it wraps back to 0.
                    if (level.BackgroundLayers[i].OffsetX < -layer.Texture.Width)
                        level.BackgroundLayers[i].OffsetX = 0;
                }
            }
        }
        public Matrix GetMatrix()
        {
            return Matrix.CreateTranslation(new Vector3(position, 0));
        }
    }
}
