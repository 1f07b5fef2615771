using System.Globalization;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

namespace Lanlavik.PV.ParcelActivity.Activities
{
    /// <summary>
    /// From the activity posted to the v1 routes to the business activity; what it leaves out (harvest year, supports,
    /// referential data) is filled in by the activity data completer.
    /// </summary>
    public static class ActivityPostConverter
    {
        private static readonly string[] DateFormats = ["yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd"];

        public static Activity ConvertDTOToBusinessObject(ActivityPostDTO activityDto) => new()
        {
            Id = activityDto.Id ?? Guid.Empty,
            OperationId = activityDto.OperationId,
            MotivationId = activityDto.MotivationId,
            MotivationComment = activityDto.MotivationComment,
            Duration = activityDto.Duration,
            Status = activityDto.Status,
            DrenchVolume = activityDto.DrenchVolume,
            StartingDate = ParseDate(activityDto.StartingDate),
            EndingDate = ParseDate(activityDto.EndingDate),
            SourceCode = activityDto.SourceCode,
            Comment = activityDto.Comment,
            Weather = new ActivityWeather
            {
                Temperature = activityDto.Temperature,
                Hygrometry = activityDto.Hygrometry,
                ThreeDaysPrecipitation = activityDto.ThreeDaysPrecipitation,
                WindSpeed = activityDto.WindSpeed,
                // The posted direction is one of the 8 compass points (1 = north, clockwise); the weather keeps an angle.
                WindDirection = activityDto.WindDirection is null ? null : (activityDto.WindDirection.Value - 1) * 45m,
                Weather = activityDto.Weather
            },
            Fields = activityDto.Fields
                .Select(field => new WorkedField { Id = field.Id ?? Guid.Empty, WorkedSurface = field.WorkedSurface })
                .ToList(),
            OtherSupplies = activityDto.OtherSupplies
                .Select(supply => new OtherSupplyActivity
                {
                    Id = supply.Id ?? Guid.Empty,
                    WorkedFieldDetails = supply.WorkedFieldDetails.Select(ToDetail<WorkedFieldOtherSupplyDetail>).ToList()
                })
                .ToList(),
            Phytos = activityDto.Ppps
                .Select(phyto => new PhytoActivity
                {
                    Id = phyto.Id ?? Guid.Empty,
                    TreatmentKind = phyto.TreatmentKindId is null ? null : new PhytoActivityTreatmentKind { Id = phyto.TreatmentKindId.Value },
                    Target = string.IsNullOrEmpty(phyto.TargetCode) ? null : new PhytoActivityTarget { EDICode = phyto.TargetCode },
                    WorkedFieldDetails = phyto.WorkedFieldDetails.Select(ToDetail<WorkedFieldPhytoDetail>).ToList()
                })
                .ToList(),
            SeedPlants = activityDto.SeedPlants
                .Select(seedPlant => new SeedPlantActivity
                {
                    Id = seedPlant.Id ?? Guid.Empty,
                    Pmg = seedPlant.Pmg,
                    BatchNumberCodes = seedPlant.BatchNumbers.ToList(),
                    WorkedFieldDetails = seedPlant.WorkedFieldDetails.Select(ToDetail<WorkedFieldSeedPlantDetail>).ToList()
                })
                .ToList(),
            Fertilizers = activityDto.Fertilizers
                .Select(fertilizer => new FertiActivity
                {
                    Id = fertilizer.Id ?? Guid.Empty,
                    WorkedFieldDetails = fertilizer.WorkedFieldDetails
                        .Select(detail => new WorkedFieldFertilizerDetail
                        {
                            FieldId = detail.FieldId ?? Guid.Empty,
                            Dose = detail.Dose,
                            Quantity = detail.Quantity,
                            N = detail.N,
                            P2O5 = detail.P2O5,
                            K2O = detail.K2O,
                            CAO = detail.CAO,
                            MGO = detail.MGO,
                            SO3 = detail.SO3
                        })
                        .ToList()
                })
                .ToList()
        };

        private static TDetail ToDetail<TDetail>(WorkedFieldDetailPostDTO detail) where TDetail : WorkedFieldSupplyDetail, new() => new()
        {
            FieldId = detail.FieldId ?? Guid.Empty,
            Dose = detail.Dose,
            Quantity = detail.Quantity
        };

        private static DateTime? ParseDate(string? value)
            => DateTime.TryParseExact(value, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : null;
    }
}
