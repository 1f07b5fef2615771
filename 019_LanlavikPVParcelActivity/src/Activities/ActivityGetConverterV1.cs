/*
 * Turns an Activity business object and its nested collections into the ActivityGetDTOV1 read
 * model. ConvertBusinessObjectToDTO copies the scalar fields first. It then passes each non-empty
 * child list (worked fields, other supplies, phytos, fertilizers, seed plants) through
 * List.ConvertAll to a per-item converter, and flattens the weather data onto the DTO only when it
 * exists. Each supply converter fills its own fields, calls the shared ConvertSupplyUnit for the
 * unit data, and then maps its per-field dose details. No state is kept between calls; every
 * method builds new DTOs from its argument alone.
 */
using Lanlavik.Data;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using System;

namespace Lanlavik.PV.ParcelActivity.Activities
{
    public static class ActivityGetConverterV1
    {
        /// <summary>
        /// Convertit un objet de la couche BusinessEntities Activity en objet WebApi ActivityGetDTOV1.
        /// </summary>
        /// <param name="activity">Activité aux données valorisées.</param>
        public static ActivityGetDTOV1 ConvertBusinessObjectToDTO(Activity activity)
        {
            // activity is dereferenced here with no null check, so callers must pass a non-null
            // instance.
            ActivityGetDTOV1 activityDTO = new ActivityGetDTOV1
            {
                Id = activity.Id,
                OperationId = activity.OperationId,
                OperationKindId = activity.OperationKindId,
                OperationKindName = activity.OperationKindName,
                OperationReferenceName = activity.OperationReferenceName,
                MotivationComment = activity.MotivationComment,
                MotivationId = activity.MotivationId,
                StartingDate = activity.StartingDate,
                EndingDate = activity.EndingDate,
                Duration = activity.Duration,
                Status = activity.Status,
                Comment = activity.Comment,
                DrenchVolume = activity.DrenchVolume,
                SourceCode = activity.SourceCode
            };

            // A null or empty child list is skipped, so the matching DTO property keeps whatever
            // value the DTO has after construction.
            if (activity.Fields.IsNotNullOrEmpty())
            {
                activityDTO.Fields = activity.Fields
                    .ConvertAll(workedField => ConvertWorkedField(workedField));
            }

            // The weather readings are copied onto the top-level DTO rather than into a nested
            // object; when Weather is null, those DTO properties stay unset.
            if (activity.Weather is not null)
            {
                ConvertWeather(activity, activityDTO);
            }

            if (activity.OtherSupplies.IsNotNullOrEmpty())
            {
                activityDTO.OtherSupplies = activity.OtherSupplies
                    .ConvertAll(otherSupplyActivity => ConvertOtherSupply(otherSupplyActivity));
            }

            if (activity.Phytos.IsNotNullOrEmpty())
            {
                // The business Phytos list is exposed on the DTO under the name Ppps.
                activityDTO.Ppps = activity.Phytos
                    .ConvertAll(phytoActivity => ConvertPhyto(phytoActivity));
            }

            if (activity.Fertilizers.IsNotNullOrEmpty())
            {
                activityDTO.Fertilizers = activity.Fertilizers
                    .ConvertAll(fertiActivity => ConvertFertilizer(fertiActivity));
            }
            if (activity.SeedPlants.IsNotNullOrEmpty())
            {
                activityDTO.SeedPlants = activity.SeedPlants
                    .ConvertAll(seedPlantActivity => ConvertSeedPlant(seedPlantActivity));
            }

            return activityDTO;
        }

        /// <summary>
        /// Reads activity.Weather without a null check and relies on the caller's test in
        /// ConvertBusinessObjectToDTO.
        /// </summary>
        private static void ConvertWeather(Activity activity, ActivityGetDTOV1 activityWebDto)
        {
            activityWebDto.Hygrometry = activity.Weather.Hygrometry;
            activityWebDto.Temperature = activity.Weather.Temperature;
            activityWebDto.ThreeDaysPrecipitation = activity.Weather.ThreeDaysPrecipitation;
            activityWebDto.WindSpeed = activity.Weather.WindSpeed;
            activityWebDto.Weather = activity.Weather.Weather;
            // The wind is held as an angle in degrees and sent as a sector number from 1 to 8; a
            // missing angle stays null.
            activityWebDto.WindDirection = activity.Weather.WindDirection is null ? null :
                GetWindDirectionFromWindAngle(activity.Weather.WindDirection.Value);
            activityWebDto.WeatherName = activity.Weather.WeatherName;
        }

        /// <summary>
        /// Maps any decimal angle to one of eight 45-degree sectors numbered 1 to 8, the same range
        /// that ActivityPostDTO.WindDirection accepts.
        /// </summary>
        private static int GetWindDirectionFromWindAngle(decimal angle)
        {
            // Decimal remainder keeps the sign of the dividend, so -10 stays -10 here, and 370
            // becomes 10; the next step lifts negatives into 0 to 360.
            angle %= 360m;

            if (angle < 0m)
            {
                angle += 360m;
            }

            // Examples: 90 gives 2, which becomes 3; 22.5 gives 0.5, which rounds away from zero
            // to 1 and becomes 2; 350 gives 7.78, which rounds to 8, wraps to 0 with % 8, and
            // becomes 1, the same sector as 0 degrees.
            return ((int)Math.Round(angle / 45m, MidpointRounding.AwayFromZero) % 8) + 1;
        }

        private static WorkedFieldGetDTOV1 ConvertWorkedField(WorkedField workedField)
        {
            var workedFieldDto = new WorkedFieldGetDTOV1
            {
                Id = workedField.Id,
                Name = workedField.Name,
                WorkedSurface = workedField.WorkedSurface,
            };

            // The growth stage is optional, so GrowthStageName is set only when a stage is
            // attached.
            if (workedField.GrowthStage is not null)
            {
                workedFieldDto.GrowthStageName = workedField.GrowthStage.Name;
            }

            return workedFieldDto;
        }

        /// <summary>
        /// One of two overloads that share this name; ConvertAll(ConvertWorkedFieldDetail) picks
        /// one by the element type of the WorkedFieldDetails list. A missing Dose or Quantity is
        /// sent as 0.
        /// </summary>
        private static WorkedFieldDetailGetDTOV1 ConvertWorkedFieldDetail(
            WorkedFieldSupplyDetail workedFieldSupplyDetail
            )
        {
            return new WorkedFieldDetailGetDTOV1
            {
                Dose = workedFieldSupplyDetail.Dose.GetValueOrDefault(),
                FieldId = workedFieldSupplyDetail.FieldId,
                Quantity = workedFieldSupplyDetail.Quantity.GetValueOrDefault()
            };
        }

        private static OtherSupplyActivityGetDTOV1 ConvertOtherSupply(OtherSupplyActivity otherSupplyActivity)
        {
            var otherSupplyDTO = new OtherSupplyActivityGetDTOV1
            {
                Id = otherSupplyActivity.Id,
                Name = otherSupplyActivity.Name,
                SupplyCategory = otherSupplyActivity.SupplyCategory,
                ReferentialId = otherSupplyActivity.ReferentialId,
                ReferentialName = otherSupplyActivity.ReferentialName,
                FamilyName = otherSupplyActivity.FamilyName
            };

            // Unit data comes from the shared generic helper, so every supply kind maps its unit
            // in the same way.
            ConvertSupplyUnit(otherSupplyActivity, otherSupplyDTO);

            if (otherSupplyActivity.WorkedFieldDetails.IsNotNullOrEmpty())
            {
                otherSupplyDTO.ListWorkedFieldDetail = otherSupplyActivity.WorkedFieldDetails
                    .ConvertAll(ConvertWorkedFieldDetail);
            }

            return otherSupplyDTO;
        }

        /// <summary>
        /// The overload for other-supply details, with the same rule that a null Dose or Quantity
        /// becomes 0.
        /// </summary>
        private static WorkedFieldDetailGetDTOV1 ConvertWorkedFieldDetail(
            WorkedFieldOtherSupplyDetail workedFieldOtherSupplyDetail
            )
        {
            return new WorkedFieldDetailGetDTOV1
            {
                Dose = workedFieldOtherSupplyDetail.Dose.GetValueOrDefault(),
                FieldId = workedFieldOtherSupplyDetail.FieldId,
                Quantity = workedFieldOtherSupplyDetail.Quantity.GetValueOrDefault()
            };
        }
        public static PppActivityGetDTOV1 ConvertPhyto(PhytoActivity phytoActivity)
        {
            // Target and TreatmentKind may be null; the null-conditional reads leave the matching
            // DTO fields null instead of throwing.
            var phytoDTO = new PppActivityGetDTOV1
            {
                TargetCode = phytoActivity.Target?.EDICode,
                TargetName = phytoActivity.Target?.Name,
                Id = phytoActivity.Id,
                TreatmentKindId = (phytoActivity.TreatmentKind?.Id != Guid.Empty) ? phytoActivity.TreatmentKind?.Id : null,
                TreatmentKindName = phytoActivity.TreatmentKind?.Name,
                TreatmentKindCode = phytoActivity.TreatmentKind?.Code,
                Name = phytoActivity.Name,
                SupplyCategory = phytoActivity.SupplyCategory,
                ReferentialId = phytoActivity.ReferentialId,
                ReferentialName = phytoActivity.ReferentialName,
                FamilyName = phytoActivity.FamilyName,
                SingleIdCode = phytoActivity.SingleIdCode,
                SupplyCode = phytoActivity.SupplyCode
            };

            ConvertSupplyUnit(phytoActivity, phytoDTO);

            if (phytoActivity.WorkedFieldDetails.IsNotNullOrEmpty())
            {
                phytoDTO.ListWorkedFieldDetail = phytoActivity.WorkedFieldDetails
                    .ConvertAll(ConvertWorkedFieldDetail);
            }

            return phytoDTO;
        }

        private static SeedPlantActivityGetDTOV1 ConvertSeedPlant(SeedPlantActivity seedPlantActivity)
        {
            // Here the referential fields are renamed to VarietyReferentialId and
            // VarietyReferentialName, and BatchNumberCodes becomes BatchNumbers.
            var seedPlantDTO = new SeedPlantActivityGetDTOV1
            {
                Id = seedPlantActivity.Id,
                Name = seedPlantActivity.Name,
                SupplyCode = seedPlantActivity.SupplyCode,
                SupplyCategory = seedPlantActivity.SupplyCategory,
                BatchNumbers = seedPlantActivity.BatchNumberCodes,
                Pmg = seedPlantActivity.Pmg,
                VarietyReferentialId = seedPlantActivity.ReferentialId,
                VarietyReferentialName = seedPlantActivity.ReferentialName,
                FamilyName = seedPlantActivity.FamilyName
            };

            ConvertSupplyUnit(seedPlantActivity, seedPlantDTO);

            if (seedPlantActivity.WorkedFieldDetails.IsNotNullOrEmpty())
            {
                seedPlantDTO.ListWorkedFieldDetail = seedPlantActivity.WorkedFieldDetails
                    .ConvertAll(ConvertWorkedFieldDetail);
            }

            return seedPlantDTO;
        }

        private static FertiActivityGetDTOV1 ConvertFertilizer(FertiActivity fertiActivity)
        {
            var fertiDTO = new FertiActivityGetDTOV1
            {
                Id = fertiActivity.Id,
                Name = fertiActivity.Name,
                SupplyCategory = fertiActivity.SupplyCategory,
                ReferentialId = fertiActivity.ReferentialId,
                ReferentialName = fertiActivity.ReferentialName,
                FamilyName = fertiActivity.FamilyName
            };

            ConvertSupplyUnit(fertiActivity, fertiDTO);

            if (fertiActivity.WorkedFieldDetails.IsNotNullOrEmpty())
            {
                // Fertilizer details need their own DTO with nutrient values, so they are mapped
                // inline rather than through the ConvertWorkedFieldDetail overloads.
                fertiDTO.ListWorkedFieldDetail = fertiActivity.WorkedFieldDetails
                    .ConvertAll(workedFieldFertilizerDetail =>
                    new WorkedFieldFertiDetailGetDTOV1 
                    {
                        CAO = workedFieldFertilizerDetail.CAO,
                        Dose = workedFieldFertilizerDetail.Dose.GetValueOrDefault(0.0m),
                        FieldId = workedFieldFertilizerDetail.FieldId,
                        K2O = workedFieldFertilizerDetail.K2O,
                        MGO = workedFieldFertilizerDetail.MGO,
                        N = workedFieldFertilizerDetail.N,
                        P2O5 = workedFieldFertilizerDetail.P2O5,
                        SO3 = workedFieldFertilizerDetail.SO3,
                        Quantity = workedFieldFertilizerDetail.Quantity.GetValueOrDefault(0.0m),
                        NMineralEquivalenceRatio = workedFieldFertilizerDetail.FertilizerEquivalenceCoeffN,
                        K2OMineralEquivalenceRatio = workedFieldFertilizerDetail.FertilizerEquivalenceCoeffK,
                        P2O5MineralEquivalenceRatio = workedFieldFertilizerDetail.FertilizerEquivalenceCoeffP,
                        MGOMineralEquivalenceRatio = workedFieldFertilizerDetail.FertilizerEquivalenceCoeffMG,
                        RawNAutumnal = workedFieldFertilizerDetail.IntakeDoseBeforeWinterN
                    });
            }

            return fertiDTO;
        }

        /// <summary>
        /// Shared by all supply converters through the generic SupplyActivity&lt;T&gt; base, which
        /// writes into the common SupplyGetDTOV1 base of each DTO.
        /// </summary>
        private static void ConvertSupplyUnit<T>(SupplyActivity<T> supply, SupplyGetDTOV1 supplyWebDto)
            where T : IWorkedFieldSupplyDetail
        {
            // With no unit attached, the three unit properties of the DTO stay unset.
            if (supply.Unit is not null)
            {
                // UnitKind is sent as its integer value, and a missing Conversion is sent as 0.
                supplyWebDto.SupplyUnitKind = (int)supply.Unit.UnitKind;
                supplyWebDto.SupplyUnitConversion = supply.Unit.Conversion.GetValueOrDefault(0);
                supplyWebDto.SupplyUnitSymbol = supply.Unit.Symbol;
            }
        }
    }
}
