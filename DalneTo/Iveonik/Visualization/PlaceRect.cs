/*
 * Fits a rectangle of a given size into candidate free areas and picks the candidate whose centre
 * lands nearest a target point. PlaceInRect clips the rectangle to an area and slides it toward
 * the point. NearCenter combines that placement with a squared-distance score. ChooseFromMany runs
 * NearCenter over every candidate and keeps the best one.
 */
using System;
using System.Windows;

namespace Iveonik.Visualization
{
    public static class PlaceRect
    {
        /// <summary>
        /// Squared distance from the rectangle's centre to the point. No square root is taken,
        /// which leaves the ordering between candidates unchanged.
        /// </summary>
        static private double GetDistance(Rect pilgrim, Point center)
        {
            double dx = pilgrim.X + 0.5 * pilgrim.Width - center.X;
            double dy = pilgrim.Y + 0.5 * pilgrim.Height - center.Y;
            return dx * dx + dy * dy;
        }

        static public double NearCenter(Rect place, ref Rect pilgrim, Point center)
        {
            PlaceInRect(place, ref pilgrim, center);
            return GetDistance(pilgrim, center);
        }

        /// <summary>
        /// The size is clipped first, so the later corrections always keep the rectangle inside
        /// place. On each axis the edge of place nearer the point is chosen, and the rectangle is
        /// centred on the point without crossing that edge. For example, with place X 100..200,
        /// centre X 90 and width 40, the left edge is nearer (10 against 110), X = max(100, 70) =
        /// 100, and the result spans 100..140.
        /// </summary>
        static private void PlaceInRect(Rect place, ref Rect pilgrim, Point center)
        {
            pilgrim.Width = Math.Min(pilgrim.Width, place.Width);
            pilgrim.Height = Math.Min(pilgrim.Height, place.Height);

            double distUpLeft = Math.Abs(place.Left - center.X);
            double distDownRight = Math.Abs(place.Right - center.X);
            if (distUpLeft < distDownRight)
            {
                pilgrim.X = Math.Max(place.Left, center.X - 0.5 * pilgrim.Width);
                if (pilgrim.Right > place.Right)
                    pilgrim.X -= pilgrim.Right - place.Right;
            }
            else
            {
                // Mirror case: with place 0..50, centre 90 and width 40, X = min(10, 70) = 10,
                // giving 10..50 against the right edge.
                pilgrim.X = Math.Min(place.Right - pilgrim.Width, center.X - 0.5 * pilgrim.Width);
                if (pilgrim.Left < place.Left)
                    pilgrim.X += place.Left - pilgrim.Left;
            }
            distUpLeft = Math.Abs(place.Top - center.Y);
            distDownRight = Math.Abs(place.Bottom - center.Y);
            if (distUpLeft < distDownRight)
            {
                pilgrim.Y = Math.Max(place.Top, center.Y - 0.5 * pilgrim.Height);
                if (pilgrim.Bottom > place.Bottom) pilgrim.Y -= pilgrim.Bottom - place.Bottom;
            }
            else
            {
                pilgrim.Y = Math.Min(place.Bottom - pilgrim.Height, center.Y - 0.5 * pilgrim.Height);
                if (pilgrim.Top < place.Top)
                    pilgrim.Y += place.Top - pilgrim.Top;
            }
        }

        /// <summary>
        /// An empty list yields a zero-size Rect, which callers treat as "no place". Each candidate
        /// gets a fresh rectangle of sizePlus placed by NearCenter. Array.Sort reorders rects by
        /// their distances so that rects[0] is the nearest. The sort is unstable, so among equal
        /// distances the winner is not necessarily the earliest in the list.
        /// </summary>
        static public Rect ChooseFromMany(Size sizePlus, Point position, System.Collections.Generic.List<Ralrilor.Algorithm.NonuniformGridDouble.GridRectangle> list)
        {
            if (list.Count < 1)
                return new Rect();
            double[] distances = new double[list.Count];
            Rect[] rects = new Rect[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                Ralrilor.Algorithm.NonuniformGridDouble.GridRectangle element = list[i];
                Rect grid = new Rect(element.MinX, element.MinY, element.Width, element.Height);
                rects[i] = new Rect(0, 0, sizePlus.Width, sizePlus.Height);
                distances[i] = NearCenter(grid, ref rects[i], position);
            }
            Array.Sort(distances, rects);
            return rects[0];
        }
    }
}
