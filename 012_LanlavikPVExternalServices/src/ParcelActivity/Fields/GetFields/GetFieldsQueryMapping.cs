using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldShared;
using Mapster;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFields;

/// <summary>
/// A registration class for mapping the GetFieldsQuery and GetInternalFieldsQuery to internal models.
/// </summary>
public sealed class GetFieldsQueryMapping
    : IRegister
{
    /// <summary>
    /// Register the mappings for the GetFieldsQuery and GetInternalFieldsQuery internal query.
    /// </summary>
    public void Register(TypeAdapterConfig config)
    {
        // FarmIds is filled only when FarmId has a value. For example, a FarmId of X becomes the
        // set {X}. When FarmId is absent, the member is ignored and keeps its default.
        config
            .NewConfig<GetFieldsQuery, GetInternalFieldsQuery>()
            .Map(dest => dest.HarvestYearId, src => src.HarvestYearId)
            .Map(dest => dest.FieldKind, src => src.FieldKind)
            .Map(
                dest => dest.FarmIds,
                src => new HashSet<Guid>
                {
                    src.FarmId!.Value
                },
                srcCond => srcCond.FarmId.HasValue
            )
            .IgnoreIf((src, _) => !src.FarmId.HasValue, x => x.FarmIds)
            .Map(dest => dest.FromDateTime, src => src.FromDateTime)
            .Map(dest => dest.Page, src => src.Page)
            .Map(dest => dest.Limit, src => src.Limit)
            .Map(dest => dest.Sort, src => src.Sort);
    }
}
