/*
 * Registers Mapster mappings from an activity's agricultural contractor and farm labor entries to
 * their version-2 DTOs. Each one copies the contractor or labor id, the field id and the duration,
 * member by member.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Mapster;

namespace Lanlavik.PV.ParcelActivity.Activities.Mappings;

internal sealed class GetActivityThirdMapping : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<ActivityAgriculturalContractor, ActivityAgriculturalContractorDTOV2>()
            .Map(dest => dest.ThirdPartyId, src => src.ThirdPartyId)
            .Map(dest => dest.FieldId, src => src.FieldId)
            .Map(dest => dest.Duration, src => src.Duration);
        
        config.NewConfig<ActivityFarmLabor, ActivityFarmLaborDTOV2>()
            .Map(dest => dest.FarmLaborId, src => src.FarmLaborId)
            .Map(dest => dest.FieldId, src => src.FieldId)
            .Map(dest => dest.Duration, src => src.Duration);
    }
}
