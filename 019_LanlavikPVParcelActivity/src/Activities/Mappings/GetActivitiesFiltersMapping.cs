using Lanlavik.PV.ParcelActivity.Activities.Endpoints.GetActivitiesFilters;
using Lanlavik.PV.ParcelActivity.Activities.GetActivitiesFilters;
using Mapster;

namespace Lanlavik.PV.ParcelActivity.Activities.Mappings;

/// <summary>
/// From the filters request to its query: the body's filters are flattened, the user and domain are the
/// "userId" and "domainId" parameters the endpoint passes (taken from the caller's claims).
/// </summary>
internal sealed class GetActivitiesFiltersMapping : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<GetActivitiesFiltersRequest, GetActivitiesFiltersQuery>()
            .Map(dest => dest.UserId, src => MapContext.Current!.Parameters["userId"])
            .Map(dest => dest.DomainId, src => MapContext.Current!.Parameters["domainId"])
            .Map(dest => dest.HarvestYearId, src => src.BusinessRequest.HarvestYearId)
            .Map(dest => dest.FieldIds, src => src.BusinessRequest.FieldIds)
            .Map(dest => dest.FarmIds, src => src.BusinessRequest.FarmIds)
            .Map(dest => dest.OperationIds, src => src.BusinessRequest.OperationIds)
            .Map(dest => dest.Status, src => src.BusinessRequest.Status)
            .Map(dest => dest.ActivityIds, src => src.BusinessRequest.ActivityIds)
            .Map(dest => dest.FromDateTime, src => src.FromDateTime)
            .Map(dest => dest.Page, src => src.Page)
            .Map(dest => dest.Limit, src => src.Limit)
            .Map(dest => dest.Sort, src => src.Sort);
    }
}
