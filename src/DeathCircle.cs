/*
 * Hazard that orbits a fixed center at a radius of distanceBlocks tiles and kills the player on
 * contact. The angle advances by speed radians per second, so at 3 it completes a circle in about
 * 2.1 seconds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hyperbolic
{
    public class DeathCircle : Sprite
    {
        private Vector2 center;

        private float distance;
        private bool ccw;
        private float speed;
        //state
        float angle;

        public DeathCircle(Vector2 center, int distanceBlocks, bool ccw, Level level) :
            base(center, 64, 64, level)
        {
            this.center = center;
            this.ccw = ccw;
            distance = distanceBlocks * HyperbolicGame.Tilesize;
            speed = 3;

            angle = 0;

            texture = level.LoadTexture("Sprites/fire_ball");
        }

        public override void OnPlayerCollision(int collision, Player player)
        {
            player.Kill();
        }

        public override void Update(GameTime gameTime)
        {
            // With Y pointing down on screen, a decreasing angle makes the orbit turn
            // counter-clockwise as seen.
            if (ccw)
                angle -= (float) (speed*gameTime.ElapsedGameTime.TotalSeconds);
            else
                angle += (float) (speed * gameTime.ElapsedGameTime.TotalSeconds);

            // The position is recomputed from the angle each frame rather than accumulated, so it
            // cannot drift off the circle.
            position = new Vector2((float)(distance*Math.Cos(angle)), (float)(distance*Math.Sin(angle)))+center;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(texture, position, Color.White);
        }
    }
}
