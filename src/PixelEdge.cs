/*
 * A directed side of one grid cell, given by the cell and a travel direction, with the cell to the
 * left of that direction. Its corners are integer corner indices, where corner (ix, iy) is the
 * lower-left corner of cell (ix, iy). Two edges chain when the first's end corner is the second's
 * start corner.
 */
using System;

namespace LANNOLOR.GARNOVO.Data
{
    public class PixelEdge
    {
        public Pixel Pixel { get; private set; }
        public DirectionRaster.directionEnum EdgeDirection { get; private set; }

        public PixelEdge(Pixel pixel, DirectionRaster.directionEnum edgeDirection)
        {
            Pixel = pixel;
            EdgeDirection = edgeDirection;
        }

        /// <summary>
        /// The second switch's offsets are the start-corner offsets of GetPixelCornerStartEdge, so
        /// this tests whether the first edge's end equals the second edge's start. Example: EAST of
        /// cell (2, 3) ends at (3, 3), and NORTH of the same cell starts at (3, 3), so they
        /// connect.
        /// </summary>
        public static bool IsEdgesConnected(PixelEdge firstEdge, PixelEdge secondEdge)
        {
            int ex1 = 0;
            int ey1 = 0;
            // First edge: offsets give its end corner, matching GetPixelCornerEndEdge.
            switch (firstEdge.EdgeDirection)
            {
                case DirectionRaster.directionEnum.NORTH:
                    ex1 = 1;
                    ey1 = 1;
                    break;
                case DirectionRaster.directionEnum.SOUTH:
                    break;
                case DirectionRaster.directionEnum.EAST:
                    ex1 = 1;
                    break;
                case DirectionRaster.directionEnum.WEST:
                    ey1 = 1;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Wrong direction found in IsEdgesConnected");
            }
            int ex2 = 0;
            int ey2 = 0;
            switch (secondEdge.EdgeDirection)
            {
               case DirectionRaster.directionEnum.NORTH:
                    ex2 = 1;
                    break;
                case DirectionRaster.directionEnum.SOUTH:
                    ey2 = 1;
                    break;
                case DirectionRaster.directionEnum.EAST:
                    break;
                case DirectionRaster.directionEnum.WEST:
                    ex2 = 1;
                    ey2 = 1;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Wrong direction found in IsEdgesConnected");
            }
            int ix1 = firstEdge.Pixel.ix;
            int iy1 = firstEdge.Pixel.iy;
            int ix2 = secondEdge.Pixel.ix;
            int iy2 = secondEdge.Pixel.iy;
            return (ix1 + ex1 == ix2 + ex2 && iy1 + ey1 == iy2 + ey2);
        }

        /// <summary>
        /// Matches PixelEdgeStartToMapPoint in BaseRaster: EAST begins at the cell's own corner
        /// (ix, iy) and WEST at the diagonal one (ix + 1, iy + 1). Any other direction value
        /// throws, here and in GetPixelCornerEndEdge.
        /// </summary>
        public void GetPixelCornerStartEdge(out int icx, out int icy)
        {

            switch (EdgeDirection)
            {
                case DirectionRaster.directionEnum.NORTH:
                    icx = Pixel.ix + 1;
                    icy = Pixel.iy;
                    break;
                case DirectionRaster.directionEnum.SOUTH:
                    icx = Pixel.ix;
                    icy = Pixel.iy + 1;
                    break;
                case DirectionRaster.directionEnum.EAST:
                    icx = Pixel.ix;
                    icy = Pixel.iy;
                    break;
                case DirectionRaster.directionEnum.WEST:
                    icx = Pixel.ix + 1;
                    icy = Pixel.iy + 1;
                    break;
                default:
                    throw new Exception("Unexpected direction observed in GetPixelCornerStartEdge");
            }
        }
        /// <summary>
        /// The end lies one corner step from the start in the travel direction for each of the four
        /// directions: EAST goes from (ix, iy) to (ix + 1, iy), and SOUTH from (ix, iy + 1) back to
        /// (ix, iy).
        /// </summary>
        public void GetPixelCornerEndEdge(out int icx, out int icy)
        {
            switch (EdgeDirection)
            {
                case DirectionRaster.directionEnum.NORTH:
                    icx = Pixel.ix + 1;
                    icy = Pixel.iy + 1;
                    break;
                case DirectionRaster.directionEnum.SOUTH:
                    icx = Pixel.ix;
                    icy = Pixel.iy;
                    break;
                case DirectionRaster.directionEnum.EAST:
                    icx = Pixel.ix + 1;
                    icy = Pixel.iy;
                    break;
                case DirectionRaster.directionEnum.WEST:
                    icx = Pixel.ix;
                    icy = Pixel.iy + 1;
                    break;
                default:
                    throw new Exception("Unexpected direction observed in GetPixelCornerEndEdge");
            }
        }
    }
}
