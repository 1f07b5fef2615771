/*
 * Immutable positional record holding two strings, Geometry and Srs, with value-based equality.
 */
namespace Lanlavik.PV.ParcelActivity.Orchestrator.Fields.Entities;

public record GeometryWkt(string Geometry, string Srs);
