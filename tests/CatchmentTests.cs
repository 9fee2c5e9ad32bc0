/*
 * Exercises the catchment pipeline end to end on small test grids. The grids come from the Grids
 * helpers, and a GarnovoModel is built over each one. First come steepest-descent flow directions
 * and local minima on the DirectionRaster, then catchment labelling on the CatchmentRaster. Later
 * tests check spill levels, volumes, outline polygons, merging of a catchment into its neighbour,
 * and water depths from accumulated rain. Each test builds its own model, so no state is shared
 * between tests.
 */
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.GARNOVO.Data;
using Xunit;

namespace LANNOLOR.GARNOVO.Data.Tests
{
    public class CatchmentTests
    {
        [Fact]
        public void FlowDirectionsAndLocalMinima()
        {
            var dem = Grids.TwoBasinRaster();
            var directions = new GarnovoModel(dem).DirectionRaster;
            var messages = new List<string>();
            // The handler is attached only for the first direction pass. A single collected
            // message therefore shows that each pass raises PreProcessEvent once, and that
            // detaching stops further messages.
            DirectionRaster.PreProcessHandler handler = e => messages.Add(e.ProgressBar_Message);
            directions.PreProcessEvent += handler;

            directions.SetStepestDescentDirections(dem.fArrar, dem.DelVal);
            directions.PreProcessEvent -= handler;
            directions.SetStepestDescentDirections(dem.fArrar, dem.DelVal);
            directions.PostProcessFlatArea();

            Assert.Single(messages);
            Assert.Equal(new[] { "(2, 3)", "(7, 3)" }, directions.LocalMinPoints.ConvertAll(p => p.ToString()));
            // Row index grows northward. EAST from (1,3) and SOUTH from (2,4) both step onto the
            // minimum (2,3). NORTHWEST from (3,2) means ix-1 and iy+1, which also lands on (2,3).
            Assert.Equal(DirectionRaster.directionEnum.EAST, directions.GetDirection(1, 3));
            Assert.Equal(DirectionRaster.directionEnum.SOUTH, directions.GetDirection(2, 4));
            Assert.Equal(DirectionRaster.directionEnum.NORTHWEST, directions.GetDirection(3, 2));
        }

        [Fact]
        public void EnclosedFlatGetsOneLocalMinimumAndAnEdgeFlatDrainsOut()
        {
            // A 3x3 plateau at 5 is ringed by 9s on every side, so water on the flat has no lower
            // neighbour.
            var rows = new float[5][];
            for (int r = 0; r < 5; r++)
            {
                rows[r] = (r == 0 || r == 4) ? new float[] { 9, 9, 9, 9, 9 } : new float[] { 9, 5, 5, 5, 9 };
            }
            var dem = Grids.Raster(rows);
            var directions = new GarnovoModel(dem).DirectionRaster;

            directions.SetStepestDescentDirections(dem.fArrar, dem.DelVal);
            directions.PostProcessFlatArea();

            // The enclosed flat collapses to exactly one local minimum, and every other cell, the
            // rim included, still gets a direction rather than NONE.
            Assert.Single(directions.LocalMinPoints);
            foreach (Pixel p in Grids.Cells(dem))
            {
                Assert.NotEqual(DirectionRaster.directionEnum.NONE, directions.GetDirection(p.ix, p.iy));
            }

            // The flat row of 5s touches the west edge at (0,1). It therefore has an exit, and no
            // local minimum may be created.
            dem = Grids.Raster(new[] { new float[] { 9, 9, 9, 9 }, new float[] { 5, 5, 5, 9 }, new float[] { 9, 9, 9, 9 } });
            directions = new GarnovoModel(dem).DirectionRaster;
            directions.SetStepestDescentDirections(dem.fArrar, dem.DelVal);
            directions.PostProcessFlatArea();

            Assert.Empty(directions.LocalMinPoints);
            Assert.Equal(DirectionRaster.directionEnum.WEST, directions.GetDirection(2, 1));
            Assert.Equal(DirectionRaster.directionEnum.WEST, directions.GetDirection(1, 1));
            // Following WEST from the edge cell gives ix -1. The flat drains off the grid instead
            // of stopping on it.
            Pixel next = DirectionRaster.GoInDirection(new Pixel(0, 1), directions.GetDirection(0, 1));
            Assert.Equal(-1, next.ix);
        }

        [Fact]
        public void CatchmentsAreMarkedAndRelabelled()
        {
            var model = Grids.Model(Grids.TwoBasinRaster());
            var raster = model.CatchmentRaster;
            Catchment a = Grids.CatchmentAt(model, 2, 3);
            Catchment b = Grids.CatchmentAt(model, 7, 3);

            Assert.Equal(2, model.Catchments.Count);
            // Each basin holds 35 cells: columns 0-4 for a and 5-9 for b, over all 7 rows, as the
            // loop below checks.
            Assert.Equal(35, a.CatchmentPixelsHash.Count);
            Assert.Equal(35, b.CatchmentPixelsHash.Count);
            foreach (Pixel p in Grids.Cells(model.ElevationRaster))
            {
                Assert.Equal(p.ix < 5 ? a.ID : b.ID, raster.GetCatchmentNumber(p));
            }
            // Marking from a seed outside the grid must fail rather than label anything.
            Assert.False(raster.MarkCatchmentPixels(new Pixel(-1, 3), 50));

            // The first call relabels by searching from a seed that still carries the old ID. The
            // second relabels a given pixel set directly.
            raster.ChangeID_bySearchFromSeed(a.LocMin, a.ID, 99);
            raster.ChangeID(b.CatchmentPixelsHash, 98);
            Assert.Equal(99, raster.GetCatchmentNumber(0, 0));
            Assert.Equal(98, raster.GetCatchmentNumber(9, 6));
            // Clearing an ID resets its cells to -1, the value a fresh CatchmentRaster holds
            // everywhere.
            raster.ClearCatchment(98);
            Assert.Equal(-1, raster.GetCatchmentNumber(9, 6));
            // The pixel search from a's local minimum still finds all 35 cells after a was
            // relabelled to 99.
            Assert.Equal(35, raster.GetCatchmentPixels(a.LocMin).Count);
        }

        [Fact]
        public void SpillAndVolume()
        {
            var model = Grids.Model(Grids.TwoBasinRaster());
            Catchment a = Grids.CatchmentAt(model, 2, 3);
            Catchment b = Grids.CatchmentAt(model, 7, 3);

            // Both basins share outlet level 6 and spill into each other.
            Assert.Equal(6, a.OutletLevel);
            Assert.Equal(b.ID, a.SpillToCatchmentID);
            // Area is 35 cells × 10 × 10 = 3500. RainCheckPoint is MaxVolume over Area: 3900 /
            // 3500 ≈ 1.114 for a, and 2800 / 3500 = 0.8 for b.
            Assert.Equal(3900, a.MaxVolume, 6);
            Assert.Equal(3500, a.Area, 6);
            Assert.Equal(1.114, a.RainCheckPoint, 3);
            Assert.Equal(6, b.OutletLevel);
            Assert.Equal(a.ID, b.SpillToCatchmentID);
            Assert.Equal(2800, b.MaxVolume, 6);
            Assert.Equal(0.8, b.RainCheckPoint, 6);
            // Seeded at (2,3) with level 3, only three cells of basin a lie below that level.
            Assert.Equal(3, model.CatchmentRaster.GetCatchmentPixelsBelowLevelBySeedAndLevel(2, 3, 3).Count);

            // b has both the smaller MaxVolume and the smaller RainCheckPoint, so after sorting it
            // comes first.
            model.Catchments.Sort();
            Assert.Same(b, model.Catchments[0]);
        }

        [Fact]
        public void CatchmentOnTheGridEdgeSpillsOutOfTheGrid()
        {
            // The minimum 1 sits in the centre, and its lowest neighbour, 2, lies on the east
            // edge.
            var model = Grids.Model(Grids.Raster(new[] { new float[] { 5, 5, 5 }, new float[] { 5, 1, 2 }, new float[] { 5, 5, 5 } }));
            Catchment c = Assert.Single(model.Catchments);

            // With the outlet on the grid edge there is no receiving catchment, so the spill
            // target is -1 and the outlet pixel is the edge cell at ix 2.
            Assert.Equal(-1, c.SpillToCatchmentID);
            Assert.Equal(2, c.OutletLevel);
            Assert.Equal(2, c.OutletPixel.ix);
            Assert.Equal(1, c.MaxVolume, 6);
        }

        [Fact]
        public void OutlinesArePolygonsWithHoles()
        {
            var model = Grids.Model(Grids.TwoBasinRaster());
            GarnovoPolygon polygon = Assert.Single(Grids.CatchmentAt(model, 2, 3).GetCatcmentGarnovoMultiPolygon().Polygons);
            List<Point> points = polygon.OuterRing.Points;

            // The ring is closed: its 25th point repeats the first.
            Assert.Equal(25, points.Count);
            Assert.Equal(points[0].X, points[24].X);
            Assert.Equal(points[0].Y, points[24].Y);
            // The outline spans x 1000-1050 and y 2000-2070. These are the outer cell edges of
            // columns 0-4 over all 7 rows, at a 10-unit cell size.
            Assert.Equal(1000, points.Min(p => p.X));
            Assert.Equal(1050, points.Max(p => p.X));
            Assert.Equal(2000, points.Min(p => p.Y));
            Assert.Equal(2070, points.Max(p => p.Y));
            Assert.Empty(polygon.InnerRings);

            var moat = Grids.Model(Grids.Raster(Grids.Moat));
            // In the moat grid the catchment surrounds an inner area that is not part of it. The
            // outline must carry that area as one inner ring.
            GarnovoPolygon withHole = Assert.Single(Grids.CatchmentAt(moat, 1, 3).GetCatcmentGarnovoMultiPolygon().Polygons);
            List<Point> hole = Assert.Single(withHole.InnerRings).Points;

            Assert.Equal(13, hole.Count);
            Assert.Equal(2, hole.Min(p => p.X));
            Assert.Equal(5, hole.Max(p => p.X));
            Assert.Equal(2, hole.Min(p => p.Y));
            Assert.Equal(5, hole.Max(p => p.Y));
        }

        [Fact]
        public void MergeOfACatchmentThatSpillsIntoItsNeighbour()
        {
            var model = Grids.Model(Grids.TwoBasinRaster());
            var raster = model.CatchmentRaster;
            Catchment a = Grids.CatchmentAt(model, 2, 3);
            Catchment b = Grids.CatchmentAt(model, 7, 3);
            Assert.False(PixelEdgeRing.AreRingsIdentical(raster, a.OuterPixelEdgeRings[0], b.OuterPixelEdgeRings[0]));

            // b's cells are relabelled to a's ID before the rings are combined. The combined ring
            // can then be compared with a ring traced afresh from a's minimum on the updated
            // raster.
            raster.ChangeID(b.CatchmentPixelsHash, a.ID);
            PixelEdgeRing merged = Assert.Single(Catchment.CombineCatchmentOuterRings(model, b, a));
            a.CatchmentPixelsHash = Catchment.MergeCatchmentPixelsHashTables(b, a);
            a.FilledLocalDepressions.Add(new LocalDepression(b.ID, b.OutletLevel, b.MaxVolume));
            // Two filled depressions are recorded: b at level 6 and an extra one at level 7
            // holding 500.
            a.FilledLocalDepressions.Add(new LocalDepression(99, 7, 500));

            Assert.Equal(35, raster.ConvertPixelEdgeRingToLinearRing(merged).Points.Count);
            Assert.True(merged.IsRingAntiClockWise());
            Assert.True(merged.IsRingClosed());
            Assert.True(PixelEdgeRing.AreRingsIdentical(raster, merged, raster.TraceCatchmentOuterPixelEdgeRings(a.LocMin)[0]));
            // The merged hash holds both basins' cells, 35 + 35 = 70.
            Assert.Equal(70, a.CatchmentPixelsHash.Count);

            model.AccRain = 1;
            // With one unit of rain, the expected volume is 3500 less the 500 held by the extra
            // depression.
            Assert.Equal(3500 - 500, a.CurrentWaterVolumeExclLocalDepr, 6);
            // Removing depressions below level 6 also drops b's entry, whose level is exactly 6.
            // Only the level-7 entry survives.
            a.RemoveFilledLocalDepressionBelowLevel(6);
            Assert.Equal(99, Assert.Single(a.FilledLocalDepressions).Id);

            PixelEdgeRing ringOfB = b.OuterPixelEdgeRings[0];
            // b's outer ring borders a, so some reaches carry a's ID as their outer ID. Renaming
            // them to 77 must leave none with a's ID.
            Assert.True(ringOfB.HasAnyReachOuterId(a.ID));
            ringOfB.ChangeReachesOuterId(a.ID, 77);
            Assert.False(ringOfB.HasAnyReachOuterId(a.ID));
            Assert.True(ringOfB.HasAnyReachOuterId(77));
        }

        [Theory]
        [InlineData(0.01)]
        [InlineData(0.00001)]
        public void WaterDepthFromRain(double resolution)
        {
            var model = Grids.Model(Grids.TwoBasinRaster());
            model.VolHeightMapperResolution = resolution;
            model.Catchments.Sort();
            model.AccRain = 0.5;
            foreach (Catchment c in model.Catchments)
            {
                c.UpdateWaterDepthRasterInCatchment();
            }
            Catchment a = Grids.CatchmentAt(model, 2, 3);
            Catchment b = Grids.CatchmentAt(model, 7, 3);

            // Rain of 0.5 on a's 3500 area gives 1750, below its MaxVolume of 3900. The surface
            // stands at 1 + 3.577 = 4.577, which leaves 0.577 of water on the cell at (1,3).
            Assert.Equal(3.577, a.GetCurrentWaterDepth(new Pixel(2, 3)), 0.02);
            Assert.Equal(0.577, model.WaterDepthRaster.GetValue(1, 3), 0.02);
            Assert.Equal(3.3, b.GetCurrentWaterDepth(new Pixel(7, 3)), 0.02);
            Assert.Equal(3.3, model.WaterDepthRaster.GetValue(7, 3), 0.02);
            // (5,3) lies in basin b but above its water surface, so its depth stays at the no-data
            // value.
            Assert.Equal(Grids.D, model.WaterDepthRaster.GetValue(5, 3));

            model.AccRain = 2;
            // Rain of 2 gives 7000, more than a's MaxVolume of 3900. The depth is therefore capped
            // at outlet level 6 minus the bottom level 1, which is 5.
            Assert.Equal(5, a.GetCurrentWaterDepth(new Pixel(2, 3)), 6);
        }
    }
}
