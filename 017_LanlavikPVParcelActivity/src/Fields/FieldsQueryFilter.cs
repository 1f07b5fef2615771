using Lanlavik.PV.ParcelActivity.Fields.Entities;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ParcelActivity.Fields;

/// <summary>
/// Represents the fields query filter.
/// </summary>
internal sealed record FieldsQueryFilter
{
    public Guid? HarvestYearId { get; init; }
    /// <summary>
    /// CreateFromGetFieldsFilters does not set this, so it stays null unless assigned through an
    /// initializer or a with-expression.
    /// </summary>
    public int? HarvestYear { get; init; }
    public HashSet<Guid>? FieldIds { get; init; }
    public HashSet<Guid>? FarmIds { get; init; }
    public HashSet<int>? FieldKindIds { get; init; }
    public DateTime? FromDateTime { get; init; }
    /// <summary>
    /// The Farm default only applies to filters built without CreateFromGetFieldsFilters, which
    /// always takes the request's level.
    /// </summary>
    public ProjectionLevel ProjectionLevel { get; init; } = ProjectionLevel.Farm;
    public HashSet<Guid>? CropIds { get; init; }

    /// <summary>
    /// FMIS fields only filter (default) or MANUAL fields only (CHAMPS-3100)
    /// </summary>
    public CropFilter CropFilter { get; set; }

    /// <summary>
    /// Create query filter from request.
    /// </summary>
    /// <returns>The query filter.</returns>
    public static FieldsQueryFilter CreateFromGetFieldsFilters(GetFieldsFilters filters)
    {
        return new FieldsQueryFilter
        {
            HarvestYearId = filters.HarvestYearId,
            FieldIds = filters.FieldIds,
            FarmIds = filters.FarmIds,
            FromDateTime = filters.FromDateTime,
            ProjectionLevel = filters.ProjectionLevel,
            FieldKindIds = filters.FieldKindIds,
            CropIds = filters.CropIds,
            CropFilter = filters.CropFilter
        };
    }
}
