/*
 * Stores one flow direction per grid cell as directionEnum integers in a row-major array indexed
 * ix + iy * nx, with y growing north. SetStepestDescentDirections fills the array from an
 * elevation array: nodata cells become UNDEFINED, and cells with no lower neighbour become NONE.
 * PostProcessFlatArea must run next; it turns every connected NONE region into flow toward an exit
 * at a nodata cell or the raster edge, or toward a single LOCALMIN sink. LocalMinPoints,
 * GetUpstreamPixels and the stepping helpers then read the finished array, while WriteToStream and
 * the reader constructor persist it after the base raster header. The static helpers convert
 * between directions, neighbour offsets and turns.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace LANNOLOR.GARNOVO.Data
{
  /// <summary>
  /// Summary description for DirectionRaster.
  /// </summary>
  public class DirectionRaster : BaseRaster
  {
    #region Private fields
    /// <summary>
    /// Direction of each cell as a directionEnum integer at ix + iy * nx; a freshly created array
    /// is all zero, which reads as UNDEFINED.
    /// </summary>
    protected int[] m_arrBitMask;   
    #endregion

    #region Public fields

    /// <summary>
    /// Cells marked LOCALMIN; null until LocalMinPoints builds it or the reader constructor loads
    /// it, and once set it is never rebuilt from the directions.
    /// </summary>
    public List<Pixel> m_LocalMinPointCollections;

    #endregion

    #region Constructor

    /// <summary>
    /// Creates a raster with nx * ny cells, all UNDEFINED; directions stay that way until
    /// SetStepestDescentDirections runs.
    /// </summary>
    public DirectionRaster(Point lowerLeftPoint, int nx, int ny, double dx, double dy, double rotation)
    {
      m_nx = nx;
      m_ny = ny;
      m_dx = dx;
      m_dy = dy;
      Rotation = rotation;
      m_lowerLeftPoint = lowerLeftPoint;
      m_arrBitMask = new int[nx * ny];            
    }

    /// <summary>
    /// Constructor creating a DirectionRaster object by reading a file stream.
    /// </summary>
    /// <param name="reader"></param>
    public DirectionRaster(BinaryReader reader)
    {
      // The shared raster header comes first so nx and ny are known; after it the stream must hold
      // the local minimum list and then the direction array, in the order WriteToStream writes
      // them.
      base.ReadFromStream(reader);
      m_arrBitMask = new int[nx * ny];
      BinaryFormatter formatter = new BinaryFormatter();
      // Only the local minimum list and its pixels are read; the direction array is a plain int
      // array that never goes through the binder.
      formatter.Binder = new LocalMinPointsBinder();
      m_LocalMinPointCollections = formatter.Deserialize(reader.BaseStream) as List<Pixel>;
      m_arrBitMask = (int[])formatter.Deserialize(reader.BaseStream);
    }

    /// <summary>
    /// Limits what the formatter may create to List&lt;Pixel&gt; and Pixel, matched on full type
    /// name with the assembly name ignored; any other type name stops reading with a
    /// SerializationException.
    /// </summary>
    private sealed class LocalMinPointsBinder : SerializationBinder
    {
      public override Type BindToType(string assemblyName, string typeName)
      {
        foreach (Type type in new[] { typeof(List<Pixel>), typeof(Pixel) })
        {
          if (type.FullName == typeName)
            return type;
        }
        throw new SerializationException("Unexpected type in direction data: " + typeName);
      }
    }

    #endregion

    /// <summary>
    /// Writes the base header, then the local minimum list, then the direction array; reading
    /// LocalMinPoints here builds the list from LOCALMIN cells if it has not been built yet.
    /// </summary>
    public override void WriteToStream(System.IO.BinaryWriter writer)
    {
      base.WriteToStream(writer);
      BinaryFormatter formatter = new BinaryFormatter();
      formatter.Serialize(writer.BaseStream, this.LocalMinPoints);
      formatter.Serialize(writer.BaseStream, m_arrBitMask);
    }


    /// <summary>
    /// fArr must hold nx * ny elevations in the same row-major order as the direction array; each
    /// cell gets the direction of its steepest strictly downhill neighbour among the eight around
    /// it.
    /// </summary>
    public void SetStepestDescentDirections(float[] fArr, float fDelVal)
    {
      EventInfo args = new EventInfo();
      args.ProgressBar_Message = "Finding stepest descent for all raster pixels";
      args.ProgressBar_Value = 0;
      OnPreProcess(args);

      //Constants
      float invSqrt2 = 1.0f / (float)Math.Sqrt(2.0);

      for (int ix = 0; ix < m_nx; ix++)
      {
        for (int iy = 0; iy < m_ny; iy++)
        {
          //Fill the neigborhood array
          int icenter = ix + iy * m_nx; // the center is ix, iy 
          // Neighbour indices are computed even at the edges, where they can be negative, past the
          // end, or wrap into the next row; every check below tests ix and iy bounds before
          // indexing, so such indices are never read.
          int iwest = icenter - 1;
          int ieast = icenter + 1;
          int ibelow = icenter - m_nx;
          int iabove = icenter + m_nx;
          int isouthwest = ibelow - 1; // the pixel Below the Western pixel
          int isoutheast = ibelow + 1; // the pixel Below the Eastern pixel
          int inorthwest = iabove - 1; // the pixel Above the Western pixel
          int inortheast = iabove + 1; // the pixel Above the Eastern pixel

          //Find the stepest descent direction
          float fLeast = float.MaxValue; //the initial difference

          //Sets the initial direction for the pixel
          directionEnum direc = directionEnum.UNDEFINED;
          m_arrBitMask[icenter] = (int)direc;

          //The Z-value of the center point
          float fCenter = fArr[icenter];
          // Nodata is detected by exact equality with fDelVal; such cells keep UNDEFINED and later
          // act as exits in PostProcessFlatArea.
          if (fCenter == fDelVal)
          {
            direc = directionEnum.UNDEFINED;
          }
          else
          {
            // NONE survives only if no valid neighbour is strictly lower, which marks a flat cell
            // or a pit for PostProcessFlatArea.
            direc = directionEnum.NONE;

            //Check North
            float fNeighbor = (iy + 1 < m_ny) ? fArr[iabove] : fDelVal;
            // Neighbours outside the raster were replaced by fDelVal above, so they are skipped
            // exactly like nodata cells.
            if (fNeighbor != fDelVal)
            {
              float difference = fNeighbor - fCenter;
              // The strict comparisons keep the first of equal drops, so ties go to the check
              // order north, south, east, west, then the four diagonals.
              if (difference < 0 && difference < fLeast)
              {
                fLeast = difference;
                direc = directionEnum.NORTH;
              }
            }

            //Check South
            fNeighbor = (iy - 1 >= 0) ? fArr[ibelow] : fDelVal;
            if (fNeighbor != fDelVal)
            {
              float difference = fNeighbor - fCenter;
              if (difference < 0 && difference < fLeast)
              {
                fLeast = difference;
                direc = directionEnum.SOUTH;
              }
            }

           //Check East
            fNeighbor = (ix + 1 < m_nx) ? fArr[ieast] : fDelVal;
            if (fNeighbor != fDelVal)
            {
              float difference = fNeighbor - fCenter;
              if (difference < 0 && difference < fLeast)
              {
                fLeast = difference;
                direc = directionEnum.EAST;
              }
            }

            //Check West
            fNeighbor = (ix - 1 >= 0) ? fArr[iwest] : fDelVal;
            if (fNeighbor != fDelVal)
            {
              float difference = fNeighbor - fCenter;
              if (difference < 0 && difference < fLeast)
              {
                fLeast = difference;
                direc = directionEnum.WEST;
              }
            }

            //Check NorthEast
            fNeighbor = (ix + 1 < m_nx && iy + 1 < m_ny) ? fArr[inortheast] : fDelVal;
            if (fNeighbor != fDelVal)
            {
              // Diagonal drops are multiplied by 1/√2 for the longer step, whatever dx and dy are.
              // Example: center 10 with north 8 gives -2, and northeast 7 gives -3 * 0.707 =
              // -2.12, so NORTHEAST replaces NORTH.
              float difference = (fNeighbor - fCenter) * invSqrt2;
              if (difference < 0 && difference < fLeast)
              {
                fLeast = difference;
                direc = directionEnum.NORTHEAST;
              }
            }

            //check NorthWest
            fNeighbor = (ix - 1 >= 0 && iy + 1 < m_ny) ? fArr[inorthwest] : fDelVal;
            if (fNeighbor != fDelVal)
            {
              float difference = (fNeighbor - fCenter) * invSqrt2;
              if (difference < 0 && difference < fLeast)
              {
                fLeast = difference;
                direc = directionEnum.NORTHWEST;
              }
            }

            //check SouthEast
            fNeighbor = (ix + 1 < m_nx && iy - 1 >= 0) ? fArr[isoutheast] : fDelVal;
            if (fNeighbor != fDelVal)
            {
              float difference = (fNeighbor - fCenter) * invSqrt2;
              if (difference < 0 && difference < fLeast)
              {
                fLeast = difference;
                direc = directionEnum.SOUTHEAST;
              }
            }

            //check SouthWest
            fNeighbor = (ix - 1 >= 0 && iy - 1 >= 0) ? fArr[isouthwest] : fDelVal;
            if (fNeighbor != fDelVal)
            {
              float difference = (fNeighbor - fCenter) * invSqrt2;
              if (difference < 0 && difference < fLeast)
              {
                fLeast = difference;
                direc = directionEnum.SOUTHWEST;
              }
            }
           
          }

          //Set the stepest decent direction
          m_arrBitMask[icenter] = (int)direc;

        }
      }
    }

    /// <summary>
    /// Gives the output direction raster the flow post processing for flat area.
    /// </summary>
    public void PostProcessFlatArea()
    {
      // Visits cells column by column; a cell still NONE starts a flat area, and the back trace
      // gives every connected NONE cell a direction, so each flat area is handled once, at the
      // first of its cells met.
      for (int i = 0; i < this.nx; i++)
      {
        for (int j = 0; j < this.ny; j++)
        {
          if (GetDirection(i, j) == directionEnum.NONE)
          {
            Pixel outlet;
            directionEnum outletDirection;
            var flatAreaPixel = new Pixel(i,j);
            var hasOutlet = HasFlatAreaOutletToBoundary(flatAreaPixel, out outlet, out outletDirection);
            if (hasOutlet)
            {
              // The outlet is a flat cell next to an UNDEFINED cell. It is pointed at that cell
              // before the trace, so it is no longer NONE and the trace makes the rest of the area
              // flow toward it.
              SetDirection(outlet.ix, outlet.iy, outletDirection);
              _BackTraceFlatArea(outlet);
            }
            else
            {
              // With no outlet the whole area drains to this cell; the trace can give this cell a
              // direction toward a neighbour, so LOCALMIN must be set after the trace to override
              // it.
              _BackTraceFlatArea(flatAreaPixel);

              SetDirection(i, j, directionEnum.LOCALMIN);
            }
          }
        }
      }

    }

    
    /// <summary>
    /// Built from LOCALMIN cells on first read and then returned unchanged, so it reflects the
    /// directions at that moment and should be read only after PostProcessFlatArea.
    /// </summary>
    public List<Pixel> LocalMinPoints
    {
      get
      { 
        if (m_LocalMinPointCollections == null)
        {
          m_LocalMinPointCollections = new List<Pixel>();

          for (int i = 0; i < m_nx; i++)
          {
            for (int j = 0; j < m_ny; j++)
            {
              if (GetDirection(i, j) == directionEnum.LOCALMIN)
                m_LocalMinPointCollections.Add(new Pixel(i, j));
            }
          }
        }
        return m_LocalMinPointCollections;
      }
    }
   

    /// <summary>
    /// Breadth-first search over NONE cells connected to flatAreaPixel through all eight
    /// neighbours, testing each queued cell for an UNDEFINED neighbour (nodata or outside the
    /// raster). The search always runs to the end, so the outlet returned is the last one found;
    /// with none, outlet stays null and outletDirection UNDEFINED.
    /// </summary>
    public bool HasFlatAreaOutletToBoundary(Pixel flatAreaPixel, 
      out Pixel outlet, out directionEnum outletDirection)
    {
      bool foundOutlet = false;

      outlet = null;
      outletDirection = directionEnum.UNDEFINED;

      Hashtable visitedList = new Hashtable();

      List<Pixel> listFlatAreaNeighbor = new List<Pixel>();
      Hashtable flatAreaHashTable = new Hashtable();
      listFlatAreaNeighbor.Add(flatAreaPixel);

      while (listFlatAreaNeighbor.Any())
      {
        List<Pixel> newNeighbors = new List<Pixel>();

        foreach (Pixel pixel in listFlatAreaNeighbor)
        {
          int ix = pixel.ix;
          int iy = pixel.iy;
          // flatAreaHashTable is keyed on the row-major index so each cell is expanded once, even
          // though the same cell can be queued several times.
          int center = ix + iy * this.nx;

          //For each pixel, that is not already processed
          if (!flatAreaHashTable.ContainsKey(center))
          {   
            //-- Process pixels
            //
            // Add this pixels to the flatAreaHashTable
            flatAreaHashTable.Add(center, pixel);  

            // Go across the eight neighbors that have a None value
            foreach(var directions in EightCompassDirections)
            {
              int ixNew, iyNew;
              GoInDirection(ix, iy, directions, out ixNew, out iyNew);
              int centerNew = ixNew + iyNew * this.nx;
              // GetDirection returns UNDEFINED off the raster, so only real flat cells are queued
              // here.
              if (GetDirection(ixNew, iyNew) == directionEnum.NONE
                && !visitedList.ContainsKey(centerNew))
              {
                //A new undiscovered pixel is detected with none value
                newNeighbors.Add(new Pixel(ixNew, iyNew));

                directionEnum directionToUndefined;
                if (HasAUndefinedNeighbor(ixNew, iyNew, out directionToUndefined))
                {
                  foundOutlet = true;
                  outlet = new Pixel(ixNew, iyNew);
                  outletDirection = directionToUndefined;
                }
              }
            }
          }
          
        }

        // The loop ends when a round queues only cells that were already expanded, since those add
        // nothing new.
        listFlatAreaNeighbor = newNeighbors;
      }

      return foundOutlet;
    }

    /// <summary>
    /// Returns the first neighbour, in EightCompassDirections order starting east, whose direction
    /// is UNDEFINED; positions off the raster count, so every edge cell has one.
    /// </summary>
    private bool HasAUndefinedNeighbor(int ix, int iy, out directionEnum outletDirection)
    {
      outletDirection = directionEnum.UNDEFINED;
      foreach (var direction in EightCompassDirections)
      {
        int ixNew, iyNew;
        GoInDirection(ix, iy, direction, out ixNew, out iyNew);
        if (GetDirection(ixNew, iyNew) == directionEnum.UNDEFINED)
        {
          outletDirection = direction;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Breadth-first from flatPixel: each NONE neighbour is pointed back at the cell it was reached
    /// from, which also takes it out of NONE, so every cell is set once and the loop stops when the
    /// connected flat area is used up.
    /// </summary>
    private void _BackTraceFlatArea(Pixel flatPixel)
    {
      List<int> listFlatOutletNeighborIndex = new List<int>();
      int iCenter = flatPixel.ix + flatPixel.iy * m_nx;    
      listFlatOutletNeighborIndex.Add(iCenter);
      
      while (listFlatOutletNeighborIndex.Count > 0)
      {
        List<int> listFlatNeighborIndex = new List<int>();
        foreach (int index in listFlatOutletNeighborIndex)
        {
          // Recovers the grid position from the row-major index, e.g. with m_nx 10, index 23 gives
          // ix 3 and iy 2.
          int ix = index % m_nx;
          int iy = index / m_nx;

          foreach (var direction in EightCompassDirections)
          {
            int ixNew, iyNew;
            GoInDirection(ix, iy, direction, out ixNew, out iyNew);

            if(GetDirection(ixNew, iyNew) == directionEnum.NONE)
            {
              //This pixel is on the flatarea
              SetDirection(ixNew, iyNew, GetReverseDirection(direction));
              int iNew = ixNew + iyNew * m_nx;
              listFlatNeighborIndex.Add(iNew);
            }
          }
        }

        listFlatOutletNeighborIndex = listFlatNeighborIndex;
      }
    }

    /// <summary>
    /// Returns UNDEFINED for any position outside the raster instead of throwing; the computed
    /// index is only used after the bounds check.
    /// </summary>
    public directionEnum GetDirection(int ix, int iy)
    {
      int icenter = ix + iy * m_nx;      
      return _GetDirection(ix, iy, icenter);      
    }

    private directionEnum _GetDirection(int ix, int iy, int icenter)
    {
      directionEnum value = (ix >= 0 && ix < m_nx && iy >= 0 && iy < m_ny) ? (directionEnum)m_arrBitMask[icenter] : directionEnum.UNDEFINED;
      return value;
    }

    /// <summary>
    /// Unlike GetDirection, writing outside the raster throws IndexOutOfRangeException.
    /// </summary>
    internal void SetDirection(int ix, int iy, directionEnum direction)
    {
      int icenter = ix + iy * m_nx;
      _SetDirection(ix, iy, icenter, direction);
    }

    private void _SetDirection(int ix, int iy, int icenter, directionEnum direction)
    {
      if (ix >= 0 && ix < m_nx && iy >= 0 && iy < m_ny)
        m_arrBitMask[icenter] = (int)direction;
      else
        throw new IndexOutOfRangeException();
    }

    /// <summary>
    /// Returns the stored direction and the cell it leads to; LOCALMIN, NONE and UNDEFINED leave
    /// the position unchanged, and off the raster it returns UNDEFINED without moving.
    /// </summary>
    public directionEnum GoStepestDescent(int ix, int iy, out int ixNew, out int iyNew)
    {
      if (ix >= 0 && ix < m_nx && iy >= 0 && iy < m_ny)
      {
        int icenter = ix + iy * m_nx;
        directionEnum direct = (directionEnum)m_arrBitMask[icenter];
        GoInDirection(ix, iy, direct, out ixNew, out iyNew);
        return direct;        
      }
      else
      {
        ixNew = ix;
        iyNew = iy;
        return directionEnum.UNDEFINED;
      }
    }


    // Get direction string given the pixel located at ix, iy
    public string StepestDescentDirectionStr(int ix, int iy)
    {
      // Check if point is within raster else return empty string
      if (ix >= 0 && ix < m_nx && iy >= 0 && iy < m_ny)
      {
          var icenter = ix + iy * m_nx;
          var direc = (directionEnum)m_arrBitMask[icenter];
          return direc.ToString();
      }
      return string.Empty;
    }


    /// <summary>
    /// True when the neighbour in directionToNeighbor flows back into (ix, iy). Example: from (3,4)
    /// with EAST the neighbour is (4,4), and a stored WEST there gives true; an off-raster
    /// neighbour reads UNDEFINED and gives false.
    /// </summary>
    public bool DoesNeighborPointsToMe(int ix, int iy, directionEnum directionToNeighbor, out int ixNew, out int iyNew)
    {
      GoInDirection(ix, iy, directionToNeighbor, out ixNew, out iyNew);
      directionEnum directionToMyNeighbor = GetDirection(ixNew, iyNew);

      return PointsToEachOther(directionToNeighbor, directionToMyNeighbor);
    }

    /// <summary>
    /// Collects localMin and every cell whose chain of flow directions leads into it, by following
    /// the directions backwards.
    /// </summary>
    internal PixelHash GetUpstreamPixels(Pixel localMin)
    {
      PixelHash upstreamPixels = new PixelHash(m_nx, m_ny);
      upstreamPixels.Add(localMin);

      int ix = localMin.ix;
      int iy = localMin.iy;

      _TraceUpstream(upstreamPixels, ix, iy);

      return upstreamPixels;
    }

    /// <summary>
    /// Depth-first recursion over the neighbours that point at the current cell; the recursion
    /// depth equals the length of the longest upstream flow path.
    /// </summary>
    private void _TraceUpstream(PixelHash upstreamPixels, int ix, int iy)
    {
      int ixNeighbor, iyNeighbor;
      foreach (directionEnum direcNeighbor in EightCompassDirections)
      {
        if (DoesNeighborPointsToMe(ix, iy, direcNeighbor, out ixNeighbor, out iyNeighbor))
        {
          upstreamPixels.Add(new Pixel(ixNeighbor, iyNeighbor));
          _TraceUpstream(upstreamPixels, ixNeighbor, iyNeighbor);
        }
      }
    }

    #region Declaration of directionEnums
    /// <summary>
    /// The integer values are what m_arrBitMask and the stream hold, so reordering members changes
    /// the meaning of stored rasters; UNDEFINED is 0, the default of a new array, and the eight
    /// compass members run anticlockwise from EAST.
    /// </summary>
    public enum directionEnum
    {
      UNDEFINED,
      EAST,
      NORTHEAST,
      NORTH,
      NORTHWEST,
      WEST,
      SOUTHWEST,
      SOUTH,
      SOUTHEAST,
      LOCALMIN,
      NONE,
    };

    #endregion

    #region Static methods

    /// <summary>
    /// True only when dir2 is the exact opposite of the compass direction dir1; a non-compass dir1
    /// always gives false.
    /// </summary>
    public static bool PointsToEachOther(directionEnum dir1, directionEnum dir2)
    {

      switch (dir1)
      {
        case directionEnum.EAST:
          return (dir2 == directionEnum.WEST);

        case directionEnum.NORTHEAST:
          return (dir2 == directionEnum.SOUTHWEST);

        case directionEnum.NORTH:
          return (dir2 == directionEnum.SOUTH);

        case directionEnum.NORTHWEST:
          return (dir2 == directionEnum.SOUTHEAST);

        case directionEnum.WEST:
          return (dir2 == directionEnum.EAST);

        case directionEnum.SOUTHWEST:
          return (dir2 == directionEnum.NORTHEAST);

        case directionEnum.SOUTH:
          return (dir2 == directionEnum.NORTH);

        case directionEnum.SOUTHEAST:
          return (dir2 == directionEnum.NORTHWEST);

        default:
          return false;
      }

    }

    public static Pixel GoInDirection(Pixel pixel, directionEnum direct)
    {
      int ix = pixel.ix;
      int iy = pixel.iy;

      int ixNew, iyNew;
      GoInDirection(ix, iy, direct, out ixNew, out iyNew);

      return new Pixel(ixNew, iyNew);
    }

    /// <summary>
    /// Applies the neighbour offset with x growing east and y growing north; UNDEFINED, LOCALMIN
    /// and NONE leave the position unchanged, and no bounds check is made, so the result can lie
    /// off the raster.
    /// </summary>
    public static void GoInDirection(int ix, int iy, directionEnum direct, out int ixNew, out int iyNew)
    {
      switch (direct)
      {
        case directionEnum.EAST:
          ixNew = ix + 1; iyNew = iy;
          break;
        case directionEnum.NORTHEAST:
          ixNew = ix + 1; iyNew = iy + 1;
          break;
        case directionEnum.NORTH:
          ixNew = ix; iyNew = iy + 1;
          break;
        case directionEnum.NORTHWEST:
          ixNew = ix - 1; iyNew = iy + 1;
          break;
        case directionEnum.WEST:
          ixNew = ix - 1; iyNew = iy;
          break;
        case directionEnum.SOUTHWEST:
          ixNew = ix - 1; iyNew = iy - 1;
          break;
        case directionEnum.SOUTH:
          ixNew = ix; iyNew = iy - 1;
          break;
        case directionEnum.SOUTHEAST:
          ixNew = ix + 1; iyNew = iy - 1;
          break;
        default:
          ixNew = ix; iyNew = iy;
          break;
      }
    }

    /// <summary>
    /// Quarter turns are defined only for the four cardinal directions; diagonals and non-compass
    /// values throw.
    /// </summary>
    public static directionEnum TurnLeft(directionEnum direct)
    {
      switch (direct)
      {
        case directionEnum.NORTH:
          return directionEnum.WEST;
        case directionEnum.WEST:
          return directionEnum.SOUTH;
        case directionEnum.SOUTH:
          return directionEnum.EAST;
        case directionEnum.EAST:
          return directionEnum.NORTH;
        default:
          throw new Exception("Unexpected direction found in function 'TurnLeft'");
      }
    }

    /// <summary>
    /// Undoes TurnLeft, under the same cardinal-only rule.
    /// </summary>
    public static directionEnum TurnRight(directionEnum direct)
    {
      switch (direct)
      {
        case directionEnum.NORTH:
          return directionEnum.EAST;
        case directionEnum.WEST:
          return directionEnum.NORTH;
        case directionEnum.SOUTH:
          return directionEnum.WEST;
        case directionEnum.EAST:
          return directionEnum.SOUTH;
        default:
          throw new Exception("Unexpected direction found in function 'TurnRight'");
      }
    }

    /// <summary>
    /// Gives the same mapping as TurnRight, e.g. EAST to SOUTH.
    /// </summary>
    public static directionEnum GetNextOfTheFourCompassDirectionsClockwice(directionEnum direc)
    {
      switch (direc)
      {
        case directionEnum.EAST:
          return directionEnum.SOUTH;
        case directionEnum.SOUTH:
          return directionEnum.WEST;
        case directionEnum.WEST:
          return directionEnum.NORTH;
        case directionEnum.NORTH:
          return directionEnum.EAST;
        default:
          throw new Exception("Unexpected direction found");
      }
    }

    /// <summary>
    /// One eighth turn clockwise, undone by the anticlockwise variant below; non-compass values
    /// throw.
    /// </summary>
    public static directionEnum GetNextOfTheEightCompassDirectionsClockwice(directionEnum direc)
    {
      switch (direc)
      {
        case directionEnum.EAST:
          return directionEnum.SOUTHEAST;
        case directionEnum.SOUTHEAST:
          return directionEnum.SOUTH;
        case directionEnum.SOUTH:
          return directionEnum.SOUTHWEST;
        case directionEnum.SOUTHWEST:
          return directionEnum.WEST;
        case directionEnum.WEST:
          return directionEnum.NORTHWEST;
        case directionEnum.NORTHWEST:
          return directionEnum.NORTH;
        case directionEnum.NORTH:
          return directionEnum.NORTHEAST;
        case directionEnum.NORTHEAST:
          return directionEnum.EAST;
        default:
          throw new Exception("Unexpected direction found");
      }
    }

    public static directionEnum GetNextOfTheEightCompassDirectionsAntiClockwice(directionEnum direc)
    {
      switch (direc)
      {
        case directionEnum.EAST:
          return directionEnum.NORTHEAST;
        case directionEnum.NORTHEAST:
          return directionEnum.NORTH;
        case directionEnum.NORTH:
          return directionEnum.NORTHWEST;
        case directionEnum.NORTHWEST:
          return directionEnum.WEST;
        case directionEnum.WEST:
          return directionEnum.SOUTHWEST;
        case directionEnum.SOUTHWEST:
          return directionEnum.SOUTH;
        case directionEnum.SOUTH:
          return directionEnum.SOUTHEAST;
        case directionEnum.SOUTHEAST:
          return directionEnum.EAST;
        default:
          throw new Exception("Unexpected direction found");
      }
    }

    /// <summary>
    /// Throws for UNDEFINED, LOCALMIN and NONE, so callers pass compass directions only, as
    /// _BackTraceFlatArea does by iterating EightCompassDirections.
    /// </summary>
    public static directionEnum GetReverseDirection(directionEnum direc)
    {
      switch (direc)
      {
        case directionEnum.NORTH:
          return directionEnum.SOUTH;
        case directionEnum.NORTHEAST:
          return directionEnum.SOUTHWEST;
        case directionEnum.EAST:
          return directionEnum.WEST;
        case directionEnum.SOUTHEAST:
          return directionEnum.NORTHWEST;
        case directionEnum.SOUTH:
          return directionEnum.NORTH;
        case directionEnum.SOUTHWEST:
          return directionEnum.NORTHEAST;
        case directionEnum.WEST:
          return directionEnum.EAST;
        case directionEnum.NORTHWEST:
          return directionEnum.SOUTHEAST;
        default:
          throw new Exception("Unexpected direction found");
      }
    }

    public static bool IsCompassDirection(directionEnum direc)
    {
      switch (direc)
      {
        case directionEnum.EAST:
        case directionEnum.NORTHEAST:
        case directionEnum.NORTH:
        case directionEnum.NORTHWEST:
        case directionEnum.WEST:
        case directionEnum.SOUTHWEST:
        case directionEnum.SOUTH:
        case directionEnum.SOUTHEAST:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Returns the eight neighbours in EightCompassDirections order, including positions off the
    /// raster, since no bounds are checked.
    /// </summary>
    public static List<Pixel> GetEightCompassDirectionPixels(Pixel pixel)
    {
      List<Pixel> pixels = new List<Pixel>(8);

      foreach (var direction in EightCompassDirections)
      {
        int ixNew, iyNew;
        GoInDirection(pixel.ix, pixel.iy, direction, out ixNew, out iyNew);
        pixels.Add(new Pixel(ixNew, iyNew));
      }

      return pixels;
    }

    /// <summary>
    /// Inverse of GoInDirection for adjacent cells. Example: from (2,2) to (3,1) ix grows by one
    /// and iy drops by one, giving SOUTHEAST; the same cell or any farther cell gives UNDEFINED.
    /// </summary>
    public static directionEnum GetDirection(Pixel fromPixel, Pixel toPixel)
    {
      int ix = fromPixel.ix;
      int iy = fromPixel.iy;
      int ixNew = toPixel.ix;
      int iyNew = toPixel.iy;

      if (ix == ixNew)
      {
        if (iy + 1 == iyNew)
          return directionEnum.NORTH;
        if (iy - 1 == iyNew)
          return directionEnum.SOUTH;
      }
      if (ix + 1 == ixNew)
      {
        if (iy + 1 == iyNew)
          return directionEnum.NORTHEAST;
        if (iy == iyNew)
          return directionEnum.EAST;
        if (iy - 1 == iyNew)
          return directionEnum.SOUTHEAST;
      }
      if (ix - 1 == ixNew)
      {
        if (iy + 1 == iyNew)
          return directionEnum.NORTHWEST;
        if (iy == iyNew)
          return directionEnum.WEST;
        if (iy - 1 == iyNew)
          return directionEnum.SOUTHWEST;
      }

      return directionEnum.UNDEFINED;
    }



    #endregion

    #region Association directions (Static)
          
    /// <summary>
    /// Cardinal directions in anticlockwise order starting north.
    /// </summary>
    public static Collection<directionEnum> FourCompassDirections 
      = new Collection<directionEnum>() {
        directionEnum.NORTH, 
        directionEnum.WEST, 
        directionEnum.SOUTH, 
        directionEnum.EAST 
      };

    /// <summary>
    /// This order sets which UNDEFINED neighbour HasAUndefinedNeighbor reports first and the order
    /// of GetEightCompassDirectionPixels.
    /// </summary>
    public static Collection<directionEnum> EightCompassDirections =
      new Collection<directionEnum>()
      {
        directionEnum.EAST,
        directionEnum.NORTHEAST,
        directionEnum.NORTH,        
        directionEnum.NORTHWEST,
        directionEnum.WEST,
        directionEnum.SOUTHWEST,
        directionEnum.SOUTH,
        directionEnum.SOUTHEAST
      };
   
    /// <summary>
    /// Directions with a westward part plus north and south, running anticlockwise from north to
    /// south; EastCompassDirections mirrors it, anticlockwise from south to north.
    /// </summary>
    public static Collection<directionEnum> WestCompassDirections 
      = new Collection<directionEnum>() {
        directionEnum.NORTH, 
        directionEnum.NORTHWEST, 
        directionEnum.WEST, 
        directionEnum.SOUTHWEST, 
        directionEnum.SOUTH 
      };

    public static Collection<directionEnum> EastCompassDirections 
      = new Collection<directionEnum>() {
        directionEnum.SOUTH, 
        directionEnum.SOUTHEAST, 
        directionEnum.EAST, 
        directionEnum.NORTHEAST, 
        directionEnum.NORTH 
      };



    #endregion
  }
}
