/*
 * Registers a Mapster mapping from support equipment DTOs to equipment activities, copying
 * equipment id and duration and deriving the field from the support's plots.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;

using Mapster;

namespace Lanlavik.PV.ParcelActivity.Activities.Mappings
{
    internal sealed class ActivityEquipmentMapping : IRegister
    {
        /// <inheritdoc/>
        public void Register(TypeAdapterConfig config)
        {
            // FieldId takes the first plot's id only when the action support, its support and at
            // least one plot exist; otherwise that member is left unmapped.
            config.NewConfig<ActionSupportEquipmentDTO, EquipmentActivity>()
                .Map(dest => dest.EquipmentId, src => src.EquipmentId)
                .Map(
                    dest => dest.FieldId,
                    src => src.ActionSupport.Support.Plots.First().Id,
                    srcCond => srcCond.ActionSupport != null
                        && srcCond.ActionSupport.Support != null
                        && srcCond.ActionSupport.Support.Plots.Count > 0)
                .Map(dest => dest.Duration, src => src.Duration);
        }
    }
}
