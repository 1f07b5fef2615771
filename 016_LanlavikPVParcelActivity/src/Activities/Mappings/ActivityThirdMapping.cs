/*
 * Registers two Mapster mappings from the same third-party DTO, one to agricultural contractors
 * and one to farm labor, differing only in which id receives ThirdId.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOs;

using Mapster;

namespace Lanlavik.PV.ParcelActivity.Activities.Mappings;

/// <inheritdoc />
internal sealed class ActivityThirdMapping : IRegister
{
    /// <inheritdoc />
    public void Register(TypeAdapterConfig config)
    {
        // ThirdId becomes ThirdPartyId here, while field and duration are copied as they are.
        config.NewConfig<ActivityThirdDTO, ActivityAgriculturalContractor>()
                  .Map(dest => dest.ThirdPartyId, src => src.ThirdId)
                  .Map(dest => dest.FieldId, src => src.FieldId)
                  .Map(dest => dest.Duration, src => src.Duration);

        // The same ThirdId fills FarmLaborId, so one DTO can be mapped to either type.
        config.NewConfig<ActivityThirdDTO, ActivityFarmLabor>()
                  .Map(dest => dest.FarmLaborId, src => src.ThirdId)
                  .Map(dest => dest.FieldId, src => src.FieldId)
                  .Map(dest => dest.Duration, src => src.Duration);
    }
}
