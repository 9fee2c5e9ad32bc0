/*
 * Describes a grid of nx by ny cells of size dx by dy, anchored at a lower-left map point and
 * turned counterclockwise by Rotation degrees about that point. It converts between map
 * coordinates, cell indices and cell-corner indices, packs cells and cell edges into integer keys,
 * and turns rings of cell edges into map-coordinate rings. The Rotation setter caches cosine and
 * sine, and every instance conversion reads those cached values, so rotation must change only
 * through the setter. The header is written and read in one fixed field order, and pre-process
 * subscribers are added and removed without a lock.
 */
using System;
using System.IO;

namespace LANNOLOR.GARNOVO.Data
{
    public class BaseRaster
    {
        public int nx { get { return m_nx; } }
        public int ny { get { return m_ny; } }
        public double dx { get { return m_dx; } }
        public double dy { get { return m_dy; } }
        public Point LowerLeftPoint { get { return m_lowerLeftPoint; } }
        public double Rotation
        {
            get { return m_Rotation; }
            set
            {
                m_Rotation = value;
                m_cosRot = Math.Cos(m_Rotation * Math.PI / 180.0);
                m_sinRot = Math.Sin(m_Rotation * Math.PI / 180.0);
            }
        }
        
        protected int m_nx;
        protected int m_ny;
        protected double m_dx = 1.0;
        protected double m_dy = 1.0;
        protected double m_Rotation;
        /// <summary>
        /// Cached from Rotation; the defaults 1 and 0 match rotation 0, so a raster whose rotation
        /// was never set maps without turning.
        /// </summary>
        protected double m_cosRot = 1.0;
        protected double m_sinRot;
        protected Point m_lowerLeftPoint = new Point(0,0);
        private PreProcessHandler _preProcessHandler;

        public bool IsInside(Pixel pixel)
        {
            return IsInside(pixel.ix, pixel.iy);
        }

        /// <summary>
        /// Valid indices run from 0 to nx-1 and 0 to ny-1; the negative indices that MapToPixel
        /// gives for points below or left of the origin fall outside.
        /// </summary>
        public bool IsInside(int ix, int iy)
        {
            return (ix >= 0 && ix < m_nx && iy >= 0 && iy < m_ny);
        }

        /// <summary>
        /// Rotates the offset from the lower-left corner into grid axes, then divides by cell size.
        /// The result is floored, so points left of or below the origin get negative indices.
        /// </summary>
        public static Pixel MapToPixel(double X, double Y, double Xll, double Yll, double rotation, double dx, double dy)
        {
            double cosRot = Math.Cos(rotation * Math.PI / 180.0);
            double sinRot = Math.Sin(rotation * Math.PI / 180.0);
            // With rotation 0, origin (100, 200) and dx = dy = 10, the point (125, 214) gives 2.5
            // and 1.4, floored to cell (2, 1).
            double ixDouble = ((X - Xll) * cosRot + (Y - Yll) * sinRot) / dx;
            double iyDouble = ((Y - Yll) * cosRot - (X - Xll) * sinRot) / dy;
            return new Pixel((int)Math.Floor(ixDouble), (int)Math.Floor(iyDouble));
        }


        /// <summary>
        /// Same formula as the static overload, but it uses the cached cosine and sine; a null
        /// lower-left point returns cell (0, 0).
        /// </summary>
        public Pixel MapToPixel(double X, double Y)
        {
            if (m_lowerLeftPoint == null)
            {
                return new Pixel(0,0);
            }

            double ixDouble = ((X - m_lowerLeftPoint.X) * m_cosRot + (Y - m_lowerLeftPoint.Y) * m_sinRot) / m_dx;
            double iyDouble = ((Y - m_lowerLeftPoint.Y) * m_cosRot - (X - m_lowerLeftPoint.X) * m_sinRot) / m_dy;
            return(new Pixel((int)Math.Floor(ixDouble), (int)Math.Floor(iyDouble)));
        }

        public Pixel MapToPixel(Point pointMapCoor)
        {
            return MapToPixel(pointMapCoor.X, pointMapCoor.Y);
        }

        public Point PixelToMapPoint(Pixel pixel)
        {
            return PixelCoordToMapPoint(pixel.ix, pixel.iy);
        }

        /// <summary>
        /// Returns the cell centre: the half-cell offset moves from the cell's lower-left corner to
        /// its middle, then the offset is turned by +Rotation, undoing MapToPixel. In the example
        /// above, cell (2, 1) maps to (125, 215).
        /// </summary>
        public Point PixelCoordToMapPoint(int ix, int iy)
        {
            double xMap = m_lowerLeftPoint.X + m_cosRot * (ix + 0.5) * m_dx - m_sinRot * (iy + 0.5) * m_dy;
            double yMap = m_lowerLeftPoint.Y + m_sinRot * (ix + 0.5) * m_dx + m_cosRot * (iy + 0.5) * m_dy;
            return new Point(xMap, yMap);
        }
        /// <summary>
        /// Takes fractional grid coordinates with no half-cell shift, so (0, 0) is the grid's
        /// lower-left corner and whole numbers fall on cell corners.
        /// </summary>
        public Point PixelCoordToMapPoint(double xgrid, double ygrid)
        {
            double xMap = m_lowerLeftPoint.X + m_cosRot * xgrid * m_dx - m_sinRot * ygrid * m_dy;
            double yMap = m_lowerLeftPoint.Y + m_sinRot * xgrid * m_dx + m_cosRot * ygrid * m_dy;
            return new Point(xMap, yMap);
        }

        /// <summary>
        /// Row-major key: with nx = 10, cell (3, 4) gives 3 + 4 * 10 = 43, and KeyToPixel gives
        /// back (3, 4) from 43 % 10 and 43 / 10. The round trip holds only for cells inside the
        /// grid.
        /// </summary>
        public int PixelToKey(Pixel pixel)
        {
            return pixel.ix + pixel.iy * m_nx;
        }

        public Pixel KeyToPixel(int key)
        {
            int ix = key % m_nx;
            int iy = key / m_nx;
            return new Pixel(ix, iy);
        }

        /// <summary>
        /// Multiplies the cell key by 11 and adds the direction's integer value, so
        /// PixelEdgeKeyToPixelEdge can split them with / 11 and % 11; this round-trips only while
        /// that value lies between 0 and 10. Cell (3, 4) with nx = 10 gives 473 plus the direction
        /// value.
        /// </summary>
        public int PixelEdgeToKey(PixelEdge pixelEdge)
        {
            int key = PixelToKey(pixelEdge.Pixel) * 11;
            key += (int)pixelEdge.EdgeDirection;
            return key;
        }

        public PixelEdge PixelEdgeKeyToPixelEdge(int key)
        {
            int pixelkey = key / 11;
            int dirkey = key % 11;
            int ix = pixelkey % m_nx;
            int iy = pixelkey / m_nx;
            return new PixelEdge(new Pixel(ix, iy), (DirectionRaster.directionEnum)dirkey);
        }

        /// <summary>
        /// Edges are directed with the cell on their left: EAST runs along the bottom side, NORTH
        /// up the right side, WEST along the top and SOUTH down the left. This picks the start of
        /// that run, e.g. NORTH starts at corner (ix + 1, iy), with no half-cell shift.
        /// </summary>
        public Point PixelEdgeStartToMapPoint(PixelEdge edge)
        {
            int ix = edge.Pixel.ix;
            int iy = edge.Pixel.iy;
            switch (edge.EdgeDirection)
            {
                case DirectionRaster.directionEnum.NORTH:
                    ix++;
                    break;
                case DirectionRaster.directionEnum.SOUTH:
                    iy++;
                    break;
                case DirectionRaster.directionEnum.WEST:
                    ix++;
                    iy++;
                    break;
                case DirectionRaster.directionEnum.EAST:
                    break;
                default:
                    throw new Exception("Unexpected direction located in PixelEdgeStartToMapPoint");
            }
            double xMap = m_lowerLeftPoint.X + m_cosRot * ix * m_dx - m_sinRot * iy * m_dy;
            double yMap = m_lowerLeftPoint.Y + m_sinRot * ix * m_dx + m_cosRot * iy * m_dy;
            return new Point(xMap, yMap);
        }
        /// <summary>
        /// Gives the other end of the same run, e.g. NORTH ends at (ix + 1, iy + 1), so along a
        /// ring one edge's end corner is the next edge's start corner.
        /// </summary>
        public Point PixelEdgeEndToMapPoint(PixelEdge edge)
        {
            int ix = edge.Pixel.ix;
            int iy = edge.Pixel.iy;
            switch (edge.EdgeDirection)
            {
                case DirectionRaster.directionEnum.NORTH:
                    ix++;
                    iy++;
                    break;
                case DirectionRaster.directionEnum.SOUTH:
                    break;
                case DirectionRaster.directionEnum.WEST:
                    iy++;
                    break;
                case DirectionRaster.directionEnum.EAST:
                    ix++;
                    break;
                default:
                    throw new Exception("Unexpected direction located in PixelEdgeEndToMapPoint");
            }
            double xMap = m_lowerLeftPoint.X + m_cosRot * ix * m_dx - m_sinRot * iy * m_dy;
            double yMap = m_lowerLeftPoint.Y + m_sinRot * ix * m_dx + m_cosRot * iy * m_dy;
            return new Point(xMap, yMap);
        }

        /// <summary>
        /// The first edge adds both of its corners and each later edge adds only its end, because
        /// consecutive edges share a corner; a ring whose last edge ends where the first began
        /// repeats its first point at the end, and a ring with no edges gives an empty point list.
        /// </summary>
        public GarnovoLinearRing ConvertPixelEdgeRingToLinearRing(PixelEdgeRing pixelEdgeRing)
        {
            var linearRing = new GarnovoLinearRing();
            bool isFirstEdge = true;
            foreach (var reach in pixelEdgeRing.Reaches)
            {
                foreach (var edge in reach.Edges)
                {
                    if (isFirstEdge)
                    {
                        isFirstEdge = false;
                        linearRing.Points.Add(PixelEdgeStartToMapPoint(edge));
                    }
                    linearRing.Points.Add(PixelEdgeEndToMapPoint(edge));
                }
            }
            return linearRing;
        }

        /// <summary>
        /// True for cells in the outermost row or column; with nx or ny equal to 1 every cell
        /// counts, and because IsInside is not checked, (0, -5) also returns true.
        /// </summary>
        public bool IsAtBoundary(int ix, int iy)
        {
            return (ix == 0 || ix == m_nx - 1 || iy == 0 || iy == m_ny - 1);
        }

        /// <summary>
        /// Writes two ints and then five doubles; ReadFromStream consumes them in the same order,
        /// and overrides of the two methods have to stay matched.
        /// </summary>
        public virtual void WriteToStream(BinaryWriter writer)
        {
            writer.Write(m_nx);
            writer.Write(m_ny);
            writer.Write(m_dx);
            writer.Write(m_dy);
            writer.Write(m_Rotation);
            writer.Write(LowerLeftPoint.X);
            writer.Write(LowerLeftPoint.Y);
        }
        public virtual void ReadFromStream(BinaryReader reader)
        {
            m_nx = reader.ReadInt32();
            m_ny = reader.ReadInt32();
            m_dx = reader.ReadDouble();
            m_dy = reader.ReadDouble();
            Rotation = reader.ReadDouble(); //set the rotation using the method as rotation must be updated on all related members
            double x = reader.ReadDouble();
            double y = reader.ReadDouble();
            m_lowerLeftPoint = new Point(x, y);
        }

        /// <summary>
        /// Need the following stuff in order to make it thread -safe. Only one thread at the time must be able to add and remove subscribers to this event
        /// </summary>
        /// <param name="eventInfo"></param>
        public delegate void PreProcessHandler(EventInfo eventInfo);
        public event PreProcessHandler PreProcessEvent
        {
            add
            {
                // Builds the combined delegate from the value just read and installs it only if
                // the field still holds that value; if another thread changed it meanwhile, the
                // loop retries from the value CompareExchange returned.
                PreProcessHandler current;
                PreProcessHandler cur = _preProcessHandler;
                do
                {
                    current = cur;
                    PreProcessHandler newHandler = (PreProcessHandler)Delegate.Combine(current, value);
                    cur = System.Threading.Interlocked.CompareExchange(ref _preProcessHandler, newHandler, current);
                } while (cur != current);
            }
            remove
            {
                PreProcessHandler current;
                PreProcessHandler cur = _preProcessHandler;
                do
                {
                    current = cur;
                    // Same retry loop, using Delegate.Remove; removing a handler that was never
                    // added leaves the list as it was.
                    PreProcessHandler newHandler = (PreProcessHandler)Delegate.Remove(current, value);
                    cur = System.Threading.Interlocked.CompareExchange(ref _preProcessHandler, newHandler, current);
                } while (cur != current);
            }
        }

        protected void OnPreProcess(EventInfo eventInfo)
        {
            // One read of the field, so a removal on another thread cannot null it between check
            // and call.
            PreProcessHandler handler = _preProcessHandler;
            if (handler != null)
            {
                handler(eventInfo);
            }
        }
    }
}
