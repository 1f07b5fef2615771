using System;
using System.Data;
using System.Globalization;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Projections;

namespace Lanlavik.PV.Core.Map.Labels
{
  /// <summary>
  /// Provides formats a string representing the geographical position of 
  /// a WKB geometry's interior point, given its index in the IDataRecord. 
  /// In case of DBNull, Format returns null
  /// </summary>
  public class InteriorPointWkbFormat : Formatter
  {
    #region Private Fields

    /// <summary>
    /// Finder and transformation cache are reused across records, so one instance must not format
    /// from several threads at once.
    /// </summary>
    private readonly InteriorPointFinder _finder;
    private TransformationCache _transformations;

    private readonly String _east;
    private readonly String _west;
    private readonly String _south;
    private readonly String _north;

    #endregion
    #region Public Properties

    ///<summary>
    /// Gets or sets the wkb index.
    ///</summary>
    ///<value>The wkb index.</value>
    public Int32 WkbIndex { get; private set; }

    ///<summary>
    /// Gets or sets the index of the srs id.
    ///</summary>
    ///<value>The index of the srs id.</value>
    public Int32 SrsIdIndex { get; set; }

    #endregion
    #region Constructor

    ///<summary>
    /// Create an instance of the <see cref="InteriorPointWkbFormat"/>
    ///</summary>
    ///<param name="wkbIndex"></param>
    ///<param name="srsIdIndex">if equal to -1, then srs is null</param>
    public InteriorPointWkbFormat(Int32 wkbIndex, Int32 srsIdIndex)
    {
      WkbIndex = wkbIndex;
      SrsIdIndex = srsIdIndex;

      _finder = new InteriorPointFinder();
      // The cache keeps transformations per srs pair and is released in Dispose.
      _transformations = new TransformationCache();

      // Direction labels are resolved once from localised resources at construction.
      _west = ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar.West");
      _east = ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar.East");
      _north = ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar.North");
      _south = ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar.South");
    }

    protected override void Dispose(Boolean disposing)
    {
      if (disposing)
      {
        _transformations.Dispose();
        _transformations = null;
      }
      base.Dispose(disposing);
    }

    #endregion
    #region Public Methods

    /// <summary>
    /// Gets the representation of the record value as string.
    /// </summary>
    /// <param name="record">IDataRecord containing the feature to represent</param>
    /// <returns>The interior point position in its formatted string form.</returns>
    public override String Format(IDataRecord record)
    {
      if (record.IsDBNull(WkbIndex))
      {
        return null;
      }
      
      Byte[] wkb = (Byte[]) record.GetValue(WkbIndex);
      String srsId = SrsIdIndex == -1 || record.IsDBNull(SrsIdIndex) ? null : record.GetString(SrsIdIndex);

      GeometryBase geometry = GeometryBase.FromWKB(wkb, srsId);
      // The finder returns a point inside the geometry, so a label placed there lies on the
      // feature even when it is concave.
      geometry.Accept(_finder);
      Point2d interiorPoint = _finder.Result;

      // Positions are always shown in geographic WGS 84 coordinates, whatever the source srs.
      TransformationBase transformation = _transformations.Get(geometry.SrsId, "EPSG:4326");
      interiorPoint = transformation.Forward(interiorPoint);
      // The transformed point is in degrees; the sexagesimal split below expects radians.
      interiorPoint = Angular.DegToRad(interiorPoint);
      
      Int32 lonDeg, lonMin;
      Double lonSec;
      Angular.RadToSexagesimal(interiorPoint.X, 0, out lonDeg, out lonMin, out lonSec);

      Int32 latDeg, latMin;
      Double latSec;
      Angular.RadToSexagesimal(interiorPoint.Y, 0, out latDeg, out latMin, out latSec);

      // Degrees are shown as absolute values and the sign becomes a direction word, so a negative
      // longitude is shown as west.
      return String.Format(
        CultureInfo.CurrentCulture, "{0}°{1}'{2:00}\"{3} {4}°{5}'{6:00}\"{7}", 
        Math.Abs(lonDeg), lonMin, lonSec, interiorPoint.X < 0 ? _west : _east,
        Math.Abs(latDeg), latMin, latSec, interiorPoint.Y < 0 ? _south : _north);
    }

    #endregion
  }
}
