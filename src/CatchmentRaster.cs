/*
 * Labels each grid cell with a short catchment number, where -1 means unassigned, and answers
 * region queries over those labels. MarkCatchmentPixels spreads a label outward from a seed cell
 * through the neighbors that the DirectionRaster reports as pointing to an already labelled cell.
 * Breadth-first searches then collect, relabel or cut a region below a level read from the
 * ElevationRaster. GetVolumeBelowLevel and GetCathmentSpillProperties turn such a region into a
 * volume and a lowest spill point. The tracing methods walk a region's border edge by edge,
 * anticlockwise, into PixelEdgeRing objects, pushing corner-touching cells on a shared stack so
 * that those parts get their own rings. The methods share one flat label array indexed as ix + iy
 * * m_nx.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using LANNOLOR.GARNOVO.Data;

namespace LANNOLOR.GARNOVO.Data
{
  /// <summary>
  /// A raster representing the catchment of an elevation raster. Based on a direction raster that is a function of the elevation raster.
  /// Information of the number of pixels &lt; level, including total volume of water at a specified level can be retrieved.
  /// </summary>
  public class CatchmentRaster : BaseRaster
  {
    #region Private/protected fields

    /// <summary>
    /// Flat row-major label array of length nx * ny. Cell (ix, iy) is stored at index ix + iy *
    /// m_nx. A value of -1 marks a cell with no catchment; the constructor and ClearCatchment write
    /// this value.
    /// </summary>
    protected short[] m_arrCatchment;
    /// <summary>
    /// Source of per-cell flow directions. MarkCatchmentPixels reads it to decide which neighbors
    /// join the current catchment, and it refuses a seed whose direction is NONE.
    /// </summary>
    protected DirectionRaster m_DirectionRaster;
    /// <summary>
    /// Elevation source for the level, volume and spill queries. It is read both by cell
    /// coordinates and by the same flat key that indexes m_arrCatchment.
    /// </summary>
    protected ElevationRaster m_dem;
    protected short m_counter;

    /// <summary>
    /// Depth of nested calls of _TraceCatchmentOuterPixelEdgeRing within one outer trace.
    /// TraceCatchmentOuterPixelEdgeRings resets it to zero before each trace.
    /// </summary>
    protected int _recursiveCounter;   
    
    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the CatchmentRaster class.
    /// </summary>
    /// <param name="lowerLeftPoint">Coordinates of lower left corner of catchment raster</param>
    /// <param name="nx">Number of cells in x-direction (columns)</param>
    /// <param name="ny">Number of cells in y-direction (rows)</param>
    /// <param name="dx">Cell size in x-direction (column width)</param>
    /// <param name="dy">Cell size in y-direction (row height)</param>
    /// <param name="rotation">Rotation of the gridded surface, i.e. the angle in degrees between the x axis and a line extending from the lower left to the lower right corners. Rotation must be larger or equal to 0 and less than 360. Counter clock wise rotation is defined as the positive direction.</param>
    /// <param name="directionRaster">A DirectionRaster object used to produce a new CatchmentRaster.</param>
    /// <param name="dem">An ElevationRaster object used to produce a new CatchmentRaster.</param>
    public CatchmentRaster(Point lowerLeftPoint, int nx, int ny, double dx, double dy, double rotation, DirectionRaster directionRaster, ElevationRaster dem)
    {
      // Every key in this class is built with m_nx as the row stride, and those keys are also
      // passed to m_dem.GetValue. The elevation raster is therefore expected to share this grid
      // layout.
      m_nx = nx;
      m_ny = ny;
      m_dx = dx;
      m_dy = dy;
      Rotation = rotation;
      m_lowerLeftPoint = lowerLeftPoint;

      // One short per cell, so catchment numbers must fit in a short. MarkCatchmentPixels,
      // ChangeID and ChangeID_bySearchFromSeed all narrow int ids with a (short) cast before
      // storing them.
      m_arrCatchment = new short[nx * ny];

      m_DirectionRaster = directionRaster;
      m_dem = dem;

      m_counter = 0;
      // A new short array holds zeros, which would read as catchment 0. Every cell is set to -1 so
      // that IsCatchment, MarkCatchmentPixels and ClearCatchment see all cells as unassigned at
      // the start.
      for (int i = 0, iEnd = m_ny * m_nx; i < iEnd; i++)
      {
        m_arrCatchment[i] = -1;
      }
    }
    #endregion

    /// <summary>
    /// Set integer value of specific pixel in the catchment raster
    /// </summary>
    /// <param name="no"></param>
    /// <param name="ix"></param>
    /// <param name="iy"></param>
    public void SetCatchmentNumber(short no, int ix, int iy)
    {
      // Writes to off-grid coordinates are dropped without error. This lets flood fills pass any
      // computed neighbor straight through.
      if (!IsInside(ix, iy))
      {
        return;
      }

      // Row-major key. For example, with m_nx = 100, cell (3, 2) maps to 3 + 2 * 100 = 203.
      int key = ix + iy * m_nx;
      m_arrCatchment[key] = no;
    }

    /// <summary>
    /// Writes by key with no range check. A key outside 0..nx*ny-1 throws IndexOutOfRangeException
    /// from the array.
    /// </summary>
    public void SetCatchmentNumber(short no, int key)
    {
      m_arrCatchment[key] = no;
    }

    /// <summary>
    /// Reads by key with no range check, widening the stored short to int.
    /// </summary>
    public int GetCatchmentNumber(int key)
    {
      return m_arrCatchment[key];
    }

    public int GetCatchmentNumber(int ix, int iy)
    {
      // Off-grid coordinates return -1, the same value as an unassigned cell. Neighbor comparisons
      // therefore treat the grid edge like unlabelled ground.
      if (!IsInside(ix, iy))
      {
        return -1;
      }

      int key = ix + iy * m_nx;
      return m_arrCatchment[key];
    }

    public int GetCatchmentNumber(Pixel pixel)
    {
      // Bounds are checked on the pixel's coordinates before it is turned into a key with
      // PixelToKey.
      if (!IsInside(pixel.ix, pixel.iy))
      {
        return -1;
      }
      
      int key = PixelToKey(pixel);
      return GetCatchmentNumber(key);
    }

    public int GetNeighborPixelCatchmentNumber(Pixel pixel,DirectionRaster.directionEnum direction)
    {
      int ix = pixel.ix;
      int iy = pixel.iy;
      return GetNeighborPixelCatchmentNumber(ix, iy, direction);
    }

    /// <summary>
    /// Returns the label of the cell that GoInDirection reaches from (ix, iy). The result is -1
    /// when that cell lies off the grid, because the coordinate overload of GetCatchmentNumber does
    /// the bounds check.
    /// </summary>
    public int GetNeighborPixelCatchmentNumber(int ix, int iy, DirectionRaster.directionEnum direction)
    {
      int ixNeighbor, iyNeighbor;
      DirectionRaster.GoInDirection(ix, iy, direction, out ixNeighbor, out iyNeighbor);

      return GetCatchmentNumber(ixNeighbor, iyNeighbor);
    }

    public bool IsCatchment(Pixel pixel)
    {
      return IsCatchment(pixel.ix, pixel.iy);
    }

    public bool IsCatchment(int ix, int iy)
    {
      // True only for an on-grid cell whose label is anything other than -1.
      if (!IsInside(ix, iy))
      {
        return false;
      }

      return (GetCatchmentNumber(ix, iy) != -1);
    }

    /// <summary>
    /// Resets every cell carrying label no back to -1. It scans the whole grid, so the cost is nx *
    /// ny whatever the size of the region.
    /// </summary>
    public void ClearCatchment(int no)
    {
      for (int i = 0, iEnd = m_ny * m_nx; i < iEnd; i++)
      {
        if (m_arrCatchment[i] == no)
        {
          m_arrCatchment[i] = -1;
        }
      }
    }

    public Hashtable GetCatchmentPixels(Pixel seedPixel)
    {
      return GetCatchmentPixels(seedPixel.ix, seedPixel.iy);
    }

    public Hashtable GetCatchmentPixels(int ixSeed, int iySeed)
    {
      // The seed key is computed without a bounds check, so the seed must lie on the grid.
      int key = ixSeed + iySeed * m_nx;
      return GetCatchmentPixels(key);
    }

    /// <summary>
    /// Collects the 8-connected region that shares the seed's label, breadth-first and one level at
    /// a time. The result is a Hashtable used as a set: its keys are flat cell keys and its values
    /// are null. This is the form that ChangeID, GetCathmentSpillProperties and GetVolumeBelowLevel
    /// take.
    /// </summary>
    public Hashtable GetCatchmentPixels(int seedKey)
    {
      // The seed's own label defines the region. If the seed is -1, the search collects the
      // connected unassigned area instead.
      int catchmentId = GetCatchmentNumber(seedKey);

      Hashtable catchment = new Hashtable();
      // foundPix records each neighbor once it has been examined, matched or not, so no cell is
      // tested twice. The seed itself is never put in foundPix, so it can be queued again as a
      // neighbor; the Contains guard below absorbs that repeat.
      Hashtable foundPix = new Hashtable();
      
      List<int> pixQ = new List<int>();

      pixQ.Add(seedKey);
      while (pixQ.Count > 0)
      {
        List<int> nextPixQ = new List<int>();

        foreach (int pixKey in pixQ)
        {
          // Recovers coordinates from the key. For example, with m_nx = 100, key 203 gives ix =
          // 203 % 100 = 3 and iy = 203 / 100 = 2.
          int ix = pixKey%m_nx;
          int iy = pixKey/m_nx;

          if (!catchment.Contains(pixKey))
          {
            catchment.Add(pixKey, null);
          }

          foreach (DirectionRaster.directionEnum direction in DirectionRaster.EightCompassDirections)
          {
            int ixNeighbor, iyNeighbor;
            DirectionRaster.GoInDirection(ix, iy, direction, out ixNeighbor, out iyNeighbor);
            // An off-grid neighbor such as (-1, 2) with m_nx = 100 gives key 199, which is the
            // real cell (99, 1). That is why the key is only used after IsInside has passed.
            int keyNeighbor = ixNeighbor + iyNeighbor * m_nx;

            if (IsInside(ixNeighbor, iyNeighbor) && !foundPix.Contains(keyNeighbor))
            {
              if (GetCatchmentNumber(keyNeighbor) == catchmentId)
              {
                nextPixQ.Add(keyNeighbor);
              }

              foundPix.Add(keyNeighbor, null);        
            }
          }
        }
        // The next level replaces the current one, and the loop ends once a level queues no new
        // matching cells.
        pixQ = nextPixQ;
      }
      return catchment;
    }

    public void GetCathmentSpillProperties_expensive_NOT_USED(int ixSeed, int iySeed,
                                                    out float outletLevel, out int spillToCatchmentID, out Pixel outletPixel)
    {
      // Builds the region by a full flood fill from the seed, then hands it to the spill search.
      Hashtable catchmentPixels = GetCatchmentPixels(ixSeed, iySeed);
      GetCathmentSpillProperties(catchmentPixels, out outletLevel, out spillToCatchmentID, out outletPixel);
    }

    /// <summary>
    /// Find the lowest overflow bottle neck for a catchment
    /// </summary>
    /// <param name="catchmentKeys">CatchmentPixels that defines the actual catchment</param>
    /// <param name="outletLevel">Basin outlet level</param>
    /// <param name="spillToCatchmentID">AreaID of the area that will receive water from overflow</param>
    /// <param name="outletPixel">Pixel making up the overflow threshold</param>
    public void GetCathmentSpillProperties(Hashtable catchmentKeys, out float outletLevel, out int spillToCatchmentID, out Pixel outletPixel)
    {
      // Any one key from the set is used to read the region's label. With an empty set someKey
      // stays 0, the main loop does not run, and the outputs keep their initial values.
      int someKey = 0;
      foreach (object pixelKey in catchmentKeys.Keys)
      {
        someKey = (int)pixelKey;
        break;
      }
      int ix = someKey%m_nx;
      int iy = someKey/m_nx;

      int catchmentId = GetCatchmentNumber(ix, iy);

      // These starting values mean that no outlet has been found yet. float.MaxValue lets the
      // first candidate win any comparison, and a spill target of -1 also stands for spilling off
      // the grid.
      outletPixel = null;
      outletLevel = float.MaxValue;
      spillToCatchmentID = -1;

      // For each region cell and each of its eight neighbors, a candidate outlet level is formed
      // and the lowest one kept. The comparisons are strict, so among equal levels the first one
      // found stays.
      foreach (object pixelKey in catchmentKeys.Keys)
      {
        int key = (int) pixelKey;
        int ixPix = key%m_nx;
        int iyPix = key/m_nx;

        foreach (DirectionRaster.directionEnum direc in DirectionRaster.EightCompassDirections)
        {
          //get the neighbor
          int ixNeighbor, iyNeighbor;
          DirectionRaster.GoInDirection(ixPix, iyPix, direc, out ixNeighbor, out iyNeighbor);

          // A cell for which IsAtBoundary holds offers its own elevation as an outlet with spill
          // target -1. This test depends only on the cell, not on the neighbor direction being
          // looped over.
          if (IsAtBoundary(ixPix, iyPix))
          {
            float elevation = m_dem.GetValue(ixPix, iyPix);
            if (elevation < outletLevel)
            {
              outletLevel = elevation;
              outletPixel = new Pixel(ixPix, iyPix);
              spillToCatchmentID = -1;
            }
          }
          else if (GetCatchmentNumber(ixNeighbor, iyNeighbor) != catchmentId)
          {
            // Here the neighbor carries another label, or -1 when it is off the grid. Water must
            // rise to the higher of the two cells to cross. For example, my cell at 12.0 with the
            // neighbor at 10.5 gives a sill of 12.0, while my cell at 9.0 with the neighbor at
            // 11.0 gives 11.0.
            float myLevel = m_dem.GetValue(ixPix, iyPix);
            float otherLevel = m_dem.GetValue(ixNeighbor, iyNeighbor);
            
            if (myLevel > otherLevel)
            {
              //bottle is on my Level
              if (myLevel < outletLevel)
              {
                outletLevel = myLevel;
                outletPixel = new Pixel(ixPix, iyPix);
                spillToCatchmentID = GetCatchmentNumber(ixNeighbor, iyNeighbor);
              }
            }
            else
            {
              // The neighbor is as high or higher, so its elevation is the sill. The outlet pixel
              // is still recorded as the region's own cell, and the spill target is the neighbor's
              // label.
              if (otherLevel < outletLevel)
              {
                outletLevel = otherLevel;
                outletPixel = new Pixel(ixPix, iyPix);
                spillToCatchmentID = GetCatchmentNumber(ixNeighbor, iyNeighbor);
              }
            }
          }
        }
      }
    }


    /// <summary>
    /// return points that are below a specified level and have the same catchmentId of the seed
    /// </summary>
    public Hashtable GetCatchmentPixelsBelowLevelBySeedAndLevel(int ixSeed, int iySeed, float level)
    {
      // DelVal marks a missing elevation. Cells holding it are never added, so the search does not
      // expand through them.
      float noData = m_dem.DelVal;
      Hashtable catchment = new Hashtable();
      Hashtable foundPix = new Hashtable();

      // An off-grid seed returns an empty set.
      if (!IsInside(ixSeed, iySeed))
      {
        return catchment;
      }

      int keySeed = ixSeed + iySeed * m_nx;
      int catchmentId = GetCatchmentNumber(keySeed);

      List<int> pixQ = new List<int>();

      float levelOfSeed = m_dem.GetValue(keySeed);
      // If the seed's elevation is missing, or is not strictly below level, the queue stays empty
      // and an empty set is returned.
      if (levelOfSeed != noData && levelOfSeed < level)
      {
        pixQ.Add(keySeed);
      }

      while (pixQ.Count > 0)
      {
        List<int> nextPixQ = new List<int>();

        foreach (int pixKey in pixQ)
        {
          int ix = pixKey % m_nx;
          int iy = pixKey / m_nx;

          // Cells enter the result as they are dequeued. The guard covers the seed, which can be
          // queued a second time as a neighbor because it is never put in foundPix.
          if (!catchment.Contains(pixKey))
          {
            catchment.Add(pixKey, null);
          }

          foreach (DirectionRaster.directionEnum direction in DirectionRaster.EightCompassDirections)
          {
            int ixNeighbor, iyNeighbor;
            DirectionRaster.GoInDirection(ix, iy, direction, out ixNeighbor, out iyNeighbor);
            int keyNeighbor = ixNeighbor + iyNeighbor * m_nx;

            if (IsInside(ixNeighbor, iyNeighbor) && !foundPix.Contains(keyNeighbor))
            {
              // A neighbor must share the seed's label and lie strictly below level; a cell
              // exactly at level is excluded. It is marked found even when rejected, so it is not
              // tested again from another side.
              if (GetCatchmentNumber(keyNeighbor) == catchmentId)
              {
                float elevation = m_dem.GetValue(keyNeighbor);
                if (elevation != noData && elevation < level)
                {
                  nextPixQ.Add(keyNeighbor);
                }
              }

              foundPix.Add(keyNeighbor, null);
            }
          }
        }
        pixQ = nextPixQ;
      }
      return catchment;
    }


    /// <summary>
    /// Sums level minus elevation over the given cells, counting only positive differences, then
    /// multiplies by the cell area. For example, elevations 9.0 and 11.0 at level 10.0 with dx = dy
    /// = 2 give (1.0 + 0) * 4 = 4.0. DelVal is not checked here, so a missing-value cell counts
    /// like any other elevation.
    /// </summary>
    public double GetVolumeBelowLevel(Hashtable pixelsKeys, double level)
    {
      double volume = 0.0;
      foreach (var obj in pixelsKeys.Keys)
      {
        // The set's keys are flat keys, used directly as elevation keys.
        double height = m_dem.GetValue((int)obj);
        double heightDiff = level - height;
        if (heightDiff > 0)
        {
          volume += heightDiff; 
        }

      }
      // m_dx * m_dy is the area of one cell, which turns the summed depth into a volume.
      double areal = m_dx*m_dy;
      return volume*areal;
    }


    public List<PixelEdgeRing> TraceCatchmentOuterPixelEdgeRings(Pixel seedPixel)
    {
      return TraceCatchmentOuterPixelEdgeRings(seedPixel.ix, seedPixel.iy);
    }

    /// <summary>
    /// Trace the catchment rings
    /// 
    /// </summary>
    /// <param name="ixSeed"></param>
    /// <param name="iySeed"></param>

    /// <returns>
    /// List of external and internal rings 
    /// </returns>
    public List<PixelEdgeRing> TraceCatchmentOuterPixelEdgeRings(int ixSeed, int iySeed)
    {
      // Resetting here makes the retrace limit in _TraceCatchmentOuterPixelEdgeRing count per
      // trace rather than across calls.
      this._recursiveCounter = 0;
      List<PixelEdgeRing> edgeRings = new List<PixelEdgeRing>();

      //Vi smutter helt ude til hoejre, saa der ikke hopper oe paa en oe i mindfjorden der ellers kunne blive fundet først
      int ixRightSeed = ixSeed;
      int iyRightSeed = iySeed;
      // Walks east along the seed's row while the next cell has the same label. The trace then
      // starts from the last cell of that run, whose east neighbor is off the grid or differently
      // labelled.
      int catchmentIndx = GetCatchmentNumber(ixSeed, iySeed);
      while (IsInside(ixRightSeed + 1, iyRightSeed) && GetCatchmentNumber(ixRightSeed + 1, iyRightSeed) == catchmentIndx)
      {
        ixRightSeed++;
      }

      // Stack of pending start cells, shared with the tracer. Each trace pops one cell and may
      // push corner-touching cells found on its way, so this loop produces one ring per popped
      // cell until the stack is empty.
      Stack<Pixel> pixelSeedQueue = new Stack<Pixel>();
      pixelSeedQueue.Push(new Pixel(ixRightSeed, iyRightSeed));

      // Shared across all traces, so a cell visited on an earlier ring is not pushed again as a
      // new start.
      Hashtable usedPixelsHashTable = new Hashtable();
      while (pixelSeedQueue.Count > 0)
      {
        PixelEdgeRing edgeRing = _TraceCatchmentOuterPixelEdgeRing(pixelSeedQueue, usedPixelsHashTable, catchmentIndx);
        edgeRing.RemoveInternalRings();
        edgeRings.Add(edgeRing);
      }

      return edgeRings;
    }

    /// <summary>
    /// Note that the algorithm only works within one catchment
    /// 
    /// Detect the outer catchment boundary ring an other possibility island outlines
    /// 
    /// </summary>
    /// <param name="seedPixels">Upstream most pixel in one catchment</param>
    /// <param name="usedPixels">Hastable contraining used pixels</param>
    /// <param name="catchmentIndx_IndexOneBased"></param>
    /// <returns>Edge ring for external boundary</returns>
    private PixelEdgeRing _TraceCatchmentOuterPixelEdgeRing(Stack<Pixel> seedPixels, Hashtable usedPixels, int catchmentIndx_IndexOneBased)
    {
      // Bounds the recursion below: each retrace after a clockwise ring raises this count, and
      // more than 1000 retraces abort with an exception instead of recursing without end.
      this._recursiveCounter++;
      PixelEdgeRing pixelBoundary = new PixelEdgeRing();
      Pixel seedPixel = seedPixels.Pop();
      int ix = seedPixel.ix;
      int iy = seedPixel.iy;
      // The popped cell is moved east along its row again, so that the start cell has a foreign or
      // off-grid cell on its east side.
      while (IsInside(ix + 1, iy) && GetCatchmentNumber(ix + 1, iy) == catchmentIndx_IndexOneBased)
      {
        ix++;
      }

      int ixSecond, iySecond;
      // Checks the south-east diagonal. If that cell shares the label while the cell directly
      // south does not, the two cells touch only at a corner. It is then pushed as a further start
      // cell, unless it has already been used.
      DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.SOUTHEAST, out ixSecond, out iySecond);
      if (IsInside(ixSecond, iySecond))
      {

        if (GetCatchmentNumber(ixSecond, iySecond) == catchmentIndx_IndexOneBased)
        {
          //check if the "south" pixel is outside the catchment
          int ixFourth, iyFourth;
          DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.SOUTH, out ixFourth, out iyFourth);
          if (IsInside(ixFourth, iyFourth) && GetCatchmentNumber(ixFourth, iyFourth) != catchmentIndx_IndexOneBased)
          {
            Pixel pixelWithLand = new Pixel(ixSecond, iySecond);
            int keySecond = pixelWithLand.ix + pixelWithLand.iy * m_nx;
            if (!usedPixels.Contains(keySecond))
            {
              seedPixels.Push(pixelWithLand);
            }
          }
        }

      }
      // The start cell is marked as used, so that later corner checks do not queue it again.
      int key = ix + iy * m_nx;
      if (!usedPixels.Contains(key))//should always be true
      {
        usedPixels.Add(key, null);
      }

      // GetInnerOuterIdOfPixelEdge reads a NORTH edge's outer id from the east neighbor, so a
      // NORTH edge lies on the cell's east side. Starting here at the easternmost cell puts the
      // region on the left of travel.
      DirectionRaster.directionEnum direction = DirectionRaster.directionEnum.NORTH;
      List<Pixel> islandList = new List<Pixel>();
      //Trace rings
      bool didCloseLoop = false;
      // Each step moves to the next boundary edge, records it with the labels on both sides, marks
      // its cell as used and keeps any corner-touching cell the step reports. The loop ends when
      // the new edge connects to the first recorded edge.
      while (!didCloseLoop)
      {
        Pixel secondaryCorner;

        // secondaryCorner receives a same-labelled cell that touches the region only at a corner,
        // or null.
        OneStepAlongCatchmentBoundaryAntiClockwise(ref ix, ref iy, ref direction, catchmentIndx_IndexOneBased, out secondaryCorner);

        // The edge is built from the position and direction after the step. The first edge
        // recorded is therefore the one reached from the start edge, not the start edge itself.
        var pixelEdge = new PixelEdge(new Pixel(ix, iy), direction);

        int innerIdOfPix = -1;
        int outerIdOfPix = -1;
        GetInnerOuterIdOfPixelEdge(pixelEdge, out innerIdOfPix, out outerIdOfPix);
        pixelBoundary.AddPixelEdge(pixelEdge, innerIdOfPix, outerIdOfPix);

        int key1 = ix + iy * m_nx;
        if (!usedPixels.Contains(key1)) //not found before
        {
          usedPixels.Add(key1, null);
        }

        if (secondaryCorner != null)
        {
          islandList.Add(secondaryCorner);
        }

        didCloseLoop = PixelEdge.IsEdgesConnected(pixelEdge, pixelBoundary.GetFirstPixelEdge());
      }
      // A ring that is not anticlockwise is not kept. Its corner candidates are dropped, and
      // tracing restarts from that ring's easternmost pixel, which must carry the region's label
      // or an exception is thrown.
      if (!pixelBoundary.IsRingAntiClockWise())
      {
        islandList.Clear();

        Pixel easternmostPixel = pixelBoundary.FindEasternmostPixel();

        if (GetCatchmentNumber(easternmostPixel) != catchmentIndx_IndexOneBased)
        {
          throw new Exception("Wrong easternmostPixel found");
        }
        if (_recursiveCounter > 1000)
        {
          throw new Exception("Failure: Infinite loop observed.");
        }
        seedPixels.Push(easternmostPixel);
        // The recursive result replaces this ring. It shares seedPixels and usedPixels, so any
        // cells it pushes stay queued for the caller's loop.
        pixelBoundary = _TraceCatchmentOuterPixelEdgeRing(seedPixels, usedPixels, catchmentIndx_IndexOneBased);
      }

      // Corner cells met on an accepted ring are pushed only if no trace has used them yet.
      foreach (Pixel islandPixel in islandList)
      {
        int keyIsland = islandPixel.ix + islandPixel.iy * m_nx;
        if (!usedPixels.Contains(keyIsland)) //not found before
        {
          seedPixels.Push(islandPixel);
        }
      }
      return pixelBoundary;
    }

    /// <summary>
    /// Overwrites the label of every key in the set with toId cast to short. The keys are used as
    /// array indices without a range check.
    /// </summary>
    public void ChangeID(Hashtable catchmentPixelsHash, int toId)
    {
      foreach (object pixelKey in catchmentPixelsHash.Keys)
      {
        int idx = (int)pixelKey;
        this.SetCatchmentNumber((short)toId, idx);
      }
    }

    /// <summary>
    /// Breadth-first relabel from the seed. Each dequeued cell gets toID, and its 8-neighbors
    /// labelled fromID are queued. The seed is relabelled whatever its current label, and foundPix
    /// stops cells from being queued twice even when toID equals fromID.
    /// </summary>
    public void ChangeID_bySearchFromSeed(Pixel seedPixel, int fromID, int toID)
    {
      Hashtable foundPix = new Hashtable();

      List<int> pixQ = new List<int>();

      int keySeed = seedPixel.ix + seedPixel.iy * m_nx;
      pixQ.Add(keySeed);
      while (pixQ.Count > 0)
      {
        List<int> nextPixQ = new List<int>();

        foreach (int pixKey in pixQ)
        {
          int ix = pixKey % m_nx;
          int iy = pixKey / m_nx;

          // Labels are written as cells are dequeued, one level at a time. Queued cells still hold
          // fromID until their level is processed.
          SetCatchmentNumber((short)toID, ix, iy);   

          foreach (DirectionRaster.directionEnum direction in DirectionRaster.EightCompassDirections)
          {
            int ixNeighbor, iyNeighbor;
            DirectionRaster.GoInDirection(ix, iy, direction, out ixNeighbor, out iyNeighbor);
            int keyNeighbor = ixNeighbor + iyNeighbor * m_nx;

            if (IsInside(ixNeighbor, iyNeighbor) && !foundPix.Contains(keyNeighbor))
            {
              if (GetCatchmentNumber(keyNeighbor) == fromID)
              {
                nextPixQ.Add(keyNeighbor);
              }

              foundPix.Add(keyNeighbor, null);
            }
          }
        }
        pixQ = nextPixQ;
      }

      // I need a breath-first search, since a boundary may be marked somewhere....
    }


    /// <summary>
    /// Test 
    /// </summary>
    /// <param name="ix"></param>
    /// <param name="iy"></param>
    /// <param name="catchmentNo"></param>
    /// <param name="diagonalPixel"></param>
    private void OneStepAlongCatchmentBoundaryAntiClockwise(ref int ix, ref int iy, ref DirectionRaster.directionEnum direc, int catchmentNo, out Pixel diagonalPixel)
    {
      diagonalPixel = null;
      bool firstCall = true;
      bool boundaryFound = false;
      int ixNextSearch, iyNextSearch;
      int ix2, iy2;
      // The switch cases below expect TurnLeft to give WEST for NORTH, SOUTH for WEST, EAST for
      // SOUTH and NORTH for EAST. Each start direction is then rotated clockwise through the other
      // two candidates.
      DirectionRaster.directionEnum initialSearchDir = DirectionRaster.TurnLeft(direc);
      switch (direc)
      {
        case DirectionRaster.directionEnum.NORTH:
          int counter1 = 1;
          while (!boundaryFound && counter1 <= 3)
          {
            switch (initialSearchDir)
            {
              case DirectionRaster.directionEnum.WEST:
                // Left turn: stay on the same cell and test its north neighbor. If that neighbor
                // is outside, the new edge runs west along this cell's north side.
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NONE, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ixNextSearch, iyNextSearch, DirectionRaster.directionEnum.NORTH, out ix2, out iy2);
                break;
              case DirectionRaster.directionEnum.NORTH:
                // Straight on: move to the north cell and test its east neighbor, which is the
                // current cell's north-east cell.
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NORTH, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ixNextSearch, iyNextSearch, DirectionRaster.directionEnum.EAST, out ix2, out iy2);
                break;
              case DirectionRaster.directionEnum.EAST:
                // Right turn: move to the north-east cell and test the cell south of it. That cell
                // is the current east neighbor, already outside for a NORTH edge, so this
                // candidate is accepted whenever it is reached.
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NORTHEAST, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ixNextSearch, iyNextSearch, DirectionRaster.directionEnum.SOUTH, out ix2, out iy2);
                break;

              default:
                throw new Exception("Application programmer error.\nUnexpected direction found\nCode=1");
            }

            // Off-grid cells count as outside, so the walk also follows the grid edge.
            boundaryFound = !IsInside(ix2, iy2) || (GetCatchmentNumber(ix2, iy2) != catchmentNo);

            if (boundaryFound)
            {
              // Only on a left turn are both the north and east neighbors outside. A same-labelled
              // north-east cell then touches the region at a corner only, so it is handed back for
              // a separate trace.
              if (firstCall)
              {
                int ixNeighbor1, iyNeighbor1;
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NORTHEAST, out ixNeighbor1, out iyNeighbor1);

                if (IsInside(ixNeighbor1, iyNeighbor1) && GetCatchmentNumber(ixNeighbor1, iyNeighbor1) == catchmentNo)
                {
                  diagonalPixel = new Pixel(ixNeighbor1, iyNeighbor1); //return the diagonal point with the same id, we need to revisit this later
                }
              }

              // The accepted candidate becomes the new current edge through the ref parameters.
              ix = ixNextSearch;
              iy = iyNextSearch;
              direc = initialSearchDir;
              return;
            }

            initialSearchDir = DirectionRaster.GetNextOfTheFourCompassDirectionsClockwice(initialSearchDir);
            firstCall = false;
            counter1++;
          }
          // Reached only when no candidate was accepted. For a valid boundary edge this cannot
          // occur, because the right-turn test checks a cell that is already outside.
          if (!boundaryFound)
          {
            throw new Exception("Application programmer error. No catchment neighbor found\nCode=1");
          }
          break;
        // The same scheme turned a quarter turn: a WEST edge lies on the north side of the cell.
        // The candidates are SOUTH (same cell, test the west neighbor), WEST (west cell, test its
        // north neighbor) and NORTH (north-west cell, test its east neighbor, which is the current
        // north neighbor).
        case DirectionRaster.directionEnum.WEST:
          int counter2 = 1;
          while (!boundaryFound && counter2 <= 3)
          {
            switch (initialSearchDir)
            {
              case DirectionRaster.directionEnum.SOUTH:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NONE, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ixNextSearch, iyNextSearch, DirectionRaster.directionEnum.WEST, out ix2, out iy2);
                break;
              case DirectionRaster.directionEnum.WEST:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.WEST, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ixNextSearch, iyNextSearch, DirectionRaster.directionEnum.NORTH, out ix2, out iy2);
                break;
              case DirectionRaster.directionEnum.NORTH:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NORTHWEST, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ixNextSearch, iyNextSearch, DirectionRaster.directionEnum.EAST, out ix2, out iy2);
                break;
              default:
                throw new Exception("Application programmer error.\nUnexpected direction found. Code=2");
            }

            boundaryFound = !IsInside(ix2, iy2) || (GetCatchmentNumber(ix2, iy2) != catchmentNo);

            if (boundaryFound)
            {
              if (firstCall)
              {
                int ixNeighbor2, iyNeighbor2;
                // The corner check uses the north-west cell, between the outside north and west
                // neighbors.
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NORTHWEST, out ixNeighbor2, out iyNeighbor2);

                if (IsInside(ixNeighbor2, iyNeighbor2) && (GetCatchmentNumber(ixNeighbor2, iyNeighbor2) == catchmentNo))
                {
                  diagonalPixel = new Pixel(ixNeighbor2, iyNeighbor2);  //return the diagonal point with the same id, we need to revisit this later
                }
              }

              ix = ixNextSearch;
              iy = iyNextSearch;
              direc = initialSearchDir;
              return;
            }

            initialSearchDir = DirectionRaster.GetNextOfTheFourCompassDirectionsClockwice(initialSearchDir);
            firstCall = false;
            counter2++;
          } //Find reftning to search
          if (!boundaryFound)
          {
            throw new Exception("Application programmer error. No catchment neighbor found\nCode=2");
          }
          break;
        // A SOUTH edge lies on the cell's west side. The candidates are EAST (same cell, test the
        // south neighbor), SOUTH (south cell, test its west neighbor) and WEST (south-west cell,
        // test its north neighbor, which is the current west neighbor).
        case DirectionRaster.directionEnum.SOUTH:
          int counter3 = 1;
          while (!boundaryFound && counter3 <= 3)
          {
            switch (initialSearchDir)
            {
              case DirectionRaster.directionEnum.EAST:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NONE, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ixNextSearch, iyNextSearch, DirectionRaster.directionEnum.SOUTH, out ix2, out iy2);
                break;
              case DirectionRaster.directionEnum.SOUTH:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.SOUTH, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ixNextSearch, iyNextSearch, DirectionRaster.directionEnum.WEST, out ix2, out iy2);
                break;
              case DirectionRaster.directionEnum.WEST:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.SOUTHWEST, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ixNextSearch, iyNextSearch, DirectionRaster.directionEnum.NORTH, out ix2, out iy2);
                break;
              default:
                throw new Exception("Application programmer error.\nUnexpected direction found\nCode=3");
            }

            boundaryFound = !IsInside(ix2, iy2) || (GetCatchmentNumber(ix2, iy2) != catchmentNo);

            if (boundaryFound)
            {
              if (firstCall)
              {
                int ixNeighbor3, iyNeighbor3;
                // The corner check uses the south-west cell, between the outside west and south
                // neighbors.
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.SOUTHWEST, out ixNeighbor3, out iyNeighbor3);

                if (IsInside(ixNeighbor3, iyNeighbor3) && (GetCatchmentNumber(ixNeighbor3, iyNeighbor3) == catchmentNo))
                {
                  diagonalPixel = new Pixel(ixNeighbor3, iyNeighbor3);    //return the diagonal point with the same id, we need to revisit this later
                }
              }

              ix = ixNextSearch;
              iy = iyNextSearch;
              direc = initialSearchDir;
              return;
            }

            initialSearchDir = DirectionRaster.GetNextOfTheFourCompassDirectionsClockwice(initialSearchDir);
            firstCall = false;
            counter3++;
          } //Find reftning to search

          if (!boundaryFound)
          {
            throw new Exception("Application programmer error. No catchment neighbor found\nCode=3");
          }
          break;
        // An EAST edge lies on the cell's south side. The candidates are NORTH (same cell, test
        // the east neighbor), EAST (east cell, test its south neighbor) and SOUTH (south-east
        // cell, test its west neighbor, which is the current south neighbor).
        case DirectionRaster.directionEnum.EAST:
          int counter4 = 1;
          while (!boundaryFound && counter4 <= 3)
          {
            switch (initialSearchDir)
            {
              case DirectionRaster.directionEnum.NORTH:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NONE, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ixNextSearch, iyNextSearch, DirectionRaster.directionEnum.EAST, out ix2, out iy2);
                break;
              case DirectionRaster.directionEnum.EAST:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.EAST, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ixNextSearch, iyNextSearch, DirectionRaster.directionEnum.SOUTH, out ix2, out iy2);
                break;
              case DirectionRaster.directionEnum.SOUTH:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.SOUTHEAST, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ixNextSearch, iyNextSearch, DirectionRaster.directionEnum.WEST, out ix2, out iy2);
                break;
              default:
                throw new Exception("Application programmer error.\nUnexpected direction found\nCode=4");
            }

            boundaryFound = !IsInside(ix2, iy2) || (GetCatchmentNumber(ix2, iy2) != catchmentNo);

            if (boundaryFound)
            {
              if (firstCall)
              {
                int ixNeighbor4, iyNeighbor4;
                // The corner check uses the south-east cell, between the outside south and east
                // neighbors.
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.SOUTHEAST, out ixNeighbor4, out iyNeighbor4);

                if (IsInside(ixNeighbor4, iyNeighbor4) && (GetCatchmentNumber(ixNeighbor4, iyNeighbor4) == catchmentNo))
                {
                  diagonalPixel = new Pixel(ixNeighbor4, iyNeighbor4);  //return the diagonal point with the same id, we need to revisit this later
                }
              }

              ix = ixNextSearch;
              iy = iyNextSearch;
              direc = initialSearchDir;
              return;
            }

            initialSearchDir = DirectionRaster.GetNextOfTheFourCompassDirectionsClockwice(initialSearchDir);
            firstCall = false;
            counter4++;
          } //Find reftning to search

          if (!boundaryFound)
          {
            throw new Exception("Application programmer error. No catchment neighbor found\nCode=4");
          }
          break;
        default:
          throw new Exception("Application programmer error. Unexpected search direction.");
      }
    }


    /// <summary>
    /// Labels the seed, then level by level every unlabelled cell that DoesNeighborPointsToMe
    /// reports for an already labelled cell, so the label spreads out from localMin. Returns false
    /// without labelling anything when the seed is off the grid or its direction is NONE; otherwise
    /// returns true.
    /// </summary>
    public bool MarkCatchmentPixels(Pixel localMin, int catchmentNo)
    {
      int ixSeed = localMin.ix;
      int iySeed = localMin.iy;

      // A narrowing cast, so catchmentNo must fit in a short.
      short catchmentNumber = (short)catchmentNo;

      if (!IsInside(ixSeed, iySeed))
      {
        return false;
      }
      DirectionRaster.directionEnum directionSeed = m_DirectionRaster.GetDirection(ixSeed, iySeed);
      if (directionSeed == DirectionRaster.directionEnum.NONE)
      {
        return false;
      }

      // Keyed by cell key, so a cell reached from two labelled cells in the same level is queued
      // once.
      Hashtable pixQ = new Hashtable();

      int key = ixSeed + iySeed * m_nx;
      pixQ.Add(key, localMin);

      while (pixQ.Values.Count > 0)
      {
        Hashtable nextPixQ = new Hashtable();

        foreach (DictionaryEntry hashEntry in pixQ)
        {
          int pixKey = (int)hashEntry.Key;
          int ix = (hashEntry.Value as Pixel).ix;
          int iy = (hashEntry.Value as Pixel).iy;

          SetCatchmentNumber(catchmentNumber, ix, iy);   

          foreach (DirectionRaster.directionEnum direction in DirectionRaster.EightCompassDirections)
          {
            int ixNeighbor, iyNeighbor;
            bool neighborBelongsToCurrent = m_DirectionRaster.DoesNeighborPointsToMe(ix, iy, direction, out ixNeighbor, out iyNeighbor);

            if (neighborBelongsToCurrent)
            {
              int keyNeighbor = ixNeighbor + iyNeighbor * m_nx;
              // Cells that already carry a label are skipped, whether they were labelled in an
              // earlier level or belong to another catchment. Because dequeued cells are labelled,
              // this also ends the search on cycles.
              if (!nextPixQ.Contains(keyNeighbor) && GetCatchmentNumber(ixNeighbor,iyNeighbor) == -1)
              {
                nextPixQ.Add(keyNeighbor, new Pixel(ixNeighbor, iyNeighbor));
              }
            }
          }
        }
        pixQ = nextPixQ;
      }
      return true;
    }

    /// <summary>
    /// Traces rings where the region of interiorPixel meets the region of exteriorPixel; the two
    /// cells must be neighbors. Start cells are popped until the stack is empty. A ring is kept
    /// only if it is anticlockwise and not identical to one already kept, and a failed trace
    /// returns null and is skipped.
    /// </summary>
    public List<PixelEdgeRing> TraceCatchmentInnerRings(Pixel interiorPixel, Pixel exteriorPixel)
    {
      List<PixelEdgeRing> edgeRings = new List<PixelEdgeRing>();

      Hashtable usedPixelsHashTable = new Hashtable();

      // Makes the pair share a side first, because the tracer looks only at the four compass
      // neighbors of the start cell for the exterior label.
      GetAjustedPositionOfInnerRingTrace(ref interiorPixel, ref exteriorPixel);
     
      Stack<Pixel> pixelSeedQueue = new Stack<Pixel>();
      pixelSeedQueue.Push(interiorPixel);

      // The exterior id is read after the adjustment, because exteriorPixel may have been
      // replaced.
      int exteriorCatchmentId = this.GetCatchmentNumber(exteriorPixel);

      while (pixelSeedQueue.Count > 0)
      {
        PixelEdgeRing edgeRing=_TraceCatchmentInnerring(pixelSeedQueue, usedPixelsHashTable, exteriorCatchmentId);

        if (edgeRing != null)
        {

          bool ringIsNew = true;
          foreach (PixelEdgeRing oldRing in edgeRings)
          {
            // AreRingsIdentical receives this raster along with both rings. Duplicates arise when
            // several start cells lead around the same border.
            if (PixelEdgeRing.AreRingsIdentical(this,edgeRing,oldRing))
            {
              ringIsNew = false;
              break;
            }
          }
          if (ringIsNew && edgeRing!=null && edgeRing.IsRingAntiClockWise())
          {
            edgeRings.Add(edgeRing);
          }
        }
      }


      return edgeRings;
    }

    /// <summary>
    /// Orthogonal pairs are returned unchanged. For a diagonal pair, first the interior cell is
    /// moved to its neighbor one step clockwise, then anticlockwise, of the diagonal, whichever
    /// shares the interior label. Otherwise that clockwise neighbor becomes the new exterior cell.
    /// For example, with the exterior to the north-east and the rotated direction EAST, moving the
    /// interior east leaves the exterior directly north of it.
    /// </summary>
    public void GetAjustedPositionOfInnerRingTrace(ref Pixel interiorPixel, ref Pixel exteriorPixel)
    {
      DirectionRaster.directionEnum directionInteriorExterior = DirectionRaster.GetDirection(interiorPixel, exteriorPixel);
      switch (directionInteriorExterior)
      {
        case DirectionRaster.directionEnum.EAST:
        case DirectionRaster.directionEnum.NORTH:
        case DirectionRaster.directionEnum.WEST:
        case DirectionRaster.directionEnum.SOUTH:
          return; //nothing to change
        case DirectionRaster.directionEnum.NORTHEAST:
        case DirectionRaster.directionEnum.NORTHWEST:
        case DirectionRaster.directionEnum.SOUTHWEST:
        case DirectionRaster.directionEnum.SOUTHEAST:
          DirectionRaster.directionEnum dir90Plus = DirectionRaster.GetNextOfTheEightCompassDirectionsClockwice(directionInteriorExterior);
          DirectionRaster.directionEnum dir90Min = DirectionRaster.GetNextOfTheEightCompassDirectionsAntiClockwice(directionInteriorExterior);

          if (GetNeighborPixelCatchmentNumber(interiorPixel, dir90Plus) == GetCatchmentNumber(interiorPixel))
          {
            interiorPixel = DirectionRaster.GoInDirection(interiorPixel, dir90Plus);
            return;
          }
          if (GetNeighborPixelCatchmentNumber(interiorPixel, dir90Min) == GetCatchmentNumber(interiorPixel))
          {
            interiorPixel = DirectionRaster.GoInDirection(interiorPixel, dir90Min);
            return;
          }
          // Reached only when neither rotated neighbor shares the interior label, so this test
          // holds and the clockwise neighbor becomes the exterior cell.
          if (GetNeighborPixelCatchmentNumber(interiorPixel, dir90Plus) != GetCatchmentNumber(interiorPixel))
          {
            exteriorPixel = DirectionRaster.GoInDirection(interiorPixel, dir90Plus);
            return;
          }
          if (GetNeighborPixelCatchmentNumber(interiorPixel, dir90Min) != GetCatchmentNumber(interiorPixel))
          {
            exteriorPixel = DirectionRaster.GoInDirection(interiorPixel, dir90Min);
            return;
          }
          break;
        default:
          throw new Exception("Unexpected direction found");
      }
      throw new Exception("Unexpected exterior/interior pixel location found");
    }

    /// <summary>
    /// Pops a start cell and finds the first of its four compass neighbors labelled
    /// exteriorCatchmentId. It sets the start edge on that side, then steps anticlockwise until the
    /// edge connects back to the first one. It returns null if a step fails, stops at a cell where
    /// IsAtBoundary holds, or yields an outer id of -1, so only rings closed within the grid come
    /// back.
    /// </summary>
    public PixelEdgeRing _TraceCatchmentInnerring(Stack<Pixel> seedPixels, Hashtable usedPixels, int exteriorCatchmentId)
    {
      Pixel seedPixel = seedPixels.Pop();
      int ix = seedPixel.ix;
      int iy = seedPixel.iy;
      DirectionRaster.directionEnum direc = DirectionRaster.directionEnum.UNDEFINED;
      // The order of FourCompassDirections decides which exterior neighbor is used when several
      // touch the start cell.
      foreach (DirectionRaster.directionEnum firstDirection in DirectionRaster.FourCompassDirections)
      {
        int neighborCatchmentID = GetNeighborPixelCatchmentNumber(seedPixel, firstDirection);
        if (neighborCatchmentID == exteriorCatchmentId)
        {
          // TurnLeft maps a neighbor direction to the edge on that side. For example, EAST gives
          // NORTH, the edge on the cell's east side, whose outer cell is the east neighbor.
          direc = DirectionRaster.TurnLeft(firstDirection); //anti clock wise
          break;
        }
      }
      // No neighbor carries the exterior label, so the start cell does not touch the exterior
      // region and no edge can be chosen.
      if (direc==DirectionRaster.directionEnum.UNDEFINED)
      {
        throw new Exception("Can't find outlet direction");
      }

      PixelEdgeRing pixelInnerring=new PixelEdgeRing();

      int keyInitial = ix + iy * m_nx;
      if (!usedPixels.Contains(keyInitial)) //not found before
      {
        usedPixels.Add(keyInitial, null);
      }

      List<Pixel> islandList = new List<Pixel>();
 

      bool didCloseLoop = false;
      while (!didCloseLoop)
      {
        Pixel diagonalPixel;

        // A false result ends the trace with null. Corner cells gathered so far are then dropped,
        // not pushed.
        bool boundaryIsFound = OneStepAlongInteriorBoundaryAntiClockwise(ref ix, ref iy, ref direc, exteriorCatchmentId, out diagonalPixel);

        if (!boundaryIsFound)
        {
          return null;
        }

        var pixelEdge = new PixelEdge(new Pixel(ix, iy), direc);

        int innerId = -1;
        int outerId = -1;
        this.GetInnerOuterIdOfPixelEdge(pixelEdge, out innerId, out outerId);

        // An outer id of -1 means an off-grid or unlabelled neighbor, so the edge does not
        // separate two labelled regions and the ring is abandoned.
        if (outerId == -1)//not closed ring
        {
          return null;
        }

        pixelInnerring.AddPixelEdge(pixelEdge, innerId, outerId);


        int key1 = ix + iy * m_nx;
        if (!usedPixels.Contains(key1)) //not found before
        {
          usedPixels.Add(key1, null);
        }

        if (diagonalPixel != null)
        {
          islandList.Add(diagonalPixel);
        }

        didCloseLoop = PixelEdge.IsEdgesConnected(pixelEdge, pixelInnerring.GetFirstPixelEdge());
      }


      //Detect islands

      foreach (Pixel islandPixel in islandList)
      {
        // Corner cells are pushed for later traces only after the ring closes, and only if no
        // trace has used them yet.
        int keyIsland = islandPixel.ix + islandPixel.iy * m_nx;
        if (!usedPixels.Contains(keyIsland)) //not found before
        {
          seedPixels.Push(islandPixel);
        }
      }
    
      return pixelInnerring;
    }


    /// <summary>
    /// Get inner and outer id for both closed and islands pixelEdges
    /// </summary>
    /// <param name="edge"></param>
    /// <param name="innerId"></param>
    /// <param name="outerId"></param>
    public void GetInnerOuterIdOfPixelEdge(PixelEdge edge, out int innerId, out int outerId)
    {
      // The inner id is the edge cell's label. The outer id is the label of the neighbor on the
      // edge's side: NORTH reads east, SOUTH reads west, EAST reads south and WEST reads north.
      // This matches travel with the cell on the left. Off-grid neighbors give -1, and any other
      // direction throws.
      innerId = GetCatchmentNumber(edge.Pixel);
      switch (edge.EdgeDirection)
      {
        case DirectionRaster.directionEnum.NORTH:
          Pixel pixelEast = DirectionRaster.GoInDirection(edge.Pixel, DirectionRaster.directionEnum.EAST);
          outerId = GetCatchmentNumber(pixelEast);
          break;
        case DirectionRaster.directionEnum.SOUTH:
          Pixel pixelWest = DirectionRaster.GoInDirection(edge.Pixel, DirectionRaster.directionEnum.WEST);
          outerId = GetCatchmentNumber(pixelWest);
          break;
        case DirectionRaster.directionEnum.EAST:
          Pixel pixelSouth = DirectionRaster.GoInDirection(edge.Pixel, DirectionRaster.directionEnum.SOUTH);
          outerId = GetCatchmentNumber(pixelSouth);
          break;
        case DirectionRaster.directionEnum.WEST:
          Pixel pixelNorth = DirectionRaster.GoInDirection(edge.Pixel, DirectionRaster.directionEnum.NORTH);
          outerId = GetCatchmentNumber(pixelNorth);
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Interior counterpart of the outer step, with the same edge layout and the same order of
    /// left, straight and right. A candidate is accepted when its cell is not labelled
    /// exteriorCatchmentId and the cell across its edge is. Returns false, leaving the ref values
    /// unchanged, when no candidate fits or when the new cell is one for which IsAtBoundary holds.
    /// </summary>
    public bool OneStepAlongInteriorBoundaryAntiClockwise(ref int ix, ref int iy, ref DirectionRaster.directionEnum direc, int exteriorCatchmentId, out Pixel diagonalPixel)
    {
      diagonalPixel = null;
      bool firstCall = true;
      bool boundaryFound = false;
      int ixNextSearch, iyNextSearch;
      DirectionRaster.directionEnum initialSearchDir = DirectionRaster.TurnLeft(direc);
      int ix2, iy2;


      switch (direc)
      {
        #region NORTH
        case DirectionRaster.directionEnum.NORTH:
          for (int counter1 = 1; !boundaryFound && counter1 <= 3; counter1++)
          {
            switch (initialSearchDir)
            {
              case DirectionRaster.directionEnum.WEST:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NONE, out ixNextSearch, out iyNextSearch);
                // Unlike the outer step, both cells are located from the current cell directly.
                // For the left turn the next cell is the current one and the tested cell is its
                // north neighbor.
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NORTH, out ix2, out iy2);
                break;
              case DirectionRaster.directionEnum.NORTH:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NORTH, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NORTHEAST, out ix2, out iy2);
                break;
              case DirectionRaster.directionEnum.EAST:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NORTHEAST, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.EAST, out ix2, out iy2);
                break;
              default:
                throw new Exception("Application programmer error.\nUnexpected direction found\nCode=1");
            }

            // For the NORTH left turn this reads as: current cell not exterior and north neighbor
            // exterior. Off-grid cells read as -1, so a non-negative exterior id never matches an
            // off-grid cell.
            boundaryFound = (GetCatchmentNumber(ixNextSearch, iyNextSearch) != exteriorCatchmentId &&
                              GetCatchmentNumber(ix2, iy2) == exteriorCatchmentId);

            if (boundaryFound)
            {
              // Stopping at cells where IsAtBoundary holds means a ring that would run along the
              // grid edge is abandoned.
              if (IsAtBoundary(ixNextSearch, iyNextSearch))
              {
                return false;//cant continue since we hit the boundary
              }

              if (firstCall)
              {
                int ixNeighbor1, iyNeighbor1;
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NORTHEAST, out ixNeighbor1, out iyNeighbor1);

                // The north-east cell is reported when its label differs from the exterior north
                // cell just found. This is the reverse of the outer step's test for the same
                // label.
                if (IsInside(ixNeighbor1, iyNeighbor1) && GetCatchmentNumber(ixNeighbor1, iyNeighbor1) != GetCatchmentNumber(ix2, iy2))
                {
                  diagonalPixel = new Pixel(ixNeighbor1, iyNeighbor1); //return the diagonal point with the same id, we need to revisit this later
                }
              }

              ix = ixNextSearch;
              iy = iyNextSearch;             
              direc = initialSearchDir;
              return true;
            }
            initialSearchDir = DirectionRaster.GetNextOfTheFourCompassDirectionsClockwice(initialSearchDir);
            firstCall = false;
          }
          // None of the three candidates matched, so the caller gives up this ring.
          if (!boundaryFound)
          {
            return false;
          }
          break;
        #endregion
        case DirectionRaster.directionEnum.WEST:

          // A WEST edge lies on the north side of the cell. The candidates test the west neighbor
          // from the same cell, the north-west cell from the west cell, and the north neighbor
          // from the north-west cell.
          for (int counter2 = 1; !boundaryFound && counter2 <= 3; counter2++)
          {
            switch (initialSearchDir)
            {
              case DirectionRaster.directionEnum.SOUTH:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NONE, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.WEST, out ix2, out iy2);
                break;
              case DirectionRaster.directionEnum.WEST:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.WEST, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NORTHWEST, out ix2, out iy2);
                break;
              case DirectionRaster.directionEnum.NORTH:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NORTHWEST, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NORTH, out ix2, out iy2);
                break;
              default:
                throw new Exception("Application programmer error.\nUnexpected direction found. Code=2");
            }

            boundaryFound = (GetCatchmentNumber(ixNextSearch, iyNextSearch) != exteriorCatchmentId &&
                              GetCatchmentNumber(ix2, iy2) == exteriorCatchmentId);

            if (boundaryFound)
            {
              if (IsAtBoundary(ixNextSearch, iyNextSearch))
              {
                return false;//cant continue since we hit the boundary
              }

              if (firstCall)
              {
                int ixNeighbor2, iyNeighbor2;
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NORTHWEST, out ixNeighbor2, out iyNeighbor2);

                if (IsInside(ixNeighbor2, iyNeighbor2) && (GetCatchmentNumber(ixNeighbor2, iyNeighbor2) != GetCatchmentNumber(ix2, iy2)))
                {
                  diagonalPixel = new Pixel(ixNeighbor2, iyNeighbor2);  //return the diagonal point with the same id, we need to revisit this later
                }
              }

              ix = ixNextSearch;
              iy = iyNextSearch;
              direc = initialSearchDir;
              return true;
            }
            initialSearchDir = DirectionRaster.GetNextOfTheFourCompassDirectionsClockwice(initialSearchDir);
            firstCall = false;
          }

          if (!boundaryFound)
          {
            return false;
          }
          break;
        case DirectionRaster.directionEnum.SOUTH:
          // A SOUTH edge lies on the west side of the cell. The candidates test the south neighbor
          // from the same cell, the south-west cell from the south cell, and the west neighbor
          // from the south-west cell.
          for (int counter3 = 1; !boundaryFound && counter3 <= 3; counter3++)
          //Find refning to search
          {
            switch (initialSearchDir)
            {
              case DirectionRaster.directionEnum.EAST:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NONE, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.SOUTH, out ix2, out iy2);
                break;
              case DirectionRaster.directionEnum.SOUTH:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.SOUTH, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.SOUTHWEST, out ix2, out iy2);
                break;
              case DirectionRaster.directionEnum.WEST:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.SOUTHWEST, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.WEST, out ix2, out iy2);
                break;
              default:
                throw new Exception("Application programmer error.\nUnexpected direction found\nCode=3");
            }

            boundaryFound = (GetCatchmentNumber(ixNextSearch, iyNextSearch) != exteriorCatchmentId &&
                              GetCatchmentNumber(ix2, iy2) == exteriorCatchmentId);
            if (boundaryFound)
            {
              if (IsAtBoundary(ixNextSearch, iyNextSearch))
              {
                return false;//cant continue since we hit the boundary
              }

              if (firstCall)
              {
                int ixNeighbor3, iyNeighbor3;
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.SOUTHWEST, out ixNeighbor3, out iyNeighbor3);

                if (IsInside(ixNeighbor3, iyNeighbor3) && (GetCatchmentNumber(ixNeighbor3, iyNeighbor3) != GetCatchmentNumber(ix2, iy2)))
                {
                  diagonalPixel = new Pixel(ixNeighbor3, iyNeighbor3); //return the diagonal point with the same id, we need to revisit this later
                }
              }

              ix = ixNextSearch;
              iy = iyNextSearch;
              direc = initialSearchDir;
              return true;
            }
            initialSearchDir = DirectionRaster.GetNextOfTheFourCompassDirectionsClockwice(initialSearchDir);
            firstCall = false;
          } //Find refning to search

          if (!boundaryFound)
          {
            return false;
          }

          break;
        #region EAST
        case DirectionRaster.directionEnum.EAST:
          // An EAST edge lies on the south side of the cell. The candidates test the east neighbor
          // from the same cell, the south-east cell from the east cell, and the south neighbor
          // from the south-east cell.
          for (int counter4 = 1; !boundaryFound && counter4 <= 3; counter4++)
          //Find refning to search
          {
            switch (initialSearchDir)
            {
              case DirectionRaster.directionEnum.NORTH:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.NONE, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.EAST, out ix2, out iy2);
                break;
              case DirectionRaster.directionEnum.EAST:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.EAST, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.SOUTHEAST, out ix2, out iy2);
                break;
              case DirectionRaster.directionEnum.SOUTH:
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.SOUTHEAST, out ixNextSearch, out iyNextSearch);
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.SOUTH, out ix2, out iy2);
                break;
              default:
                throw new Exception("Application programmer error.\nUnexpected direction found\nCode=4");
            }

            boundaryFound = (GetCatchmentNumber(ixNextSearch, iyNextSearch) != exteriorCatchmentId &&
                              GetCatchmentNumber(ix2, iy2) == exteriorCatchmentId);

            if (boundaryFound)
            {
              if (IsAtBoundary(ixNextSearch, iyNextSearch))
              {
                return false;//cant continue since we hit the boundary
              }

              if (firstCall)
              {
                int ixNeighbor4, iyNeighbor4;
                DirectionRaster.GoInDirection(ix, iy, DirectionRaster.directionEnum.SOUTHEAST, out ixNeighbor4, out iyNeighbor4);

                if (IsInside(ixNeighbor4, iyNeighbor4) && (GetCatchmentNumber(ixNeighbor4, iyNeighbor4) != GetCatchmentNumber(ix2, iy2)))
                {
                  diagonalPixel = new Pixel(ixNeighbor4, iyNeighbor4);  //return the diagonal point with the same id, we need to revisit this later
                }
              }

              ix = ixNextSearch;
              iy = iyNextSearch;             
              direc = initialSearchDir;              
              return true;
            }
            initialSearchDir = DirectionRaster.GetNextOfTheFourCompassDirectionsClockwice(initialSearchDir);
            firstCall = false;
          } //Find search

          if (!boundaryFound)
          {
            return false;
          }
          break;
        #endregion
        default:
          throw new Exception("Application programmer error. Unexpected search direction.");
      }
      return false;
    }
  }
}
