/*
 * Holds a GARNOVO model: catchment lists and scalar settings that survive serialization, plus four
 * rasters on one grid that do not. The constructor takes the elevation raster and creates empty
 * direction, catchment and water depth rasters with its corner, size, cell size and rotation. The
 * catchment raster receives the same direction and elevation raster instances. Plain polygon
 * classes hold ring geometry as lists of points.
 */
using System;
using System.Collections.Generic;

namespace LANNOLOR.GARNOVO.Data
{
  #region class CAIPoint

  /// <summary>
  /// Summary description for CAIPoint.
  /// </summary>
  internal class CAIPoint
  {
    /// <summary>
    /// Grid column, row and elevation of one cell.
    /// </summary>
    public int ix;
    public int iy;
    public float Z;

    public CAIPoint()
    {
    }
  }

  #endregion

  /// <summary>
  /// Represents an GARNOVO model engine.
  /// </summary>
  [Serializable]
  public class GarnovoModel
  {
    public List<Catchment> Catchments = new List<Catchment>();
    public List<Catchment> BoundaryCatchments = new List<Catchment>();
    public string ProjectionString = string.Empty;

    /// <summary>
    /// The rasters are NonSerialized, so in a deserialized model they are null and the raster
    /// properties below return null.
    /// </summary>
    [NonSerialized()]
    private ElevationRaster _elevationRaster;

    [NonSerialized()]
    private DirectionRaster _directionRaster;

    [NonSerialized()]
    private CatchmentRaster _catchmentRaster;

    [NonSerialized()]
    private WaterDepthRaster _waterDepthRaster;

    public double AccRain { get; set; }

    public double VolHeightMapperResolution;

    #region Constructors
    public GarnovoModel(ElevationRaster elevationRaster)
    {
      AccRain = 0;
      VolHeightMapperResolution = 0.01;
      ProjectionString = "NON-UTM";

      _elevationRaster = elevationRaster;
      // The elevation raster's nodata value is handed on to the water depth raster.
      float delVal = elevationRaster.DelVal;

      // All three rasters copy the elevation grid's geometry; the direction raster starts with
      // every cell UNDEFINED until its directions are computed.
      _directionRaster = new DirectionRaster(_elevationRaster.LowerLeftCorner, _elevationRaster.nx, _elevationRaster.ny, 
        _elevationRaster.dx, _elevationRaster.dy, _elevationRaster.Rotation);

      _catchmentRaster = new CatchmentRaster(_elevationRaster.LowerLeftCorner, _elevationRaster.nx, _elevationRaster.ny,
        _elevationRaster.dx, _elevationRaster.dy, _elevationRaster.Rotation, _directionRaster, _elevationRaster);

      _waterDepthRaster = new WaterDepthRaster(_elevationRaster.LowerLeftCorner, _elevationRaster.nx, _elevationRaster.ny,
        _elevationRaster.dx, _elevationRaster.dy, _elevationRaster.Rotation, delVal);

    }
    #endregion

    #region Public properties

    public ElevationRaster ElevationRaster
    {
      get { return _elevationRaster; }
    }

    public DirectionRaster DirectionRaster
    {
      get { return _directionRaster; }
    }

    public CatchmentRaster CatchmentRaster
    {
      get { return _catchmentRaster; }
    }

    public WaterDepthRaster WaterDepthRaster
    {
      get { return _waterDepthRaster; }
    }


    #endregion


    #region CoordinateConversion
    public Point PixelToMapPoint(Pixel pixel)
    { 
      // Delegates to the elevation raster, which is null in a deserialized model.
      return ElevationRaster.PixelToMapPoint(pixel);
    }
    #endregion

    /// <summary>
    /// Drops only this model's reference, after which DirectionRaster returns null; the catchment
    /// raster was given the same instance in the constructor.
    /// </summary>
    public void DeleteDirectionRaster()
    {
      _directionRaster =  null;
    }

  }



  public class GarnovoMultiPolygon
  {
    public List<GarnovoPolygon> Polygons = new List<GarnovoPolygon>();
  }

  /// <summary>
  /// OuterRing starts as an empty ring rather than null, and InnerRings starts empty.
  /// </summary>
  public class GarnovoPolygon
  {
    
    public List<GarnovoLinearRing> InnerRings = new List<GarnovoLinearRing>();
    public GarnovoLinearRing OuterRing = new GarnovoLinearRing();

    public GarnovoPolygon()
    { }
  }

  public class GarnovoLinearRing
  {
    public List<Point> Points = new List<Point>();
  }


}
