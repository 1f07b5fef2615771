/*
 * Immutable positional record holding two strings, Geometry and Srs, compared by value.
 */
namespace Lanlavik.PV.ParcelActivity.Fields.Requests;

public record GeometryWkt(string Geometry, string Srs);
