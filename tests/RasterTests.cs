/*
 * Checks the raster layer under the catchment model. It covers shared grid geometry, cell lookup
 * by index and by map coordinate, interpolation, rotation, resampling, cropping, level queries,
 * gap filling and the binary save/load format. Each test builds fresh grids from the Grids
 * helpers; the save tests round-trip through a MemoryStream that is rewound before reading.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using LANNOLOR.GARNOVO.Data;
using Xunit;

namespace LANNOLOR.GARNOVO.Data.Tests
{
    public class RasterTests
    {
        [Fact]
        public void ModelSetUpMakesThreeGridsOfTheSameGeometry()
        {
            var model = new GarnovoModel(Grids.TwoBasinRaster());

            // Direction, catchment and water-depth grids all take the 10 × 7 geometry with 10-unit
            // cells from the elevation grid.
            foreach (BaseRaster raster in new BaseRaster[] { model.DirectionRaster, model.CatchmentRaster, model.WaterDepthRaster })
            {
                Assert.Equal(10, raster.nx);
                Assert.Equal(7, raster.ny);
                Assert.Equal(10, raster.dx);
            }
            foreach (Pixel p in Grids.Cells(model.ElevationRaster))
            {
                // A new model starts with no water, given as the no-data value, and with every
                // cell unassigned to a catchment (-1).
                Assert.Equal(Grids.D, model.WaterDepthRaster.GetValue(p));
                Assert.Equal(-1, model.CatchmentRaster.GetCatchmentNumber(p));
            }
        }

        [Fact]
        public void GridValuesAndCoordinates()
        {
            var dem = Grids.TwoBasinRaster();

            Assert.Equal(1, dem.GetValue(2, 3));
            // Map point (1025, 2035) lies 25 and 35 units from the corner (1000, 2000), which
            // gives cell (2,3).
            Assert.Equal(1, dem.GetValue(1025.0, 2035.0));
            Assert.Equal(Grids.D, dem.GetValue(995.0, 2035.0));
            Assert.Equal(Grids.D, dem.GetValue(1025.0, 1995.0));
            // (995 - 1000) / 10 = -0.5 must map to -1, not 0, so points just west of the grid fall
            // outside it.
            Assert.Equal(-1, BaseRaster.MapToPixel(995, 2035, 1000, 2000, 0, 10, 10).ix);

            Assert.Equal(1, dem.GetInterpolatedValue(1025, 2035), 4);
            // x = 1030 lies midway between the centres of cells 2 and 3, at 1025 and 1035.
            Assert.Equal(2, dem.GetInterpolatedValue(new Point(1030, 2035)), 4);
            Assert.Equal(2.75, dem.GetInterpolatedValue(new Pixel(2, 3)), 4);
            // x = 1003 lies west of the first cell centre at 1005, so there is nothing to
            // interpolate from and the no-data value comes back.
            Assert.Equal(Grids.D, dem.GetInterpolatedValue(1003, 2035));

            // Origin (100, 100), 4 × 3 cells of size 1, rotated by 90 degrees. The centre offset
            // of cell (2,1), (2.5, 1.5), turns to (-1.5, 2.5) and gives (98.5, 102.5). Mapping
            // that point back must return the same cell.
            var rotated = new ElevationRaster(new Point(100, 100), 4, 3, 1, 1, 90, Grids.D, new float[12]);
            Point centre = rotated.PixelToMapPoint(new Pixel(2, 1));
            Assert.Equal(98.5, centre.X, 9);
            Assert.Equal(102.5, centre.Y, 9);
            Pixel back = rotated.MapToPixel(centre);
            Assert.Equal(2, back.ix);
            Assert.Equal(1, back.iy);
        }

        [Fact]
        public void GridEditing()
        {
            var dem = Grids.TwoBasinRaster();

            // A factor of 2 halves the cell count with integer division, 10 → 5 and 7 → 3, and
            // doubles the cell size to 20.
            ElevationRaster coarse = dem.Resample(2);
            Assert.Equal(5, coarse.nx);
            Assert.Equal(3, coarse.ny);
            Assert.Equal(20, coarse.dx);
            Assert.Equal(1, coarse.GetValue(1, 1));

            // The crop corners snap outward to cell edges, 1010-1050 in both axes, which keeps 4 ×
            // 4 cells. The loop checks that every sampled point keeps its value after cropping.
            ElevationRaster crop = dem.Cropping(new Point(1015, 2015), new Point(1045, 2045));
            Assert.Equal(4, crop.nx);
            Assert.Equal(4, crop.ny);
            Assert.Equal(1010, crop.LowerLeftCorner.X);
            Assert.Equal(2010, crop.LowerLeftCorner.Y);
            Assert.Equal(3, crop.GetValue(1031.0, 2031.0));
            for (double x = 1011; x < 1050; x += 5)
            {
                for (double y = 2011; y < 2050; y += 5)
                {
                    Assert.Equal(dem.GetValue(x, y), crop.GetValue(x, y));
                }
            }

            var holes = Grids.Raster(Grids.Hole);
            // The set lists keys 0 to 19 with null values.
            var all = new Hashtable();
            for (int key = 0; key < 20; key++)
            {
                all.Add(key, null);
            }
            // Fifteen of the listed cells are below 10 and none are below 5, in line with the
            // minimum of 5 read next.
            Assert.Equal(15, holes.GetPixelsBelowLevel(all, 10).Count);
            Assert.Empty(holes.GetPixelsBelowLevel(all, 5));

            float min, max;
            holes.GetMinMax(out min, out max);
            Assert.Equal(5, min);
            // Undefined cells enclosed by data are filled with 4, which becomes the new minimum.
            // Undefined cells at (4,2) and (4,3) stay at the no-data value.
            holes.GapFillInternalUndefinedAreas();
            Assert.Equal(4, holes.GetValue(1, 2));
            Assert.Equal(4, holes.GetValue(1, 1));
            Assert.Equal(4, holes.GetValue(2, 1));
            Assert.Equal(Grids.D, holes.GetValue(4, 3));
            Assert.Equal(Grids.D, holes.GetValue(4, 2));
            holes.GetMinMax(out min, out max);
            Assert.Equal(4, min);
            Assert.Equal(5, max);

            // Raising one cell to 9 must show up in the next GetMinMax call.
            holes.SetValue(0, 0, 9);
            holes.GetMinMax(out min, out max);
            Assert.Equal(9, max);
        }

        [Fact]
        public void ElevationRasterSavedIsLoadedTheSame()
        {
            var dem = Grids.TwoBasinRaster();
            var stream = new MemoryStream();
            dem.WriteToStream(new BinaryWriter(stream));
            stream.Position = 0;

            var loaded = new ElevationRaster(new BinaryReader(stream));

            Assert.Equal(10, loaded.nx);
            Assert.Equal(7, loaded.ny);
            Assert.Equal(10, loaded.dy);
            Assert.Equal(1000, loaded.LowerLeftCorner.X);
            Assert.Equal(2000, loaded.LowerLeftCorner.Y);
            Assert.Equal(Grids.D, loaded.DelVal);
            Assert.Equal(dem.fArrar, loaded.fArrar);
        }

        [Fact]
        public void SavedGridsRefuseAPayloadOfAnotherType()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // A valid header and a float are followed by a serialized List<int>. The
            // ElevationRaster reader must reject that payload with a SerializationException.
            new BaseRaster().WriteToStream(writer);
            writer.Write(Grids.D);
            new BinaryFormatter().Serialize(stream, new List<int> { 1, 2 });
            stream.Position = 0;

            Assert.Throws<SerializationException>(() => new ElevationRaster(new BinaryReader(stream)));

            stream = new MemoryStream();
            writer = new BinaryWriter(stream);
            new BaseRaster().WriteToStream(writer);
            // After the header come a string list and an int array in place of the direction
            // payload, and the DirectionRaster reader must throw.
            new BinaryFormatter().Serialize(stream, new List<string> { "(2, 3)" });
            new BinaryFormatter().Serialize(stream, new int[0]);
            stream.Position = 0;

            Assert.Throws<SerializationException>(() => new DirectionRaster(new BinaryReader(stream)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DirectionRasterSavedIsLoadedTheSame(bool localMinPointsReadBefore)
        {
            var dem = Grids.TwoBasinRaster();
            var model = new GarnovoModel(dem);
            model.DirectionRaster.SetStepestDescentDirections(dem.fArrar, dem.DelVal);
            model.DirectionRaster.PostProcessFlatArea();
            // Reading LocalMinPoints before saving, or not reading it, must not change what the
            // saved grid loads as.
            if (localMinPointsReadBefore)
            {
                Assert.Equal(2, model.DirectionRaster.LocalMinPoints.Count);
            }
            var stream = new MemoryStream();
            model.DirectionRaster.WriteToStream(new BinaryWriter(stream));
            stream.Position = 0;

            var loaded = new DirectionRaster(new BinaryReader(stream));

            Assert.Equal(10, loaded.nx);
            Assert.Equal(7, loaded.ny);
            Assert.Equal(2000, loaded.LowerLeftPoint.Y);
            Assert.Equal(DirectionRaster.directionEnum.SOUTH, loaded.GetDirection(2, 4));
            // The loaded grid keeps the directions, the LOCALMIN markers at the two minima and the
            // order of the minima list.
            Assert.Equal(DirectionRaster.directionEnum.LOCALMIN, loaded.GetDirection(2, 3));
            Assert.Equal(new[] { "(2, 3)", "(7, 3)" }, loaded.LocalMinPoints.ConvertAll(p => p.ToString()));
        }
    }
}
