/*
 * Runs the fill-and-spill chain on one grid file and prints the result. The parsed heights go
 * through gap filling, flow directions and flat-area post-processing. Each local minimum then
 * becomes a catchment marked on the catchment raster. A second pass fills in pixels, spill outlet,
 * area, volume and outline for each catchment, and the list is sorted before water depths are
 * written and printed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LANNOLOR.GARNOVO.Data;

// Fill-and-spill screening of one ESRI ASCII grid: dotnet run --project examples -- GRID.asc RAIN
if (args.Length != 2)
{
    Console.Error.WriteLine("usage: GarnovoExample GRID.asc RAIN");
    return 1;
}
// Parsing and printing use '.' as the decimal mark whatever the machine's locale.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

string[] words = File.ReadAllText(args[0]).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
var header = new Dictionary<string, double>();
// The first twelve tokens are taken as six name/value pairs; the lookups below throw if ncols,
// nrows, xllcorner, yllcorner, cellsize or nodata_value is absent.
for (int i = 0; i < 12; i += 2)
{
    header[words[i].ToLowerInvariant()] = double.Parse(words[i + 1]);
}
int nx = (int)header["ncols"];
int ny = (int)header["nrows"];
double cell = header["cellsize"];
float noData = (float)header["nodata_value"];
var heights = new float[nx * ny];
for (int i = 0; i < nx * ny; i++)
{
    int row = i / nx;
    // The file lists the top row first but the raster stores the bottom row first, so with nx 10
    // and ny 7 value 0 lands at index 60 and value 10 at index 50.
    heights[i % nx + (ny - 1 - row) * nx] = float.Parse(words[12 + i]);
}

var dem = new ElevationRaster(new Point(header["xllcorner"], header["yllcorner"]), nx, ny, cell, cell, 0, noData, heights);
dem.GapFillInternalUndefinedAreas();
var model = new GarnovoModel(dem);
model.DirectionRaster.SetStepestDescentDirections(dem.fArrar, dem.DelVal);
model.DirectionRaster.PostProcessFlatArea();
foreach (Pixel p in model.DirectionRaster.LocalMinPoints)
{
    var c = new Catchment(p, model);
    model.CatchmentRaster.MarkCatchmentPixels(p, c.ID);
    model.Catchments.Add(c);
}
// Runs only after the loop above has marked every catchment, so a spill target can be any other
// catchment's ID.
foreach (Catchment c in model.Catchments)
{
    c.CatchmentPixelsHash = model.CatchmentRaster.GetCatchmentPixels(c.LocMin);
    model.CatchmentRaster.GetCathmentSpillProperties(c.CatchmentPixelsHash, out float outletLevel, out int spillTo, out Pixel outletPixel);
    c.OutletLevel = outletLevel;
    c.SpillToCatchmentID = spillTo;
    c.OutletPixel = outletPixel;
    // Area is cell count times cell size, e.g. 20 cells of 10 by 10 give 2000.
    c.SetAreaAndClearPixelCache(c.CatchmentPixelsHash.Count * dem.dx * dem.dy);
    c.MaxVolume = model.CatchmentRaster.GetVolumeBelowLevel(c.GetHashtablePixelsBelowSpillLevel(), c.OutletLevel);
    c.OuterPixelEdgeRings = model.CatchmentRaster.TraceCatchmentOuterPixelEdgeRings(c.LocMin);
}
model.Catchments.Sort();
model.AccRain = double.Parse(args[1]);

Console.WriteLine("catchment  cells  outlet  spills-to  max-volume  rain-to-fill  outline-points  holes");
foreach (Catchment c in model.Catchments)
{
    c.UpdateWaterDepthRasterInCatchment();
    GarnovoMultiPolygon shape = c.GetCatcmentGarnovoMultiPolygon();
    Console.WriteLine("{0,9}  {1,5}  {2,6}  {3,9}  {4,10:0.###}  {5,12:0.###}  {6,14}  {7,5}",
        c.ID, c.CatchmentPixelsHash.Count, c.OutletLevel, c.SpillToCatchmentID, c.MaxVolume, c.RainCheckPoint,
        shape.Polygons.Sum(pg => pg.OuterRing.Points.Count), shape.Polygons.Sum(pg => pg.InnerRings.Count));
}

Console.WriteLine();
Console.WriteLine("water depth (rows from the top, - is dry):");
// Counts iy down from ny - 1 to print the top row first, undoing the flip made while reading.
for (int iy = ny - 1; iy >= 0; iy--)
{
    var row = new List<string>();
    for (int ix = 0; ix < nx; ix++)
    {
        float depth = model.WaterDepthRaster.GetValue(ix, iy);
        // Cells holding the no-data value print as a dash.
        row.Add(depth == noData ? "    -" : depth.ToString("0.00").PadLeft(5));
    }
    Console.WriteLine(string.Join(" ", row));
}
return 0;
