/*
 * Holds the crop-list business rules: initializers that give new crops, growth stages and
 * varieties fresh Ids and defaults, checks that record violations for missing or out-of-range
 * fields, and a case-insensitive uniqueness check over a crop's varieties and growth stages.
 * Violations go into a BusinessResult supplied by the caller and are keyed along the entity path
 * (crop, then CropDescription or a child collection, then the field), so several checks can build
 * up one result. Fields the initializers leave empty, such as YieldUnitId and NationalId set to
 * Guid.Empty, are the ones the crop check then reports until real values are chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Core.List.Crop

{
    public class CropRule

    {
        #region CalculateGrowthStageOrderAfterDeletedGrowthStages(crop, businessResult)
        /// <summary>
        /// Renumbers growth stages in place after deletions: the lowest Order becomes 0 and gaps
        /// close. For example, orders 0, 2, 5 become 0, 1, 2. Stages that share an order keep
        /// sharing it, because each stage is compared with the previous one by its original order.
        /// </summary>
        public void CalculateGrowthStageOrderAfterDeletedGrowthStages(GrowthStageCollection growthStages, Data.BusinessResult businessResult)
        {
            // The collection is treated as a List<GrowthStage>, and an empty one is left
            // unchanged.
            if (((List<GrowthStage>)growthStages).Count > 0)
            {
                // previousOrder starts at 0, the value the first stage ends with, so the next
                // higher stage gets 1.
                short previousOrder = 0;
                // Sorting builds a new collection over the same GrowthStage objects. The Order
                // values written below therefore land on the caller's stages, while the caller's
                // collection keeps its own sequence.
                GrowthStageCollection orderedGrowthStages = new GrowthStageCollection(((IEnumerable<GrowthStage>)growthStages).OrderBy(growthStage => growthStage.Order).ToList());
                // The first stage's original order is captured before it is zeroed, so later
                // stages are compared with source values. With orders 2, 2, 4, the first two
                // become 0 and 0 and the third becomes 1.
                short previousSourceOrder = ((List<GrowthStage>)orderedGrowthStages).First().Order;
                if(((List<GrowthStage>)orderedGrowthStages).First().Order != 0)
                {
                    ((List<GrowthStage>)orderedGrowthStages).First().Order = 0;
                }
                foreach (GrowthStage growthStage in (List<GrowthStage>)orderedGrowthStages)
                {
                    // The original orders are compared: a stage above the previous one takes
                    // previous + 1, an equal one the same order, so orders 0, 3, 3, 7 become
                    // 0, 1, 1, 2.
                    if (growthStage.Order > previousSourceOrder)
                    {
                        previousSourceOrder = growthStage.Order;
                        growthStage.Order = (short)(previousOrder + 1);
                    }
                    else
                    {
                        growthStage.Order = previousOrder;
                    }
                    // The renumbered value carries over to the next stage, while
                    // previousSourceOrder stays on the original scale for the comparison above.
                    previousOrder = growthStage.Order;
                }
            }
        }
        #endregion

        #region CheckRequiredCropFields(crop, businessResult)
        /// <summary>
        /// Adds a violation for each missing or out-of-range crop description field. Which
        /// identifier is required depends on lanlavikModeFunction: a Full right requires
        /// BotanicalSpecies.Id and CodeRN, and any other right, including null, requires
        /// NationalId.
        /// </summary>
        public void CheckRequiredCropFields(Common.List.Crop.Crop crop, Lanlavik.Rights.Function lanlavikModeFunction, Data.BusinessResult businessResult)
        {
            // Without a result from the caller, the checks still run against a local one instead
            // of failing on null.
            if (businessResult == null)
            {
                businessResult = new Data.BusinessResult();
            }

            ParameterHelper.CheckNullParameter(crop, "crop");
            // Every check below reads CropDescription, so it is verified along with the crop
            // itself.
            ParameterHelper.CheckNullParameter(crop.CropDescription, "crop.CropDescription");
            if (string.IsNullOrEmpty(crop.CropDescription.Name))
            {
                // The violation is addressed through crop, the CropDescription property, the
                // description entity and then the field, so it attaches to the nested field rather
                // than to the crop. Null and empty names fail here, but a name made only of spaces
                // passes.
                businessResult.EntitiesRef[crop].PropertiesRef["CropDescription"].EntityChildRef[crop.CropDescription].PropertiesRef["Name"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Required, Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.CropNameRequired");
            }
            
            if (crop.CropDescription.YieldUnitId == System.Guid.Empty)
            {
                businessResult.EntitiesRef[crop].PropertiesRef["CropDescription"].EntityChildRef[crop.CropDescription].PropertiesRef["YieldUnitId"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Required, Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.YieldUnitRequired");
            }
            
            // The accepted range is 0 to 99999.99 inclusive. A value of 99999.99 passes, while
            // 100000 or -0.01 is reported as an InputFormat error rather than Required.
            if (crop.CropDescription.ObjectiveYield < 0 || crop.CropDescription.ObjectiveYield > 99999.99M)
            {
                businessResult.EntitiesRef[crop].PropertiesRef["CropDescription"].EntityChildRef[crop.CropDescription].PropertiesRef["ObjectiveYield"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.InputFormat, Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.ObjectiveYieldValueError");
            }

            if (crop.CropDescription.ResidueYieldUnitId == System.Guid.Empty)
            {
                businessResult.EntitiesRef[crop].PropertiesRef["CropDescription"].EntityChildRef[crop.CropDescription].PropertiesRef["ResidueYieldUnitId"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Required, Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.ResidueYieldUnitRequired");
            }
            
            if (crop.CropDescription.ResidueYield < 0 || crop.CropDescription.ResidueYield > 99999.99M)
            {
                businessResult.EntitiesRef[crop].PropertiesRef["CropDescription"].EntityChildRef[crop.CropDescription].PropertiesRef["ResidueYield"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.InputFormat, Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.ResidueYieldValueError");
            }
            
            //IF is ISAGRIMODE
            if(lanlavikModeFunction != null && lanlavikModeFunction.RightType == Lanlavik.Rights.RightType.Full)
            {
                // BotanicalSpecies is read directly, so it must be set, and an Id of 0 counts as
                // no species chosen.
                if (crop.CropDescription.BotanicalSpecies.Id == 0)
                {
                    businessResult.EntitiesRef[crop].PropertiesRef["CropDescription"].EntityChildRef[crop.CropDescription].PropertiesRef["BotanicalSpecies"].EntityChildRef[crop.CropDescription.BotanicalSpecies].PropertiesRef["Id"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Required, Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.BotanicalSpeciesIdRequired");
                }
                if (string.IsNullOrEmpty(crop.CropDescription.CodeRN))
                {
                    businessResult.EntitiesRef[crop].PropertiesRef["CropDescription"].EntityChildRef[crop.CropDescription].PropertiesRef["CodeRN"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Required, Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.CodeRNRequired");
                }
            }
            else
            {
                // Outside Full mode this single check replaces the two above. Guid.Empty, the
                // value InitializeCropDefaultValues sets, counts as missing.
                if (crop.CropDescription.NationalId == System.Guid.Empty)
                {
                    businessResult.EntitiesRef[crop].PropertiesRef["CropDescription"].EntityChildRef[crop.CropDescription].PropertiesRef["NationalId"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Required, Data.BusinessViolationLevel.Error, "Core.List.Crop.%Activity%.Message.NationalIdRequired");
                }
            }
        }

        #endregion

        #region CheckRequiredGrowthStageFields(growthStage, businessResult)
        public void CheckRequiredGrowthStageFields(GrowthStage growthStage, Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(growthStage, "growthStage");

            // The violation is keyed on the growth stage itself, not under a crop, and
            // businessResult is used as passed, so callers must supply one. Null or empty names
            // fail, but whitespace passes.
            if (string.IsNullOrEmpty(growthStage.Name))
            {
                businessResult.EntitiesRef[growthStage].PropertiesRef["Name"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Required, Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.GrowthStageNameRequired");
            }
        }
        #endregion

        #region CheckRequiredVarietyField(variety, businessResult)
        public void CheckRequiredVarietyField(Variety variety, Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(variety, "varierty");

            if(businessResult == null)
            {
                businessResult = new Data.BusinessResult();
            }

            // Like the growth stage check, the violation is keyed on the variety itself. Only null
            // or empty names are reported.
            if(string.IsNullOrEmpty(variety.Name))
            {
                businessResult.EntitiesRef[variety].PropertiesRef["Name"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Required, Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.VarietyNameRequired");
            }
        }
        #endregion

        #region InitializeCropDefaultValues(crop)
        public static void InitializeCropDefaultValues(Common.List.Crop.Crop newCrop)
        {
            // Only newCrop is checked. Its CropDescription must already exist because it is
            // written to directly. The method is static, so it needs no CropRule instance.
            ParameterHelper.CheckNullParameter(newCrop, "newCrop");

            newCrop.Id = System.Guid.NewGuid();
            // Both identifiers start as Guid.Empty, which CheckRequiredCropFields reports as
            // missing until real values are chosen (NationalId only outside Full mode).
            newCrop.CropDescription.NationalId = Guid.Empty;
            newCrop.CropDescription.YieldUnitId = Guid.Empty;
            newCrop.CropDescription.IsVisible = 1;

            // A new CuadernoInfo replaces any one already present.
            newCrop.CuadernoInfo = new CropCuadernoInfo();
        }
        #endregion

        #region InitializeGrowthStageDefaultValues(newGrowthStage, botanicalSpeciesId, businessResult)
        public void InitializeGrowthStageDefaultValues(GrowthStage newGrowthStage, short newGrowthStageOrder, int botanicalSpeciesId, Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(newGrowthStage, "newGrowthStage");

            newGrowthStage.Id = System.Guid.NewGuid();
            newGrowthStage.BotanicalSpeciesId = botanicalSpeciesId;
            // The order is taken as given and is not computed from existing stages.
            // CalculateGrowthStageOrderAfterDeletedGrowthStages can later close any gaps.
            newGrowthStage.Order = newGrowthStageOrder;
        }
        #endregion

        #region InitializeVarietyDefaultValues(newVariety, businessResult)
        public void InitializeVarietyDefaultValues(Variety newVariety, int botanicalSpeciesId,Data.BusinessResult businesResult)
        {
            ParameterHelper.CheckNullParameter(newVariety, "newVariety");

            newVariety.Id = Guid.NewGuid();
            // The variety is tied to its botanical species by id. IsVisible 1 and a new
            // CuadernoInfo mirror the crop defaults.
            newVariety.BotanicalSpeciesId = botanicalSpeciesId;
            newVariety.IsVisible = 1;

            newVariety.CuadernoInfo = new VarietyCuadernoInfo();
        }
        #endregion

        #region CheckVarietiesAndGrowthStagesUnicity(crop, businessResult)
        /// <summary>
        /// Each variety or stage is compared with every other entry of its list, so the cost grows
        /// with the square of the count. Entries that share an Id are never compared with each
        /// other.
        /// </summary>
        public void CheckVarietiesAndGrowthStagesUnicity(Common.List.Crop.Crop crop, Data.BusinessResult businessResult)
        {
            //***** Varieties Unicity *****
            if (crop.Varieties != null)
            {
                List<Variety> duplicatedVarieties = new List<Variety>();
                // These id lists record which entries already carry a name or code violation, so
                // an entry that duplicates several others is reported once per field.
                List<Guid> validatedVarietiesIds = new List<Guid>();
                List<Guid> validatedVarietiesCodesIds = new List<Guid>();

                foreach (Variety variety in crop.Varieties)
                {
                    duplicatedVarieties.Clear();
                    // Names match when they are equal ignoring case under the current culture, and
                    // two null names also compare equal. For Red, red and Blue: the pass for Red
                    // flags red, the pass for red flags Red, and Blue flags nothing, so each
                    // member of the pair carries one violation.
                    duplicatedVarieties = ((List<Variety>)crop.Varieties).FindAll(item => string.Compare(item.Name, variety.Name, System.StringComparison.CurrentCultureIgnoreCase) == 0 && item.Id != variety.Id);
                    
                    if (duplicatedVarieties.Count > 0)
                    {
                        foreach (Variety duplicatedVariety in duplicatedVarieties)
                        {
                            if (validatedVarietiesIds.Contains(duplicatedVariety.Id) == false)
                            {
                                // The child key is the duplicate entry itself, found by reference
                                // in the list, and its name is passed as the message argument.
                                businessResult.EntitiesRef[crop].PropertiesRef["Varieties"].EntityChildRef[((List<Variety>)crop.Varieties)[((List<Variety>)crop.Varieties).FindIndex(item => item == duplicatedVariety)]].PropertiesRef["Name"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Unicity, Data.BusinessViolationLevel.Error, "Core.List.Crop.%Activity%.Message.VarietyUnicityName", duplicatedVariety.Name);

                                validatedVarietiesIds.Add(duplicatedVariety.Id);
                            }
                        }
                    }
                        
                    // Codes are only compared for varieties that have one, so any number of
                    // entries may leave the code empty.
                    if (string.IsNullOrEmpty(variety.Code) == false)
                    {
                        duplicatedVarieties.Clear();
                        duplicatedVarieties = ((List<Variety>)crop.Varieties).FindAll(item => string.Compare(item.Code, variety.Code, System.StringComparison.CurrentCultureIgnoreCase) == 0 && item.Id != variety.Id);

                        if (duplicatedVarieties.Count > 0)
                        {
                            foreach (Variety duplicatedVariety in duplicatedVarieties)
                            {
                                // Codes use their own tracking list, so one variety can carry both
                                // a name violation and a code violation.
                                if (validatedVarietiesCodesIds.Contains(duplicatedVariety.Id) == false)
                                {
                                    businessResult.EntitiesRef[crop].PropertiesRef["Varieties"].EntityChildRef[((List<Variety>)crop.Varieties)[((List<Variety>)crop.Varieties).FindIndex(item => item == duplicatedVariety)]].PropertiesRef["Code"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Unicity, Data.BusinessViolationLevel.Error, "Core.List.Crop.%Activity%.Message.VarietyUnicityCode", duplicatedVariety.Code);

                                    validatedVarietiesCodesIds.Add(duplicatedVariety.Id);
                                }
                            }
                        }
                    }
                }
            }

            //***** GrowthStages Unicity *****
            if (crop.GrowthStages != null)
            {
                // Growth stages follow the same rules as varieties, with their own tracking lists
                // and message keys.
                List<GrowthStage> duplicatedGrowthStages = new List<GrowthStage>();
                List<Guid> validatedGrowthStagesIds = new List<Guid>();
                List<Guid> validatedGrowthStagesCodesIds = new List<Guid>();

                foreach (GrowthStage growthStage in crop.GrowthStages)
                {
                    duplicatedGrowthStages.Clear();
                    duplicatedGrowthStages = ((List<GrowthStage>)crop.GrowthStages).FindAll(item => string.Compare(item.Name, growthStage.Name, System.StringComparison.CurrentCultureIgnoreCase) == 0 && (item.Id != growthStage.Id));
                    
                    if (duplicatedGrowthStages.Count > 0)
                    {
                        foreach (GrowthStage duplicatedGrowthStage in duplicatedGrowthStages)
                        {
                            if (validatedGrowthStagesIds.Contains(duplicatedGrowthStage.Id) == false)
                            {
                                businessResult.EntitiesRef[crop].PropertiesRef["GrowthStages"].EntityChildRef[((List<GrowthStage>)crop.GrowthStages)[((List<GrowthStage>)crop.GrowthStages).FindIndex(item => item == duplicatedGrowthStage)]].PropertiesRef["Name"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Unicity, Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.GrowthStageUnicityName", duplicatedGrowthStage.Name);

                                validatedGrowthStagesIds.Add(duplicatedGrowthStage.Id);
                            }
                        }
                    }

                    // As with varieties, stages without a code are never reported as code
                    // duplicates.
                    if (string.IsNullOrEmpty(growthStage.Code) == false)
                    {
                        duplicatedGrowthStages.Clear();
                        duplicatedGrowthStages = ((List<GrowthStage>)crop.GrowthStages).FindAll(item => string.Compare(item.Code, growthStage.Code, System.StringComparison.CurrentCultureIgnoreCase) == 0 && (item.Id != growthStage.Id));

                        if (duplicatedGrowthStages.Count > 0)
                        {
                            foreach (GrowthStage duplicatedGrowthStage in duplicatedGrowthStages)
                            {
                                if (validatedGrowthStagesCodesIds.Contains(duplicatedGrowthStage.Id) == false)
                                {
                                    businessResult.EntitiesRef[crop].PropertiesRef["GrowthStages"].EntityChildRef[((List<GrowthStage>)crop.GrowthStages)[((List<GrowthStage>)crop.GrowthStages).FindIndex(item => item == duplicatedGrowthStage)]].PropertiesRef["Code"].Violations.Add(Data.BusinessErrorKindsPV.FieldRef.Unicity, Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.GrowthStageUnicityCode", duplicatedGrowthStage.Code);

                                    validatedGrowthStagesCodesIds.Add(duplicatedGrowthStage.Id);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
