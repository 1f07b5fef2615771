namespace Lanlavik.PV.Shared;

/// <summary>
/// The JSON forms <see cref="GeometryBaseJsonConverter"/> writes a geometry in. Both are GeoJSON
/// geometry objects ({ "type", "coordinates" }); <see cref="EpsgGeometry"/> adds the spatial
/// reference system of the coordinates as a named "crs" member. Reading takes either.
/// </summary>
[Flags]
public enum GeometryBaseJsonFormats
{
    GeoJson = 1,
    EpsgGeometry = 2
}
