/*
 * Declares the Mapster mappings from activity entities to their DTOs, one pair at a time. Every
 * pair gets the same two options. Null source members are skipped instead of written over the
 * target, and object references are tracked during one mapping call. Mapster runs Register when
 * this configuration is loaded, so new entity–DTO pairs need an entry here to get the same
 * behaviour.
 */
using Mapster;
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Fields.Models;

namespace Lanlavik.PV.ParcelActivity.Activities;

internal sealed class ActivityMappings : IRegister
{
    /// <summary>
    /// Mapster calls this once with the shared TypeAdapterConfig. Each NewConfig call adds or
    /// replaces the rule for its source and destination pair, so entry order does not matter.
    /// </summary>
    public void Register(TypeAdapterConfig config)
    {
        // IgnoreNullValues matters when mapping onto an existing DTO: if ActionEntity has a null
        // member and the DTO already holds a value there, that value stays. PreserveReference lets
        // a source object reached twice in one graph map to a single DTO, so parent–child links
        // that point back do not recurse endlessly.
        config.NewConfig<ActionEntity, ActionDTO>()
              .IgnoreNullValues(true)
              .PreserveReference(true);

        config.NewConfig<ActionSupplyEntity, ActionSupplyDTO>()
              .IgnoreNullValues(true)
              .PreserveReference(true);

        config.NewConfig<ActionSupplySupplyBatchNumberEntity, ActionSupplySupplyBatchNumberDTO>()
              .IgnoreNullValues(true)
              .PreserveReference(true);

        config.NewConfig<ActionSupportEntity, ActionSupportDTO>()
              .IgnoreNullValues(true)
              .PreserveReference(true);

        config.NewConfig<ActionSupportEquipmentEntity, ActionSupportEquipmentDTO>()
              .IgnoreNullValues(true)
              .PreserveReference(true);

        config.NewConfig<ActionSupportHarvestEntity, ActionSupportHarvestDTO>()
              .IgnoreNullValues(true)
              .PreserveReference(true);

        config.NewConfig<ActionSupportHarvestMovementEntity, ActionSupportHarvestMovementDTO>()
              .IgnoreNullValues(true)
              .PreserveReference(true);

        config.NewConfig<ActionSupportSupplyEntity, ActionSupportSupplyDTO>()
              .IgnoreNullValues(true)
              .PreserveReference(true);

        config.NewConfig<ActionSupportSupplyTfiEntity, ActionSupportSupplyTfiDTO>()
              .IgnoreNullValues(true)
              .PreserveReference(true);

        config.NewConfig<ActionSupportThirdEntity, ActionSupportThirdDTO>()
              .IgnoreNullValues(true)
              .PreserveReference(true);

        config.NewConfig<ActionWeatherEntity, ActionWeatherDTO>()
              .IgnoreNullValues(true)
              .PreserveReference(true);

        // GrowthStage, Plot, Support and WeatherKind are the referenced entities reached through
        // actions and supports, so they share the same rules.
        config.NewConfig<GrowthStageEntity, GrowthStageDTO>()
              .IgnoreNullValues(true)
              .PreserveReference(true);

        config.NewConfig<PlotEntity, PlotDTO>()
              .IgnoreNullValues(true)
              .PreserveReference(true);

        config.NewConfig<SupportEntity, SupportDTO>()
              .IgnoreNullValues(true)
              .PreserveReference(true);

        config.NewConfig<WeatherKindEntity, WeatherKindDTO>()
              .IgnoreNullValues(true)
              .PreserveReference(true);
    }
}
