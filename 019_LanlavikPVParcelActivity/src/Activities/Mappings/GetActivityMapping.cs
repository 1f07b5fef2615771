/*
 * Configures Mapster mappings from activity business entities to the version-2 read DTOs. Worked
 * fields are copied flat, keeping only the growth stage's name. The core activity mapping flattens
 * the nested weather values and turns the wind angle into a sector number through
 * GetWindDirectionFromWindAngle. The full activity mapping inherits those rules and adds the
 * supply, equipment and labor collections.
 */
using System;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Mapster;

namespace Lanlavik.PV.ParcelActivity.Activities.Mappings;

internal sealed class GetActivityMapping : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<WorkedField, WorkedFieldGetDTOV2>()
            .Map(dest => dest.Id, src => src.Id)
            .Map(dest => dest.Name, src => src.Name)
            .Map(dest => dest.WorkedSurface, src => src.WorkedSurface)
            .Map(dest => dest.GrowthStageName, src => src.GrowthStage.Name);

        // Weather fields are copied from the nested Weather object onto top-level DTO properties.
        // Wind direction is converted only when Weather exists and has a direction; otherwise the
        // DTO keeps its default. The final transform replaces null destination collections, such
        // as Fields, with empty ones.
        config.NewConfig<ActivityCore, ActivityCoreGetDTOV2>()
            .Map(dest => dest.Id, src => src.Id)
            .Map(dest => dest.OperationId, src => src.OperationId)
            .Map(dest => dest.OperationKindId, src => src.OperationKindId)
            .Map(dest => dest.OperationKindName, src => src.OperationKindName)
            .Map(dest => dest.OperationReferenceName, src => src.OperationReferenceName)
            .Map(dest => dest.MotivationComment, src => src.MotivationComment)
            .Map(dest => dest.MotivationId, src => src.MotivationId)
            .Map(dest => dest.StartingDate, src => src.StartingDate)
            .Map(dest => dest.EndingDate, src => src.EndingDate)
            .Map(dest => dest.Duration, src => src.Duration)
            .Map(dest => dest.Status, src => src.Status)
            .Map(dest => dest.Comment, src => src.Comment)
            .Map(dest => dest.DrenchVolume, src => src.DrenchVolume)
            .Map(dest => dest.SourceCode, src => src.SourceCode)
            .Map(dest => dest.IncorporationModeId, src => src.IncorporationModeId)
            .Map(dest => dest.IncorporationDelayId, src => src.IncorporationDelayId)
            .Map(
                dest => dest.Hygrometry,
                src => src.Weather.Hygrometry)
            .Map(dest => dest.Temperature, src => src.Weather.Temperature)
            .Map(dest => dest.ThreeDaysPrecipitation, src => src.Weather.ThreeDaysPrecipitation)
            .Map(dest => dest.WindSpeed, src => src.Weather.WindSpeed)
            .Map(dest => dest.WindDirection, src => GetWindDirectionFromWindAngle(src.Weather.WindDirection ?? 0),
                srcCond => srcCond.Weather != null && srcCond.Weather.WindDirection.HasValue)
            .Map(dest => dest.Weather, src => src.Weather.Weather)
            .Map(dest => dest.WeatherName, src => src.Weather.WeatherName)
            .Map(dest => dest.Fields, src => src.Fields)
            .AddDestinationTransform(DestinationTransform.EmptyCollectionIfNull);

        // Inherits reuses every core rule, so only the collections are listed here. Ppps and
        // HarvestMovements read from differently named source members.
        config.NewConfig<Activity, ActivityGetDTOV2>()
            .Inherits<ActivityCore, ActivityCoreGetDTOV2>()
            .Map(dest => dest.OtherSupplies, src => src.OtherSupplies)
            .Map(dest => dest.Ppps, src => src.Phytos)
            .Map(dest => dest.SeedPlants, src => src.SeedPlants)
            .Map(dest => dest.Fertilizers, src => src.Fertilizers)
            .Map(dest => dest.HarvestMovements, src => src.HarvestedMovements)
            .Map(dest => dest.Equipments, src => src.Equipments)
            .Map(dest => dest.FarmLabors, src => src.FarmLabors)
            .Map(dest => dest.AgriculturalContractors, src => src.AgriculturalContractors)
            .AddDestinationTransform(DestinationTransform.EmptyCollectionIfNull);
    }

    /// <summary>
    /// Maps an angle in degrees to one of eight 45-degree sectors numbered 1 to 8, with sector 1
    /// centred on 0.
    /// </summary>
    private static int GetWindDirectionFromWindAngle(decimal angle)
    {
        // The decimal remainder keeps the angle's sign, so -90 stays -90 and needs the shift below
        // to become 270.
        angle %= 360;
        if (angle < 0)
        {
            angle += 360;
        }

        // Rounding to the nearest multiple of 45 and wrapping 8 to 0 puts angles near 360 in
        // sector 1. For example, 350 gives 7.78, rounds to 8, wraps to 0 and returns 1, while 22.5
        // gives 0.5, rounds away to 1 and returns 2.
        return (int)((Math.Round(angle / 45, MidpointRounding.AwayFromZero) % 8) + 1);
    }
}
