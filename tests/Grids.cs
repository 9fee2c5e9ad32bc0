/*
 * Builds the test rasters and the catchment model they are checked against. Grids are written as
 * rows from the top; Raster flips them into the bottom-row-first array the elevation raster takes,
 * with D as the no-data value. Model runs the example program's direction, catchment and spill
 * steps but sets no rain, and CatchmentAt and Cells look up catchments and pixels in the result.
 */
using System.Collections.Generic;
using LANNOLOR.GARNOVO.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANNOLOR.GARNOVO.Data.Tests
{
    /// <summary>
    /// The reference grids of JOBS.md, and the caller's join of the parts (its steps 1-5).
    /// </summary>
    internal static class Grids
    {
        internal const float D = -9999f;

        /// <summary>
        /// Two pits, height 1 in the left half and 2 in the right, inside a rim of 9 and split by
        /// higher middle columns.
        /// </summary>
        internal static readonly float[][] TwoBasin =
        {
            new float[] { 9, 9, 9, 9, 9, 9, 9, 9, 9, 9 },
            new float[] { 9, 5, 4, 4, 6, 7, 5, 5, 5, 9 },
            new float[] { 9, 4, 2, 3, 6, 7, 4, 3, 4, 9 },
            new float[] { 9, 4, 1, 3, 5, 6, 4, 2, 4, 9 },
            new float[] { 9, 4, 2, 3, 6, 7, 4, 3, 4, 9 },
            new float[] { 9, 5, 4, 4, 6, 7, 5, 5, 5, 9 },
            new float[] { 9, 9, 9, 9, 9, 9, 9, 9, 9, 9 },
        };

        /// <summary>
        /// A centre cell of -10 walled in by 20s, with a lower ring of 2 to 10 between that wall
        /// and the rim of 30.
        /// </summary>
        internal static readonly float[][] Moat =
        {
            new float[] { 30, 30, 30, 30, 30, 30, 30 },
            new float[] { 30, 4, 5, 6, 7, 8, 30 },
            new float[] { 30, 3, 20, 20, 20, 9, 30 },
            new float[] { 30, 2, 20, -10, 20, 10, 30 },
            new float[] { 30, 3, 20, 20, 20, 9, 30 },
            new float[] { 30, 4, 5, 6, 7, 8, 30 },
            new float[] { 30, 30, 30, 30, 30, 30, 30 },
        };

        /// <summary>
        /// No-data cells both inside the grid and along its right edge.
        /// </summary>
        internal static readonly float[][] Hole =
        {
            new float[] { 5, 5, 5, 5, D },
            new float[] { 5, D, 5, 5, D },
            new float[] { 5, D, D, 5, 5 },
            new float[] { 5, 5, 5, 5, 5 },
        };

        /// <summary>
        /// Rows are given from the top, as printed; the grid stores the bottom row first.
        /// </summary>
        internal static ElevationRaster Raster(float[][] rowsFromTop, double x0 = 0, double y0 = 0, double cell = 1)
        {
            // Every row is taken to be as long as the first.
            int ny = rowsFromTop.Length;
            int nx = rowsFromTop[0].Length;
            var heights = new float[nx * ny];
            for (int iy = 0; iy < ny; iy++)
            {
                for (int ix = 0; ix < nx; ix++)
                {
                    // Stored row iy comes from printed row ny - 1 - iy, so for the four-row Hole
                    // grid stored row 0 is its last printed row.
                    heights[ix + iy * nx] = rowsFromTop[ny - 1 - iy][ix];
                }
            }
            // The cell size serves as both dx and dy.
            return new ElevationRaster(new Point(x0, y0), nx, ny, cell, cell, 0, D, heights);
        }

        internal static ElevationRaster TwoBasinRaster()
        {
            // Cells are 10 by 10, so each covers 100 square units.
            return Raster(TwoBasin, 1000, 2000, 10);
        }

        internal static GarnovoModel Model(ElevationRaster dem)
        {
            // All catchments are marked before any spill, volume or outline is computed, and
            // AccRain is left unset.
            var model = new GarnovoModel(dem);
            model.DirectionRaster.SetStepestDescentDirections(dem.fArrar, dem.DelVal);
            model.DirectionRaster.PostProcessFlatArea();
            foreach (Pixel p in model.DirectionRaster.LocalMinPoints)
            {
                var c = new Catchment(p, model);
                model.CatchmentRaster.MarkCatchmentPixels(p, c.ID);
                model.Catchments.Add(c);
            }
            foreach (Catchment c in model.Catchments)
            {
                c.CatchmentPixelsHash = model.CatchmentRaster.GetCatchmentPixels(c.LocMin);
                float outletLevel;
                int spillToCatchmentID;
                Pixel outletPixel;
                model.CatchmentRaster.GetCathmentSpillProperties(c.CatchmentPixelsHash, out outletLevel, out spillToCatchmentID, out outletPixel);
                c.OutletLevel = outletLevel;
                c.SpillToCatchmentID = spillToCatchmentID;
                c.OutletPixel = outletPixel;
                c.SetAreaAndClearPixelCache(c.CatchmentPixelsHash.Count * dem.dx * dem.dy);
                c.MaxVolume = model.CatchmentRaster.GetVolumeBelowLevel(c.GetHashtablePixelsBelowSpillLevel(), c.OutletLevel);
                c.OuterPixelEdgeRings = model.CatchmentRaster.TraceCatchmentOuterPixelEdgeRings(c.LocMin);
            }
            return model;
        }

        internal static Catchment CatchmentAt(GarnovoModel model, int ix, int iy)
        {
            int id = model.CatchmentRaster.GetCatchmentNumber(ix, iy);
            // Find gives null if no catchment has the ID read at that cell.
            return model.Catchments.Find(c => c.ID == id);
        }

        internal static List<Pixel> Cells(ElevationRaster raster)
        {
            // Pixels are listed row by row from iy 0, the bottom row in stored order.
            var cells = new List<Pixel>();
            for (int iy = 0; iy < raster.ny; iy++)
            {
                for (int ix = 0; ix < raster.nx; ix++)
                {
                    cells.Add(new Pixel(ix, iy));
                }
            }
            return cells;
        }
    }
}
