/*
 * Registers a Mapster mapping from a harvest movement to its V2 read DTO, copying identifiers,
 * code, quantity and unit details.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Mapster;

namespace Lanlavik.PV.ParcelActivity.Activities.Mappings;

internal sealed class GetActivityHarvestMovementMapping : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<HarvestMovement, HarvestMovementGetDTOV2>()
            .Map(dest => dest.Id, src => src.Id)
            .Map(dest => dest.FieldId, src => src.FieldId)
            .Map(dest => dest.HarvestProductId, src => src.HarvestProductId)
            .Map(dest => dest.ExternalThirdPartyId, src => src.ExternalThirdPartyId)
            .Map(dest => dest.Code, src => src.Code)
            .Map(dest => dest.Quantity, src => src.Quantity)
            .Map(dest => dest.UnitKind, src => (int)src.UnitKind)
            .Map(dest => dest.UnitSymbol, src => src.UnitSymbol)
            .Map(dest => dest.UnitConversion, src => src.ReferenceUnitRatio);
    }
}
