/*
 * Mapster configuration that turns the public activities query into the internal query the adapter
 * receives. Each field is copied from the source except FieldIds, which comes from the mapping
 * context; unlisted destination members stay unmapped and null collections become empty.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;
using Mapster;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivities;

internal sealed class GetActivitiesQueryMapping : IRegister
{
    internal const string FieldIdsParameterKey = "fieldIds";

    public void Register(TypeAdapterConfig config)
    {
        config
            .NewConfig<GetActivitiesQuery, GetInternalActivitiesQuery>()
            .Map(dest => dest.HarvestYearId, src => src.HarvestYearId)
            .Map(dest => dest.FieldIds, _ => MapContext.Current!.Parameters[FieldIdsParameterKey])
            .Map(dest => dest.FarmIds, src => src.FarmIds)
            .Map(dest => dest.OperationIds, src => src.OperationIds)
            .Map(dest => dest.Status, src => src.Status)
            .Map(dest => dest.FromDateTime, src => src.FromDateTime)
            .Map(dest => dest.Page, src => src.Page)
            .Map(dest => dest.Limit, src => src.Limit)
            .Map(dest => dest.Sort, src => src.Sort)
            .IgnoreNonMapped(true)
            .AddDestinationTransform(DestinationTransform.EmptyCollectionIfNull);
    }
}
