/*
 * Geometry helpers for XNA rectangles, used by the player's tile collision.
 */
using Microsoft.Xna.Framework;
using System;

namespace Hyperbolic
{
    public static class RectangleExtensions
    {
        /// <summary>
        /// Returns how far A must move on each axis to leave B, signed by side, or zero when they
        /// do not overlap; edges that only touch count as no overlap. For example, with A
        /// (0,0,10,10) and B (8,0,10,10), the centres are 5 and 13, so depthX = −10 + 8 = −2 and A
        /// moves 2 left.
        /// </summary>
        public static Vector2 GetIntersectionDepth(this Rectangle rectA, Rectangle rectB)
        {
            float halfWidthA = rectA.Width / 2.0f;
            float halfHeightA = rectA.Height / 2.0f;
            float halfWidthB = rectB.Width / 2.0f;
            float halfHeightB = rectB.Height / 2.0f;

            Vector2 centerA = new Vector2(rectA.Left + halfWidthA, rectA.Top + halfHeightA);
            Vector2 centerB = new Vector2(rectB.Left + halfWidthB, rectB.Top + halfHeightB);

            float distanceX = centerA.X - centerB.X;
            float distanceY = centerA.Y - centerB.Y;
            float minDistanceX = halfWidthA + halfWidthB;
            float minDistanceY = halfHeightA + halfHeightB;

            if (Math.Abs(distanceX) >= minDistanceX || Math.Abs(distanceY) >= minDistanceY)
                return Vector2.Zero;

            float depthX = distanceX > 0 ? minDistanceX - distanceX : -minDistanceX - distanceX;
            float depthY = distanceY > 0 ? minDistanceY - distanceY : -minDistanceY - distanceY;

            return new Vector2(depthX, depthY);
        }

        public static Vector2 GetBottomCenter(this Rectangle rect)
        {
            // Float division keeps a half-pixel centre for odd widths.
            return new Vector2(rect.X + rect.Width / 2.0f, rect.Bottom);
        }
    }
}
