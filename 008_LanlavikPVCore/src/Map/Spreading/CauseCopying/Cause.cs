using System;

using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.PV.Core.Map.Spreading.CauseCopying;

/// <summary>
///   Cause de l'objet source.
/// </summary>
/// <remarks>
///   Peut être un intrant ou un quadrillage
/// </remarks>
public class Cause
{
  public GeometryBase Geo { get; set; }
  public Guid SourceObjectBusinessKindId { get; set; }
  public Guid? FarmGroupId { get; internal set; }
  public string SourceId { get; internal set; }

  /// <summary>
  /// Parameterless constructor, so a cause can be filled through its setters.
  /// </summary>
  public Cause()
  {
  }

  /// <summary>
  ///   Constructeur copieur.
  /// </summary>
  public Cause(Cause cause)
  {
    FarmGroupId = cause.FarmGroupId;
    // The geometry is cloned, so moving the copy leaves the source cause in place. Throws when the
    // source cause has no geometry.
    Geo = cause.Geo.Clone();
    SourceObjectBusinessKindId = cause.SourceObjectBusinessKindId;
    SourceId = cause.SourceId;
  }
}
