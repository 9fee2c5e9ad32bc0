/*
 * Holds a grid of float elevations in a row-major array, indexed ix + iy * nx with row 0 at the
 * lower-left corner, plus a no-data value that marks undefined cells. Reads go through GetValue,
 * which turns any off-grid index into the no-data value, so neighbour lookups and interpolation
 * can step past the edge without their own range tests. Map coordinates reach the grid either
 * through MapToPixel or, for bilinear interpolation, through the rotated offset from the
 * lower-left corner. Resample and Cropping build new rasters. SetValue, FillLake and the gap fill
 * edit the array in place and clear the cached minimum and maximum that GetMinMax recomputes. A
 * raster round-trips through BinaryWriter and BinaryReader as the base fields, then the no-data
 * value, then the formatter-serialized array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace LANNOLOR.GARNOVO.Data
{
    public class ElevationRaster : BaseRaster
    {
        /// <summary>
        /// The no-data value. A cell holding exactly this value counts as undefined in GetValueStr,
        /// interpolation, Resample, GetMinMax, the gap fill and the pour search, and GetValue
        /// returns it for any index off the grid.
        /// </summary>
        protected float m_fDelVal;
        /// <summary>
        /// Cell values in row-major order: cell (ix, iy) sits at ix + iy * m_nx, and iy grows away
        /// from the lower-left corner. With m_nx = 4, cell (2, 3) is element 14.
        /// </summary>
        protected float[] m_Arr;

        /// <summary>
        /// Arr is stored as the same array, not copied or checked, so it should hold nx * ny values
        /// in the layout of m_Arr.
        /// </summary>
        public ElevationRaster(Point lowerLeftPoint, int nx, int ny, double dx, double dy,double rotation, float fDelVal, float[] Arr)
        {
            m_nx = nx;
            m_ny = ny;
            m_dx = dx;
            m_dy = dy;
            m_lowerLeftPoint = lowerLeftPoint;
            Rotation = rotation;
            m_fDelVal = fDelVal;
            m_Arr = Arr;
        }
        /// <summary>
        /// Mirrors WriteToStream: ReadFromStream runs first, then the no-data value and the
        /// serialized array are read in the order WriteToStream writes them after
        /// base.WriteToStream.
        /// </summary>
        public ElevationRaster(BinaryReader reader)
        {
            ReadFromStream(reader);
            
            m_fDelVal = reader.ReadSingle();

            m_Arr = new float[m_nx * m_ny];

            BinaryFormatter bf = new BinaryFormatter();
            // Any type lookup the formatter routes to this binder ends the read with a
            // SerializationException, so only a payload that deserializes without one is accepted.
            bf.Binder = new PrimitiveArrayOnlyBinder();
            m_Arr = (float[])bf.Deserialize(reader.BaseStream);
        }
        /// <summary>
        /// Lets a subclass such as WaterDepthRaster set the grid fields itself instead of passing
        /// an array.
        /// </summary>
        protected ElevationRaster() {}

        private sealed class PrimitiveArrayOnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new SerializationException("Unexpected type in elevation data: " + typeName);
            }
        }

        /// <summary>
        /// Writes the base fields, then the no-data value, then the whole array through
        /// BinaryFormatter on the underlying stream; the reading constructor expects exactly this
        /// order.
        /// </summary>
        public override void WriteToStream(BinaryWriter writer)
        {
            base.WriteToStream(writer);
            writer.Write(m_fDelVal);
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(writer.BaseStream, m_Arr);

        }

        #region Public properties 

        public Point LowerLeftCorner
        {
            get { return m_lowerLeftPoint; }
        }

        /// <summary>
        /// A zero width or height is replaced by 1 so the rectangle stays valid, because
        /// GarnovoRectangle throws when the corners coincide. For example, nx = 0 and dx = 10 gives a
        /// width of 1.
        /// </summary>
        public GarnovoRectangle Extent
        {
            get
            {
                // Rotation is not applied here: the rectangle spans nx * dx by ny * dy along the
                // map axes from the lower-left corner.
                double wdt = m_dx * m_nx;
                wdt = wdt == 0 ? 1 : wdt;
                double hgt = m_dy * m_ny;
                hgt = hgt == 0 ? 1 : hgt;
                double urx = m_lowerLeftPoint.X + wdt;
                double ury = m_lowerLeftPoint.Y + hgt;

                return new GarnovoRectangle(m_lowerLeftPoint, new Point(urx, ury));
            }
        }
        #endregion                  

        #region Get Value (and overloads)

        /// <summary>
        /// Nearest-cell lookup: MapToPixel picks the pixel, and that cell's stored value comes back
        /// without interpolation, or the no-data value when the pixel is off the grid.
        /// </summary>
        public float GetValue(double X, double Y)
        {
            Pixel g = MapToPixel(X, Y);
            return GetValue(g);
        }

        public float GetValue(Pixel gridCoord)
        {
            int ix = gridCoord.ix;
            int iy = gridCoord.iy;
            return GetValue(ix, iy);
        }

        public float GetValue(int ix, int iy)
        {
            // Dimensions of -1 mark a raster with no cells, so every read yields the no-data
            // value.
            if (m_nx == -1 || m_ny == -1)
            {
                return (m_fDelVal);
            }
            // Off-grid indexes return the no-data value instead of throwing, which is what lets
            // neighbour and interpolation lookups at the edge run without their own range checks.
            if (ix < 0 || ix >= m_nx)
            {
                return (m_fDelVal);
            }
            if (iy < 0 || iy >= m_ny)
            {
                return (m_fDelVal);
            }
            return (m_Arr[ix + (iy * m_nx)]);
        }

        /// <summary>
        /// No range check: a key outside 0 to nx * ny - 1 throws IndexOutOfRangeException instead
        /// of returning the no-data value.
        /// </summary>
        public float GetValue(int key)
        {            
            return m_Arr[key];
        }

        /// <summary>
        /// The neighbour position comes from DirectionRaster.GoInDirection; a neighbour off the
        /// grid reads as the no-data value through GetValue.
        /// </summary>
        public float GetNeighborPixelValue(int ix, int iy, DirectionRaster.directionEnum direction)
        {
            int destx;
            int desty;

            DirectionRaster.GoInDirection(ix, iy, direction, out destx, out desty);
            return GetValue(destx, desty);
        }
        public float GetNeighborPixelValue(Pixel pixel, DirectionRaster.directionEnum direction)
        {
            int destx;
            int desty;
            DirectionRaster.GoInDirection(pixel.ix, pixel.iy, direction, out destx, out desty);
            return GetValue(destx, desty);
        }

        /// <summary>
        /// Formats with two decimals in the current culture, so 12.5 gives "12.50"; a no-data cell,
        /// on or off the grid, gives an empty string.
        /// </summary>
        public string GetValueStr(Pixel gridCoord)
        {
            float dValue = GetValue(gridCoord);
            if (dValue != m_fDelVal)
            {
                return string.Format("{0:F2}", dValue);
            }
            return string.Empty;

        }        
        #endregion

        #region Set Value (and overload)

        /// <summary>
        /// Writes outside the grid are silently ignored; a write that lands clears the cached
        /// minimum and maximum so GetMinMax rescans.
        /// </summary>
        public void SetValue(int ix, int iy, float z)
        {
            if(ix >= 0 && ix < m_nx && iy >= 0 && iy < m_ny) {

                m_Arr[ix + (iy * m_nx)] = z;
                _min = _max = float.NaN;
            }
        }

        /// <summary>
        /// Unlike the index-pair overload this has no range check, so a bad key throws
        /// IndexOutOfRangeException; it also clears the min and max cache.
        /// </summary>
        public void SetValue(int key, float z)
        {
            m_Arr[key] = z;
            _min = _max = float.NaN;
        }
        #endregion

        #region Get interpolated values

        public float GetInterpolatedValue(Point pointMap)
        {
            return GetInterpolatedValue(pointMap.X, pointMap.Y);
        }

        public float GetInterpolatedValue(double X, double Y)
        {
            // The offset from the lower-left corner is rotated into grid axes and divided by the
            // cell size, giving fractional grid coordinates in which n.5 is the centre of cell n.
            // With m_cosRot = 1, m_sinRot = 0 and dx = 10, a point 25 to the right of the corner
            // gives 2.5.
            double ixDouble = ((X - m_lowerLeftPoint.X) * m_cosRot + (Y - m_lowerLeftPoint.Y) * m_sinRot) / m_dx;
            double iyDouble = ((Y - m_lowerLeftPoint.Y) * m_cosRot - (X - m_lowerLeftPoint.X) * m_sinRot) / m_dy;
            return GetInterpolatedValueAtGridPosition(ixDouble, iyDouble);
        }

        /// <summary>
        /// Integer pixel indexes are the cell's lower-left corner in grid coordinates, so each
        /// fraction is 0 and steps back one cell. For pixel (3, 3) the result is the plain average
        /// of cells (2, 2), (3, 2), (2, 3) and (3, 3).
        /// </summary>
        public float GetInterpolatedValue(Pixel pixel)
        {
            return GetInterpolatedValueAtGridPosition(pixel.ix, pixel.iy);
        }

        /// <summary>
        /// Bilinear interpolation between the four cell centres around the point. The grid
        /// coordinates are fractional within a cell, so the centre sits at +0.5. With a fraction
        /// below 0.5, the lower-left cell steps back one and the fraction grows by 1, keeping r1
        /// and r2 in [0, 1). For example, a fraction of 0.2 becomes 1.2, which gives r = 0.7 from
        /// the previous centre.
        /// </summary>
        private float GetInterpolatedValueAtGridPosition(double xGrid, double yGrid)
        {
            int ix = (int)Math.Floor(xGrid);
            double rw = xGrid - ix;
            if (rw < 0.5)
            {
                ix--;
                rw = rw + 1.0;
            }
            int iy = (int)Math.Floor(yGrid);
            double rh = yGrid - iy;
            if (rh < 0.5)
            {
                iy--;
                rh = rh + 1.0;
            }
            // val1 and val2 are the upper-left and upper-right centres, val3 and val4 the
            // lower-left and lower-right. Any of them off the grid reads as the no-data value, so
            // a point within half a cell of the edge returns DelVal.
            float val1 = GetValue(ix, iy + 1);
            float val2 = GetValue(ix + 1, iy + 1);
            float val3 = GetValue(ix, iy);
            float val4 = GetValue(ix + 1, iy);


            // If all 4 centers are defined, compute value, otherwise value=delval
            if (val1 != DelVal && val2 != DelVal && val3 != DelVal && val4 != DelVal)
            {

                // r1 weights the upper row and r2 the right column. For xGrid = 2.9 the floor is 2
                // with fraction 0.9, so r2 = 0.4, and the centres of columns 2 and 3 get weights
                // 0.6 and 0.4.
                double r1 = rh - 0.5;
                double r2 = rw - 0.5;
                double val = (val1 * (1.0 - r2) * (r1)) + (val2 * (r2) * (r1)) + (val3 * (1.0 - r2) * (1.0 - r1)) + (val4 * (r2) * (1.0 - r1));
                return (Convert.ToSingle(val));
            }
            else
            {
                return (DelVal);
            }
        }

        #endregion

        /// <summary>
        /// Only the eight neighbours are tested, not the cell itself; a neighbour that is off the
        /// grid or holds the no-data value makes the result false.
        /// </summary>
        public bool HasNeighborsInAllDirections(int ix, int iy)
        {
            int destx;
            int desty;

            foreach (DirectionRaster.directionEnum de in DirectionRaster.EightCompassDirections)
            {
                DirectionRaster.GoInDirection(ix, iy, de, out destx, out desty);
                if (GetValue(destx, desty) == m_fDelVal)
                    return false;
            }

            return true;
        }
        #region Properties

        public float DelVal
        {
            get { return m_fDelVal; }
        }
        /// <summary>
        /// Returns the backing array itself, so writes through it change the raster; GetMinMax
        /// rescans only after one of the methods here sets _min and _max to NaN.
        /// </summary>
        public float[] fArrar
        {
            get { return m_Arr; }
        }

        #endregion

        /// <summary>
        /// Coarsens the grid by an integer factor: each new cell takes the lowest defined value of
        /// its factor-by-factor block, or the no-data value if the block has none. Integer division
        /// drops leftover cells, so nx = 10 with factor 3 gives 3 columns covering the first 9, and
        /// a factor of 0 throws DivideByZeroException. The lower-left corner and rotation stay, and
        /// the cell sizes grow by the factor.
        /// </summary>
        public ElevationRaster Resample(int factor)
        {            
            int newNx = nx / factor;
            int newNy = ny / factor;
            double newDx = dx*factor;
            double newDy= dy * factor;

            float[] arr= new float[newNx*newNy];

            for (int ix = 0; ix < newNx; ix++)
            {
                for (int iy = 0; iy < newNy; iy++)
                {
                    int xs = ix*factor;
                    int xe = xs + factor - 1;
                    int ys = iy*factor;
                    int ye = ys + factor - 1;

                    float min = float.MaxValue;

                    for (int i = xs; i <= xe; i++)
                    {
                        for (int j = ys; j <= ye; j++)
                        {
                            float v = m_Arr[i + (j * m_nx)];
                            if (v != m_fDelVal)
                            {
                                if (v < min)
                                {
                                    min = v;
                                }
                            }
                        }
                    }

                    if (min == float.MaxValue)
                    {
                        arr[ix + iy*newNx] = m_fDelVal;
                    }
                    else
                    {
                        arr[ix + iy*newNx] = min;
                    }
                }
            }
            return new ElevationRaster(LowerLeftCorner, newNx, newNy, newDx, newDy,Rotation,DelVal,arr);
        }
        
        public static void  GetCroppedDimension()
        {
            
        }

        /// <summary>
        /// All four corners of the requested map rectangle are mapped to pixels, because on a
        /// rotated grid any of them can give the extreme row or column. The bounding box of those
        /// pixels is then clamped to the grid, so ix running from -2 to 5 on a 4-column grid copies
        /// columns 0 to 3.
        /// </summary>
        public ElevationRaster Cropping(Point lowerLeft, Point upperRight)
        {
            var lowerRight = new Point(upperRight.X, lowerLeft.Y);
            var upperLeft = new Point(lowerLeft.X, upperRight.Y);
            Pixel lowerLeftPixel = MapToPixel(lowerLeft);
            Pixel upperRightPixel = this.MapToPixel(upperRight);
            Pixel lowerRightPixel = this.MapToPixel(lowerRight);
            Pixel upperLeftPixel = this.MapToPixel(upperLeft);

            var xmin = Math.Min(lowerLeftPixel.ix, upperRightPixel.ix);
            xmin = Math.Min(xmin, lowerRightPixel.ix);
            xmin = Math.Min(xmin, upperLeftPixel.ix);
            var ymin = Math.Min(lowerLeftPixel.iy, upperRightPixel.iy);
            ymin = Math.Min(ymin, lowerRightPixel.iy);
            ymin = Math.Min(ymin, upperLeftPixel.iy);
            var xmax = Math.Max(lowerLeftPixel.ix, upperRightPixel.ix);
            xmax = Math.Max(xmax, lowerRightPixel.ix);
            xmax = Math.Max(xmax, upperLeftPixel.ix);
            var ymax = Math.Max(lowerLeftPixel.iy, upperRightPixel.iy);
            ymax = Math.Max(ymax, lowerRightPixel.iy);
            ymax = Math.Max(ymax, upperLeftPixel.iy);

            if (xmin < 0)
                xmin = 0;
            if (ymin < 0)
                ymin = 0;
            if (xmax >= nx)
                xmax = nx-1;
            if (ymax >= ny)
                ymax = ny-1;

            int newnx = xmax - xmin + 1;
            int newny = ymax - ymin + 1;

            var arr= new float[newnx*newny];

            for (int i = 0; i < newnx; i++)
            {
                for (int j = 0; j < newny; j++)
                {
                    // Cell (xmin + i, ymin + j) of this grid becomes cell (i, j) of the new
                    // row-major array, whose row width is newnx.
                    var inx = xmin + i;
                    var iny = ymin + j;
                    arr[i + j*newnx] = m_Arr[inx + iny*m_nx];
                }
            }
            // The new grid starts at the lower-left corner of its first copied cell.
            return new ElevationRaster(PixelCoordToMapPoint((double)xmin, (double)ymin), newnx, newny, dx, dy, Rotation, DelVal, arr);
        }

        #region Find pour elevation

        /// <summary>
        /// Returns the lowest spill level over the set's boundary pixels, or float.MaxValue when
        /// the set is empty or has no boundary pixel. The set's keys must use this raster's nx in
        /// ix + iy * nx, because _IsBoundary looks neighbours up by that key.
        /// </summary>
        internal float GetPourElevation(PixelHash pixels)
        {
            float minSpill = float.MaxValue;
            float localSpill;
            foreach (var pxl in pixels)
            {
                if (_IsBoundary(pxl.Value, pixels, out localSpill) && (localSpill < minSpill))
                    minSpill = localSpill;
            }

            return minSpill;
        }


        /// <summary>
        /// A pixel is on the boundary if any of its eight neighbours is off the grid or outside the
        /// set. Each such neighbour offers its own value as a spill level, or the pixel's value
        /// when the neighbour is off the grid or no-data; the lowest offer is then raised to at
        /// least the pixel's value. With pixel 5 and outside neighbours 7 and 3 the spill is 5;
        /// with 7 and 8 it is 7.
        /// </summary>
        private bool _IsBoundary(Pixel pixel, PixelHash upstreamPixels, out float localSpill)
        {
            bool hasBoundary = false;
            localSpill = float.MaxValue;
            int ix = pixel.ix;
            int iy = pixel.iy;
            int key = ix + (iy * m_nx);
            float pixelVal = m_Arr[key];
            int destx;
            int desty;            
            foreach (DirectionRaster.directionEnum dNum in DirectionRaster.EightCompassDirections)
            {
                DirectionRaster.GoInDirection(ix, iy, dNum, out destx, out desty);
                if (IsInside(destx, desty))
                {
                    int key1 = destx + (desty * m_nx);
                    if (!upstreamPixels.ContainsKey(key1))
                    {
                        hasBoundary = true;

                        float neighborVal = m_Arr[key1];
                        if (neighborVal == m_fDelVal)
                            localSpill = pixelVal < localSpill ? pixelVal : localSpill;
                        else
                            localSpill = neighborVal < localSpill ? neighborVal : localSpill;
                    }
                }
                else
                { //outside the grid
                    hasBoundary = true;
                    localSpill = pixelVal < localSpill ? pixelVal : localSpill;
                }
            }

            //check the lake outflow point elevation. Can not be less than the pixel elevation
            if (pixelVal > localSpill)
            {
                localSpill = pixelVal;
            }

            return hasBoundary;
        }
        #endregion

        #region LAKE

        /// <summary>
        /// Raises every pixel of the set that lies below minElev to minElev and leaves higher ones
        /// alone, so with minElev 10 a cell at 8 becomes 10 and one at 12 stays. A no-data cell is
        /// raised too when DelVal is below minElev.
        /// </summary>
        internal void FillLake(PixelHash lakeCatchmentPixels, float minElev)
        {
            float val;
            int key;            
            foreach (var p in lakeCatchmentPixels.Values)
            {
                val = GetValue(p);
                if (val<minElev)
                {
                    key = p.ix + (p.iy * m_nx);
                    m_Arr[key] = minElev;
                }
            }
            _min = _max = float.NaN;
        }
        #endregion LAKE


        #region Gap fill internal holes in elevation grid
        /// <summary>
        /// Sets no-data cells that can't be reached from the grid edge to one below the lowest
        /// defined value, for example 119 when the lowest is 120. No-data regions touching the edge
        /// stay undefined.
        /// </summary>
        public void GapFillInternalUndefinedAreas()
        {

            // Reports the start through OnPreProcess with a value of 0.
            EventInfo evt = new EventInfo();
            evt.ProgressBar_Message = "Gap fill internal undefined areas";
            evt.ProgressBar_Value = 0;
            OnPreProcess(evt);

            int arrLen= m_nx*m_ny;
            float min = float.MaxValue;
            for (int i = 0; i < arrLen; i++)
            {
                if (m_Arr[i] != DelVal && m_Arr[i] < min)
                {
                    min = m_Arr[i];
                }
            }

            float replMin = min - 1f;
            // Temporary marker for edge-connected no-data cells. It must differ from m_fDelVal,
            // because FillNeighborhood spreads only into cells still equal to m_fDelVal and would
            // never stop otherwise.
            float delValMarker = 1.0e30f;
            if (m_fDelVal == delValMarker)
                delValMarker = 1.0e29f;

            // Flood-fills from each no-data cell on the top and bottom rows, and the next loop
            // does the same for the left and right columns. Cells already marked no longer equal
            // m_fDelVal and are skipped.
            for (int ix = 0; ix < m_nx; ix++)
            {
                // ma indexes the top row (iy = m_ny - 1) and mi the bottom row (iy = 0) of column
                // ix.
                int ma = ix + ((m_ny - 1) * m_nx);
                int mi = ix + 0;
                if (m_Arr[ma] == m_fDelVal)
                {
                    FillNeighborhood(ix, m_ny - 1, delValMarker);
                }
                if (m_Arr[mi] == m_fDelVal)
                {
                    FillNeighborhood(ix, 0, delValMarker);
                }
            }

            for (int iy = 0; iy < m_ny; iy++)
            {
                // mi indexes the left column and ma the right column of row iy.
                int mi = 0 + (iy * m_nx);
                int ma = m_nx - 1 + (iy * m_nx);
                if (m_Arr[mi] == m_fDelVal)
                {
                    FillNeighborhood(0, iy, delValMarker);
                }
                if (m_Arr[ma] == m_fDelVal)
                {
                    FillNeighborhood(m_nx - 1, iy, delValMarker);
                }
            }

            // Anything still equal to m_fDelVal was never reached from the edge, so it is an
            // internal hole and gets replMin; marked cells go back to the no-data value.
            for (int i = 0; i < arrLen; i++)
            {
                if (m_Arr[i] == m_fDelVal)
                {
                    m_Arr[i] = replMin;
                }
                else if (m_Arr[i] == delValMarker)
                {
                    m_Arr[i] = m_fDelVal;
                }
            }
            _min = _max = float.NaN;
        }

        /// <summary>
        /// Breadth-first flood fill over 8-connected no-data cells. The start cell is written
        /// unconditionally, then each wave writes val into the no-data neighbours of the previous
        /// wave, and those cells form the next wave. Writing a cell as it is queued keeps it from
        /// being queued again, which holds only when val differs from m_fDelVal.
        /// </summary>
        internal void FillNeighborhood(int ixc, int iyc, float val)
        {
            m_Arr[ixc + (iyc * m_nx)] = val;
            List<Pixel> neighbors = new List<Pixel>();
            neighbors.Add(new Pixel(ixc, iyc));
            while (neighbors.Count > 0)
            {
                List<Pixel> tempList = new List<Pixel>();
                foreach (Pixel neighbor in neighbors)
                {
                    int xc = neighbor.ix;
                    int yc = neighbor.iy;
                    foreach (DirectionRaster.directionEnum direction in DirectionRaster.EightCompassDirections)
                    {
                        int ix, iy;
                        DirectionRaster.GoInDirection(xc, yc, direction, out ix, out iy);
                        if (IsInside(ix, iy) && GetValue(ix, iy) == m_fDelVal)
                        {
                            m_Arr[ix + (iy * m_nx)] = val;
                            tempList.Add(new Pixel(ix, iy));
                        }
                    }
                }
                neighbors = tempList;
            }
        }
        #endregion Gap fill internal holes in elevation grid

        /// <summary>
        /// Computed once and then cached; SetValue, FillLake and the gap fill reset the cache. On an
        /// all-no-data grid it returns MaxValue and MinValue.
        /// </summary>
        public void GetMinMax(out float min, out float max)
        {
            // Both fields at NaN means the cache is stale and must be rebuilt by a full scan.
            if (float.IsNaN(_min) && float.IsNaN(_max))
            {
                _min = float.MaxValue;
                _max = float.MinValue;
                for (int i = 0; i < m_nx * m_ny; i++)
                {
                    var val = m_Arr[i];
                    if (val != m_fDelVal)
                    {
                        if (val < _min) _min = val;
                        if (val > _max) _max = val;
                    }
                }
            }

            min = _min;
            max = _max;
        }

        /// <summary>
        /// NaN until GetMinMax fills it; the editing methods set both fields back to NaN.
        /// </summary>
        private float _min = float.NaN;

        private float _max = float.NaN;

        /// <summary>
        /// Keys of pixelsHash must be int array indexes (ix + iy * nx), and its values are ignored.
        /// Returns a new table that maps each index whose cell has data strictly below level to
        /// that elevation.
        /// </summary>
        public System.Collections.Hashtable GetPixelsBelowLevel(System.Collections.Hashtable pixelsHash, float level)
        {
           System.Collections.Hashtable newPixelsHash = new System.Collections.Hashtable();
            float delVal = DelVal;
            foreach (int pixel in pixelsHash.Keys)
            {
                float val = m_Arr[pixel];
                if (val != delVal && val < level)
                {
                    newPixelsHash.Add(pixel, val);
                }
            }
            return newPixelsHash;
        }
           
    }
}
