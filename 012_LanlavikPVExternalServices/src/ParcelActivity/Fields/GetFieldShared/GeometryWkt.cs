/*
 * Immutable pair of nullable strings, Geometry and Srs, either of which may be absent.
 */
namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldShared;

public sealed record GeometryWkt(string? Geometry, string? Srs);
