/*
 * Mapster configuration that turns a GetInternalActivitiesQuery into the
 * GetInternalActivitiesValue body that the activities query adapter posts.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;
using Mapster;

namespace PV.ExternalServices.Api.DataAccess.ParcelActivity.Activities.GetActivities;

internal sealed class GetInternalActivitiesMapping : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        // Each id list becomes a HashSet, so repeated ids collapse to one entry. IgnoreNonMapped
        // leaves every destination member not listed here at its default.
        config.NewConfig<GetInternalActivitiesQuery, GetInternalActivitiesValue>()
            .Map(dest => dest.HarvestYearId, src => src.HarvestYearId)
            .Map(dest => dest.FieldIds, src => src.FieldIds.ToHashSet())
            .Map(dest => dest.FarmIds, src => src.FarmIds.ToHashSet())
            .Map(dest => dest.OperationIds, src => src.OperationIds.ToHashSet())
            .Map(dest => dest.ActivityIds, src => src.ActivityIds.ToHashSet())
            .Map(dest => dest.Status, src => src.Status)
            .IgnoreNonMapped(true);
    }
}
