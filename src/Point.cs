/*
 * Point is a mutable pair of map coordinates, and Clone gives an independent copy.
 * GarnovoRectangle holds a lower-left and an upper-right point, refuses any pair where the
 * upper-right isn't strictly right of and above the lower-left, and derives its width and height.
 */
using System;

namespace LANNOLOR.GARNOVO.Data
{
    public class Point
    {
        public double X;
        public double Y;

        public Point(double X, double Y)
        {
            this.X = X;
            this.Y = Y;
        }

        public Point Clone()
        {
            return new Point(X, Y);
        }
    }
    public class GarnovoRectangle
    {
        public Point LL { get; private set; }
        public Point UR { get; private set; }

        public GarnovoRectangle(Point LL, Point UR)
        {
            this.LL = LL;
            this.UR = UR;

            // For example, LL (0, 0) with UR (5, 0) throws, because the heights are equal.
            if (UR.X <= LL.X || LL.Y >= UR.Y)
            {
                var msg = string.Format("Coordinates of lower left and upper right points are not valid for rectangle LL=({0},{1})  UR=({2},{3})", LL.X, LL.Y, UR.X, UR.Y);
                throw new Exception(msg);
            }
        }
        public double Width
        {
          get { return UR.X - LL.X; }
        }
        public double Height
        {
            get { return UR.Y - LL.Y; }
        }


    }
}
