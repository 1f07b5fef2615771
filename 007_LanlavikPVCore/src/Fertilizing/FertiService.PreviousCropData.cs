/*
 * Fills in or clears the nitrogen-related fields on a plot's FertiPlotDescription from crop
 * reference data: previous crop, undersown crop, previous climatic conditions, previous and
 * penultimate residues, and remains. Each method keys off an id on the description. When the id is
 * null or empty, the fields that depend on it are reset to null. Otherwise values come from crop
 * lists, from default tables read through FertiDalService.GetDefaultData, or from
 * CurrentFertiEngine. Load errors collect in the caller's BusinessResult, and the later IsSuccess
 * checks read that shared result, so an earlier failure also blocks later defaults.
 * InitializeRemainsData must initialize the engine before it derives dates from it.
 */
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System;

using Lanlavik;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Lookup;

using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Fertilizing.InitFerti;
using Lanlavik.PV.Core.Parcels.Plot;

using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.ServiceModel;

using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Fertilization Core Service
    /// </summary>
    public partial class FertiService : ServiceBase, IFertiService
    {
        #region private method

        /// <summary>
        /// Initialize previous crop data
        /// </summary>
        /// <param name="fertiPlot"></param>
        /// <param name="businessResult"></param>
        private static void InitializePreviousCropData(FertiPlot fertiPlot, BusinessResult businessResult)
        {
            // A null plot or description is left alone and nothing is written.
            if (fertiPlot?.FertiPlotDescription == null) { return; }

            // Without a previous crop, every field that only makes sense with one is reset,
            // including the undersown, meadow, date and GBRET fields, so none of them keeps a
            // value from an earlier choice.
            if (GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.PreviousCropId))
            {
                fertiPlot.FertiPlotDescription.PreviousYield = (decimal?)null;
                fertiPlot.FertiPlotDescription.PreviousYieldUnitId = (Guid?)null;
                fertiPlot.FertiPlotDescription.PreviousResiduesId = (int?)null;
                fertiPlot.FertiPlotDescription.PreviousPastureAgeGpId = (Guid?)null;
                fertiPlot.FertiPlotDescription.PrevMeadowFarmingModeId = (Guid?)null;
                fertiPlot.FertiPlotDescription.PreviousMeadowKindId = (Guid?)null;
                fertiPlot.FertiPlotDescription.PreviousDestructionDate = null;
                fertiPlot.FertiPlotDescription.PreviousYieldResidues = (decimal?)null;
                fertiPlot.FertiPlotDescription.PrevNBalanceStartingDate = (DateTime?)null;
                fertiPlot.FertiPlotDescription.PreviousUndersownCropId = (Guid?)null;
                fertiPlot.FertiPlotDescription.PreviousUndersownCropGrowthLevelId = (Guid?)null;
                fertiPlot.FertiPlotDescription.PrevUndersownCropDestructDate = (DateTime?)null;
                fertiPlot.FertiPlotDescription.PreviousRemainsAfterWinter = (decimal?)null;
                fertiPlot.FertiPlotDescription.PreviousHarvestingDate = (DateTime?)null;
                fertiPlot.FertiPlotDescription.GBRETPrevMeadowFarmingModeId = (Guid?)null;
                fertiPlot.FertiPlotDescription.GBRETPreviousPastureAgeId = (Guid?)null;
            }
            else
            {
                // Loads only the previous crop, at Details level, through a one-element id set, so
                // at most the first entry is used.
                var loadListService = new LoadListService();
                var lookupCropFilter = new LookupCropFilter
                {
                    IdsToLoad = new HashSet<Guid>()
                    {
                        fertiPlot.FertiPlotDescription.PreviousCropId.Value
                    },
                    LoadingLevel = LoadingLevel.Details,
                    DataKinds = DataKinds.Data,
                    CropInfoLevels = LookupCropInfoLevels.Default,
                } ;
                var previousLookupCropCollection = loadListService.LoadCrops(lookupCropFilter, null, out BusinessResult localBusinessResult);
                businessResult.Merge(localBusinessResult);
                // Merging first means IsSuccess also reflects failures recorded before this call;
                // either that or an empty result stops here and leaves the fields unchanged.
                if (!businessResult.IsSuccess || previousLookupCropCollection.IsNullOrEmpty()) return;

                var lookupCrop = previousLookupCropCollection[0];
                if (lookupCrop == null) { return; }

                // Seeds the previous yield, unit and residues id from the crop's reference values.
                // The yield residues are cleared here and set again below only when the residues
                // id is 3.
                fertiPlot.FertiPlotDescription.PreviousYield = lookupCrop.ObjectiveYield;

                fertiPlot.FertiPlotDescription.PreviousYieldUnitId = lookupCrop.YieldUnitId;
                fertiPlot.FertiPlotDescription.PreviousResiduesId = lookupCrop.ResiduesId;
                fertiPlot.FertiPlotDescription.PreviousYieldResidues = (decimal?)null;

                // True only for the codes "PTEMP" and "PPERM"; a null code counts as neither.
                var fertiCropCode = lookupCrop.FertiCropCode != null && (lookupCrop.FertiCropCode.Equals("PTEMP") || lookupCrop.FertiCropCode.Equals("PPERM"));

                // Those two codes and "JACH1"/"JACH2" all lose the N balance starting date, the
                // undersown crop fields and the harvesting date.
                if (fertiCropCode || (lookupCrop.FertiCropCode != null && (lookupCrop.FertiCropCode == "JACH1" || lookupCrop.FertiCropCode == "JACH2")))
                {
                    fertiPlot.FertiPlotDescription.PrevNBalanceStartingDate = (DateTime?)null;
                    fertiPlot.FertiPlotDescription.PreviousUndersownCropId = (Guid?)null;
                    fertiPlot.FertiPlotDescription.PreviousUndersownCropGrowthLevelId = (Guid?)null;
                    fertiPlot.FertiPlotDescription.PrevUndersownCropDestructDate = (DateTime?)null;
                    fertiPlot.FertiPlotDescription.PreviousHarvestingDate = (DateTime?)null;
                }

                // For "PTEMP"/"PPERM" the residues id is dropped and the method ends. The meadow
                // fields below are kept, and no residue or formula defaults are applied.
                if (fertiCropCode)
                {
                    fertiPlot.FertiPlotDescription.PreviousResiduesId = (int?)null;
                    return;
                }

                // Every other code, including a null one, clears the meadow, destruction-date,
                // remains-after-winter and GBRET fields.
                fertiPlot.FertiPlotDescription.PreviousPastureAgeGpId = (Guid?)null;
                fertiPlot.FertiPlotDescription.PrevMeadowFarmingModeId = (Guid?)null;
                fertiPlot.FertiPlotDescription.PreviousMeadowKindId = (Guid?)null;
                fertiPlot.FertiPlotDescription.PreviousDestructionDate = (DateTime?)null;
                fertiPlot.FertiPlotDescription.PreviousRemainsAfterWinter = (decimal?)null;

                fertiPlot.FertiPlotDescription.GBRETPrevMeadowFarmingModeId = (Guid?)null;
                fertiPlot.FertiPlotDescription.GBRETPreviousPastureAgeId = (Guid?)null;

                // Residues id 3 takes its value from the CropYieldResidues default table, keyed by
                // the previous crop id. The stored value is divided by 1000, so 2500 becomes 2.5.
                // If the lookup fails or lacks the key, the field stays null.
                if (fertiPlot.FertiPlotDescription.PreviousResiduesId == 3)
                {
                    const string getTableName = "CropYieldResidues";
                    var defaultCropYieldResidues = FertiDalService.GetDefaultData<decimal?>(getTableName, new List<Guid>
                    {
                        fertiPlot.FertiPlotDescription.PreviousCropId.Value,
                    }, businessResult);

                    if(businessResult.IsSuccess && defaultCropYieldResidues.IsNotNullOrEmpty() && defaultCropYieldResidues.ContainsKey(fertiPlot.FertiPlotDescription.PreviousCropId.Value)) {
                        fertiPlot.FertiPlotDescription.PreviousYieldResidues = defaultCropYieldResidues[fertiPlot.FertiPlotDescription.PreviousCropId.Value] / new decimal(1000);
                    } else {
                        fertiPlot.FertiPlotDescription.PreviousYieldResidues = (decimal?)null;
                    }
                }

                // FertiPlotNResult may be null. Without a main formula code, no formula-specific
                // default is applied.
                var mainFormulaCode = fertiPlot.FertiPlotDescription?.FertiPlotNResult?.MainFormulaCode;

                if (string.IsNullOrEmpty(mainFormulaCode)) return;

                if (mainFormulaCode == FertiMainFormulaCode.F_X_PCN)
                {
                    // Unlike the residues value, the remains-after-winter default is copied
                    // without scaling.
                    const string getTableName = "DefaultRemainsAfterWinter";
                    var defaultRemainsAfterWinter = FertiDalService.GetDefaultData<decimal?>(getTableName, new List<Guid> { fertiPlot.FertiPlotDescription.PreviousCropId.Value, }, businessResult);
                    if (businessResult.IsSuccess && defaultRemainsAfterWinter.IsNotNullOrEmpty() && defaultRemainsAfterWinter.ContainsKey(fertiPlot.FertiPlotDescription.PreviousCropId.Value))
                    {
                        fertiPlot.FertiPlotDescription.PreviousRemainsAfterWinter = defaultRemainsAfterWinter[fertiPlot.FertiPlotDescription.PreviousCropId.Value];
                    }
                    else
                    {
                        fertiPlot.FertiPlotDescription.PreviousRemainsAfterWinter = (decimal?)null;
                    }
                }
                else if (mainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW || mainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW)
                {
                    // Under the two CAU formulas, the N balance starting date follows from the
                    // previous crop's estimated sowing date. Without one, the date keeps whatever
                    // value it already has.
                    var previousCropSowingDate = lookupCrop.EstimatedSowingDate;
                    if (previousCropSowingDate != null)
                    {
                        var month = 4;
                        var day = 1;

                        // Year 1 is used on both sides so only month and day are compared. The
                        // range from 1 September through 31 March wraps the year end and selects
                        // 15 February; any other sowing day keeps 1 April.
                        if ((new DateTime(1, previousCropSowingDate.Value.Month, previousCropSowingDate.Value.Day) >= new DateTime(1, 9, 1)) ||
                            (new DateTime(1, previousCropSowingDate.Value.Month, previousCropSowingDate.Value.Day) <= new DateTime(1, 3, 31)))
                        {
                            month = 2;
                            day = 15;
                        }

                        // The start falls in the year before the harvest year. For harvest year
                        // code Y, a 10 October sowing gives 15 February of Y-1, and a 5 May sowing
                        // gives 1 April of Y-1.
                        fertiPlot.FertiPlotDescription.PrevNBalanceStartingDate = new DateTime(fertiPlot.FertiPlotDescription.HarvestYearCode - 1, month, day);
                    }
                }
            }
        }

        /// <summary>
        /// Initialize undersown crop data
        /// </summary>
        /// <param name="fertiPlot"></param>
        /// <param name="fertiEngineData"></param>
        /// <param name="businessResult"></param>
        private static void InitializeUndersownCropData(FertiPlot fertiPlot, FertiEngineData fertiEngineData, BusinessResult businessResult)
        {
            // Unlike the previous-crop method, there is no null guard here, so
            // FertiPlotDescription must be set. Without an undersown crop, its dates, growth level
            // and GBRET fields are cleared.
            if (GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.UndersownCropId))
            {
                fertiPlot.FertiPlotDescription.UndersownCropSowingDate = (DateTime?)null;
                fertiPlot.FertiPlotDescription.UndersownCropDestructionDate = (DateTime?)null;
                fertiPlot.FertiPlotDescription.UndersownCropGrowthLevelId = (Guid?)null;
                fertiPlot.FertiPlotDescription.GBRETUndersownCropPulseCropRateId = (Guid?)null;
                fertiPlot.FertiPlotDescription.GBRETUndersownCropKindId = (Guid?)null;
            }
            else
            {
                // Loads the undersown crop by id at Basic level. Errors go straight into
                // businessResult, and any violation, including an earlier one, skips the date
                // defaults.
                var filter = new CropFilter
                {
                    CropInfoLevels = CropInfoLevels.Crop,
                    CropId = fertiPlot.FertiPlotDescription.UndersownCropId.Value,
                    LoadingLevel = LoadingLevel.Basic
                };
                var cropList = Lanlavik.PV.Core.List.Crop.CropDalService.LoadCrops(filter, null, businessResult);

                if (!businessResult.HasViolations() && cropList.IsNotNullOrEmpty())
                {
                    var undersownCrop = cropList[0];

                    // Only month and day of the crop's estimated sowing date are kept, and they
                    // are placed in the year before FertiEngineDataIn.HarvestYear, which must have
                    // a value.
                    if (undersownCrop.CropDescription.EstimatedSowingDate != null)
                    {
                        fertiPlot.FertiPlotDescription.UndersownCropSowingDate = PlotRule.ConvertDate(
                            (int)fertiEngineData.FertiEngineDataIn.HarvestYear.Value - 1,
                            undersownCrop.CropDescription.EstimatedSowingDate.Value.Month,
                            undersownCrop.CropDescription.EstimatedSowingDate.Value.Day);
                    }
                    else
                    {
                        // With no estimated date, the sowing date is reset to null rather than
                        // kept.
                        fertiPlot.FertiPlotDescription.UndersownCropSowingDate = new DateTime?();
                    }

                    if (undersownCrop.CropDescription.EstimatedHarvestDate != null)
                    {
                        // The destruction date is built from the crop's estimated harvest date the
                        // same way, also in the year before harvest.
                        fertiPlot.FertiPlotDescription.UndersownCropDestructionDate = PlotRule.ConvertDate(
                            (int)fertiEngineData.FertiEngineDataIn.HarvestYear.Value - 1,
                            undersownCrop.CropDescription.EstimatedHarvestDate.Value.Month,
                            undersownCrop.CropDescription.EstimatedHarvestDate.Value.Day);
                    }
                    else
                    {
                        fertiPlot.FertiPlotDescription.UndersownCropDestructionDate = new DateTime?();
                    }

                    // Both dates start in the same year, so a sowing that falls after the
                    // destruction date moves destruction one year on. For example, a 1 September
                    // sowing with a 1 March destruction, both in Y-1, turns the destruction into 1
                    // March of Y.
                    if (fertiPlot.FertiPlotDescription.UndersownCropSowingDate != null && fertiPlot.FertiPlotDescription.UndersownCropDestructionDate != null &&
                        DateHelper.IsGreaterThan(fertiPlot.FertiPlotDescription.UndersownCropSowingDate.Value, fertiPlot.FertiPlotDescription.UndersownCropDestructionDate.Value, DateComparisonType.Date))
                    {
                        fertiPlot.FertiPlotDescription.UndersownCropDestructionDate = fertiPlot.FertiPlotDescription.UndersownCropDestructionDate.Value.AddYears(1);
                    }
                }
            }
        }

        /// <summary>
        /// Initialize the previous climatic conditions data
        /// </summary>
        /// <param name="fertiPlot"></param>
        private void InitializePreviousClimaticConditionsData(FertiPlot fertiPlot)
        {
            // Without previous climatic conditions, only the mineralized nitrogen is cleared.
            // Otherwise it is recomputed with the climatic-conditions flag set.
            if (GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.PreviousClimaticConditionsId))
            {
                fertiPlot.FertiPlotDescription.PreviousMineralizedNitrogen = (decimal?)null;
            }
            else
            {
                InitializePreviousMineralizedNitrogen(fertiPlot, true);
            }
        }

        /// <summary>
        /// Initialize minerlaized nitrogen
        /// </summary>
        /// <param name="fertiPlot"></param>
        /// <param name="doInitByPreviousClimaticConditions"></param>
        private void InitializePreviousMineralizedNitrogen(FertiPlot fertiPlot, bool doInitByPreviousClimaticConditions)
        {
            // The calculation is done by InitFertiRemains, built around the helper service's Value
            // and reading CurrentFertiEngine. That engine must already hold the plot's data.
            new InitFertiRemains(_fertiInitHelperService.Value).InitPreviousMineralizedNitrogen(fertiPlot, CurrentFertiEngine, doInitByPreviousClimaticConditions);
        }

        /// <summary>
        /// Initialize penultimate residues data
        /// </summary>
        /// <param name="fertiPlot"></param>
        /// <param name="businessResult"></param>
        private static void InitializePenultimateResiduesData(FertiPlot fertiPlot, BusinessResult businessResult)
        {
            // Cleared first, so the value stays null unless the residues id is 3, a penultimate
            // crop is set and the default lookup succeeds.
            fertiPlot.FertiPlotDescription.PenultimateYieldResidues = (decimal?)null;

            if (fertiPlot.FertiPlotDescription.PenultimateResiduesId == 3 && !GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.PenultimateCropId))
            {
                const string getTableName = "CropYieldResidues";
                // Reads the same CropYieldResidues table as the previous-crop path, keyed by the
                // penultimate crop id, and scales by 1000 the same way.
                var defaultCropYieldResidues = FertiDalService.GetDefaultData<decimal?>(getTableName, new List<Guid> { fertiPlot.FertiPlotDescription.PenultimateCropId.Value, }, businessResult);

                if (businessResult.IsSuccess && defaultCropYieldResidues.IsNotNullOrEmpty())
                {
                    fertiPlot.FertiPlotDescription.PenultimateYieldResidues = defaultCropYieldResidues[fertiPlot.FertiPlotDescription.PenultimateCropId.Value] / new decimal(1000);
                }
            }
        }

        /// <summary>
        /// intitalize previous red of CropYieldResidues
        /// </summary>
        /// <param name="fertiPlot"></param>
        /// <param name="businessResult"></param>
        private static void InitializePreviousResiduesData(FertiPlot fertiPlot, BusinessResult businessResult)
        {
            // Recomputes only the previous yield residues from the current PreviousResiduesId,
            // without reloading the crop. It is cleared first, so any other residues id leaves it
            // null.
            fertiPlot.FertiPlotDescription.PreviousYieldResidues = (decimal?)null;

            if (fertiPlot.FertiPlotDescription.PreviousResiduesId == 3 && !GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.PreviousCropId))
            {
                const string getTableName = "CropYieldResidues";
                // Same table and the same division by 1000 as in InitializePreviousCropData, keyed
                // by the previous crop id.
                var defaultCropYieldResidues = FertiDalService.GetDefaultData<decimal?>(getTableName, new List<Guid> { fertiPlot.FertiPlotDescription.PreviousCropId.Value, }, businessResult);

                if (businessResult.IsSuccess && defaultCropYieldResidues.IsNotNullOrEmpty())
                {
                    fertiPlot.FertiPlotDescription.PreviousYieldResidues = defaultCropYieldResidues[fertiPlot.FertiPlotDescription.PreviousCropId.Value] / new decimal(1000);
                }
            }
        }

        /// <summary>
        /// Initialize the remains data
        /// </summary>
        /// <param name="fertiPlot"></param>
        /// <param name="fertiEngineData"></param>
        /// <param name="businessResult"></param>
        private void InitializeRemainsData(FertiPlot fertiPlot, FertiEngineData fertiEngineData, BusinessResult businessResult)
        {
            // Estimated remains are cleared, and winter pluviometry is reset to the default entry
            // of the winter rainfall list.
            fertiPlot.FertiPlotDescription.EstimatedRemains = (decimal?)null;
            fertiPlot.FertiPlotDescription.WinterPluviometryId = _fertiListDataHelperService.Value.GetFertiListDataDefaultId(FertiListDataKind.WinterRainfalls, businessResult);

            //Compute Residue Analys Date to intitalializeFertiEngineData 
            CurrentFertiEngine.Initialize(fertiEngineData, FertiElements.Nitrogen);
            // The engine is initialized for nitrogen just before this. The residue analysis date
            // is read from it, and the N balance starting date is derived from that date, so the
            // order matters. FertiPlotNResult must be non-null here.
            fertiPlot.FertiPlotDescription.ResiduAnalysisDate = InitFertiRemains.InitResiduAnalysisDate(CurrentFertiEngine);
            fertiPlot.FertiPlotDescription.NBalanceStartingDate = InitFertiCrop.InitNBalanceStartingDate(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode, fertiPlot.FertiPlotDescription.ResiduAnalysisDate, CurrentFertiEngine);


            // The measured NH4 and NO3 horizon inputs and the start-of-winter remains are cleared
            // before the previous mineralized nitrogen is recomputed.
            fertiPlot.FertiPlotDescription.InputRemainsNH4Horizon1 = null;
            fertiPlot.FertiPlotDescription.InputRemainsNH4Horizon2 = null;
            fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon1 = null;
            fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon2 = null;
            fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon3 = null;
            fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon4 = null;
            fertiPlot.FertiPlotDescription.RemainsBegWinter = null;

            //Initialize previous minerlaized nitrogen
            InitializePreviousMineralizedNitrogen(fertiPlot, true);
        }

        #endregion private method
    }
}
