using System;
using System.Linq;
using Xamarin.Forms;

namespace SomeoneLikeMe.Helpers
{
    public static class LayoutHelpers
    {
        /// <summary>
        /// The child Grid under (x, y) when the grid's children are laid out childrenPerRow a row
        /// over its whole size, or null where no child Grid is there.
        /// </summary>
        public static Grid GetColumnLayout(this Grid grid, double x, double y, int childrenPerRow)
        {
            int rows = (int)Math.Ceiling((double)grid.Children.Count / childrenPerRow);
            if (rows == 0 || x < 0 || y < 0 || x >= grid.Width || y >= grid.Height)
                return null;
            int column = (int)(x / (grid.Width / childrenPerRow));
            int row = (int)(y / (grid.Height / rows));
            return grid.Children.ElementAtOrDefault(row * childrenPerRow + column) as Grid;
        }

        /// <summary>
        /// result(point) where the condition holds, else Point.Zero.
        /// </summary>
        public static Point If(this Point point, Func<Point, bool> condition, Func<Point, Point> result)
        {
            return condition(point) ? result(point) : Point.Zero;
        }

        public static Point Plus(this Point point, Point other)
        {
            return new Point(point.X + other.X, point.Y + other.Y);
        }

        public static Point Minus(this Point point, Point other)
        {
            return new Point(point.X - other.X, point.Y - other.Y);
        }
    }
}
