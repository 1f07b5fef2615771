using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Fields.Entities.Requests;

/// <summary>
/// JSON body of a fields search, posted as it is to the ParcelActivity API (the shape of its
/// GetFieldFiltersRequest).
/// </summary>
public record GetFieldFiltersBusinessRequest
{
    public Guid HarvestYearId { get; init; }
    public HashSet<Guid>? FieldIds { get; init; }
    public HashSet<Guid>? FarmIds { get; init; }
    public int FieldKind { get; init; }
    /// <summary>
    /// Defaults to All when omitted, as on the ParcelActivity API.
    /// </summary>
    public ProjectionLevel ProjectionLevel { get; set; } = ProjectionLevel.All;
    public HashSet<Guid>? CropIds { get; init; }
    public CropFilter CropFilter { get; set; }
}
