namespace Lanlavik.PV.Shared;

/// <summary>
/// How <see cref="GeometryBaseJsonConverter"/> writes a geometry. Reading takes either form.
/// </summary>
public enum GeometryBaseJsonFormats
{
    /// <summary>An object with the EPSG code of the geometry's system and its well-known text: {"epsg": "EPSG:2154", "geometry": "POLYGON (...)"}.</summary>
    EpsgGeometry,

    /// <summary>A GeoJSON geometry object, {"type": "Polygon", "coordinates": [...]}, in the geometry's own system.</summary>
    GeoJson
}
