/*
 * Registers a Mapster mapping from an equipment activity to its V2 read DTO, copying the equipment
 * id, field id and duration one to one.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Mapster;

namespace Lanlavik.PV.ParcelActivity.Activities.Mappings;

internal sealed class GetActivityEquipmentMapping : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<EquipmentActivity, EquipmentActivityGetDTOV2>()
            .Map(dest => dest.EquipmentId, src => src.EquipmentId)
            .Map(dest => dest.FieldId, src => src.FieldId)
            .Map(dest => dest.Duration, src => src.Duration);
    }
}
