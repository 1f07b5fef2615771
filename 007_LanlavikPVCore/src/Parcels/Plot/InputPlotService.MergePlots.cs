/*
 * Merges plots for the input plot service and offers static helpers that bring a destination plot,
 * copied from a source plot, into line with its new harvest year: map object, image, PAC
 * declaration, crop and description. Each helper changes the destination in place. The helpers
 * read the source plot and dictionaries that map source ids to destination ids, so a lookup misses
 * whenever the matching main plot, islet or map object has not been entered yet. MergePlots
 * validates the combined added, merged and modified plots and gathers the fertilization data of
 * the plots being deleted. It then runs a PlotMerger that records the changes and carries the
 * fertilization data over to the merged plots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Rights;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Fertilizing;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotService : ServiceBase, IInputPlotService
    {
        #region IInputPlotService


        /// <summary>
        /// Gives the destination its own map object id and records in plotMapObjectIdAssociations
        /// which source map object it stems from, as new id to source id. A source with a map
        /// object yields a fresh id, except for destinations of kind Other, which get Guid.Empty
        /// and no association. A source without one gives an id only to a Fallow destination whose
        /// main plot among plotsToAdd already has one.
        /// </summary>
        private static void UpdatePlotMap(Common.Parcels.Plot.Plot sourcePlot, Common.Parcels.Plot.Plot destinationPlot, Dictionary<Guid, Guid> plotMapObjectIdAssociations, IEnumerable<Common.Parcels.Plot.Plot> plotsToAdd)
        {
            var destinationPlotKind = (PVPlotKinds)destinationPlot.PlotCrop.PVPlotKindId;
            if (!sourcePlot.MapObjectId.IsNullOrEmpty())
            {
                if (destinationPlotKind != PVPlotKinds.Other)
                {
                    destinationPlot.MapObjectId = Guid.NewGuid();
                    // Dictionary.Add throws on a duplicate key, but the key here is a freshly
                    // generated Guid, so each call adds one entry.
                    plotMapObjectIdAssociations.Add(destinationPlot.MapObjectId, sourcePlot.MapObjectId);
                }
                else
                {
                    destinationPlot.MapObjectId = Guid.Empty;
                }
            }
            else if (destinationPlotKind == PVPlotKinds.Fallow) 
            {
                // The main plot is found by id in plotsToAdd, so it must already have passed
                // through this method for its new MapObjectId to be a key of the associations;
                // otherwise the fallow still gets a new id but no association.
                var mainPlotInMapObject = plotsToAdd.FirstOrDefault(plot => destinationPlot.PlotCrop.MainPlotId == plot.Id);
                if (mainPlotInMapObject is not null && !mainPlotInMapObject.MapObjectId.IsNullOrEmpty())
                {
                    destinationPlot.MapObjectId = Guid.NewGuid();
                    if (plotMapObjectIdAssociations.ContainsKey(mainPlotInMapObject.MapObjectId))
                    {
                        // Chains the lookup so the fallow's new id points to the same source map
                        // object as its main plot's new id: if main plot id N maps to source S,
                        // the fallow's new id F is recorded as F to S.
                        plotMapObjectIdAssociations.Add(destinationPlot.MapObjectId, plotMapObjectIdAssociations[mainPlotInMapObject.MapObjectId]);
                    }
                }
            }
        }

        /// <summary>
        /// Fills in an image only when the destination has none (Guid.Empty) and parameters offer
        /// images; an existing image id is kept, and with an empty image list the id stays
        /// Guid.Empty. PlotRule.GetImageId picks the image by plot kind.
        /// </summary>
        private static void UpdatePlotImage(Common.Parcels.Plot.Plot destinationPlot, ParcelsGenerationParameters parameters)
        {
            if (destinationPlot.PlotDescription.ImageId == Guid.Empty)
            {
                var destinationPlotKind = (PVPlotKinds)destinationPlot.PlotCrop.PVPlotKindId;
                if (parameters.Images.Any())
                {
                    destinationPlot.PlotDescription.ImageId = PlotRule.GetImageId(parameters.Images, destinationPlotKind);
                }
            }
        }

        /// <summary>
        /// Rebuilds the destination's PAC declaration as a new PlotPAC object, so PlotPAC is never
        /// null afterwards, even when the destination had none.
        /// </summary>
        private static void UpdatePlotPAC(Common.Parcels.Plot.Plot destinationPlot, Dictionary<Guid?, Guid?> mainPlotsDictionnary, int harvestYearDestinationId)
        {
            var ploughingPeriodId = destinationPlot.PlotPAC?.PloughingPeriodId;

            // For destination harvest years at or past the threshold in the condition, ploughing
            // period ids 2 to 15 are shifted up by 13, so 2 becomes 15 and 15 becomes 28, while 1,
            // 16 or null are kept. Only the perennial branch below uses the shifted value.
            if (harvestYearDestinationId >= 2024 && ploughingPeriodId != null && ploughingPeriodId >= 2 && ploughingPeriodId <= 15)
            {
                ploughingPeriodId = (short)(ploughingPeriodId + 13);
            }

            // Perennial crops keep nearly all of the previous declaration. OrganicFarmingInvolve,
            // Agroforestry and SeedDestination fall back to No, No and TenPercent when there was
            // no previous PlotPAC. PPConversion, PPPlowing and MandatoryReimplantation are always
            // reset.
            if (destinationPlot.PlotCrop.IsCropPerennial == 1)
            {
                destinationPlot.PlotPAC = new PlotPAC()
                {
                    PACCropId = destinationPlot.PlotPAC?.PACCropId,
                    PACNumber = destinationPlot.PlotPAC?.PACNumber,
                    PACSpecificationId = destinationPlot.PlotPAC?.PACSpecificationId,
                    PACAssociatedPlotSpecificationId = destinationPlot.PlotPAC?.PACAssociatedPlotSpecificationId,
                    InterplantingPACCrop1Id = destinationPlot.PlotPAC?.InterplantingPACCrop1Id,
                    InterplantingPACCrop2Id = destinationPlot.PlotPAC?.InterplantingPACCrop2Id,
                    InterplantingPACCrop3Id = destinationPlot.PlotPAC?.InterplantingPACCrop3Id,
                    IsSeedDestination = destinationPlot.PlotPAC?.IsSeedDestination,
                    IsOrganicFarmingManaged = destinationPlot.PlotPAC?.IsOrganicFarmingManaged,
                    OrganicFarmingInvolve = destinationPlot.PlotPAC?.OrganicFarmingInvolve ?? OrganicFarmingInvolve.No,
                    IsOrganicMarketManaged = destinationPlot.PlotPAC?.IsOrganicMarketManaged,
                    MAEC1 = destinationPlot.PlotPAC?.MAEC1,
                    MAEC2 = destinationPlot.PlotPAC?.MAEC2,
                    MAEC3 = destinationPlot.PlotPAC?.MAEC3,
                    MAECTarget1 = destinationPlot.PlotPAC?.MAECTarget1,
                    MAECTarget2 = destinationPlot.PlotPAC?.MAECTarget2,
                    MAECTarget3 = destinationPlot.PlotPAC?.MAECTarget3,
                    Agroforestry = destinationPlot.PlotPAC?.Agroforestry ?? Common.Parcels.Agroforestry.No,
                    IAEKindId = destinationPlot.PlotPAC?.IAEKindId,
                    IsAnnualCropsManaged = destinationPlot.PlotPAC?.IsAnnualCropsManaged,
                    SeedDestination = destinationPlot.PlotPAC?.SeedDestination ?? Common.Parcels.SeedDestination.TenPercent,
                    SIEBorderLength = destinationPlot.PlotPAC?.SIEBorderLength,
                    IsGrassSystemMeasureTargetArea = destinationPlot.PlotPAC?.IsGrassSystemMeasureTargetArea,
                    PPConversion = null,
                    PPPlowing = null,
                    PRVCommitment = destinationPlot.PlotPAC?.PRVCommitment,
                    IsUnderCoverAllYearCultivated = destinationPlot.PlotPAC?.IsUnderCoverAllYearCultivated,
                    IsUnderCoverPartYearCultivated = destinationPlot.PlotPAC?.IsUnderCoverPartYearCultivated,
                    IsCertifiedSeed = destinationPlot.PlotPAC?.IsCertifiedSeed,
                    IsFarmerSeed = destinationPlot.PlotPAC?.IsFarmerSeed,
                    IsUnderForestCover = destinationPlot.PlotPAC?.IsUnderForestCover,
                    IsCropForDehydratation = destinationPlot.PlotPAC?.IsCropForDehydratation,
                    IsUkraineExemption = destinationPlot.PlotPAC?.IsUkraineExemption,
                    PloughingPeriodId = ploughingPeriodId,
                    InterplantingCoverId = destinationPlot.PlotPAC?.InterplantingCoverId,
                    SecondaryPACCropId = destinationPlot.PlotPAC?.SecondaryPACCropId,
                    OrchardPlantingDateId = destinationPlot.PlotPAC?.OrchardPlantingDateId,
                    HempCultivationDestinationId = destinationPlot.PlotPAC?.HempCultivationDestinationId,
                    MandatoryReimplantation = false,
                    IsDeclaredAsIAE = destinationPlot.PlotPAC?.IsDeclaredAsIAE,
                    NonUseOfPhyto = destinationPlot.PlotPAC?.NonUseOfPhyto
                };
            }
            else
            {
                // Any other IsCropPerennial value keeps only the PAC number, the associated plot
                // specification and the IAE kind; every other PAC field, the ploughing period
                // included, starts empty.
                destinationPlot.PlotPAC = new PlotPAC
                {
                    PACNumber = destinationPlot.PlotPAC?.PACNumber,
                    PACAssociatedPlotSpecificationId = destinationPlot.PlotPAC?.PACAssociatedPlotSpecificationId,
                    IAEKindId = destinationPlot.PlotPAC?.IAEKindId
                };
            }
            // The associated plot specification is translated through mainPlotsDictionnary, the
            // same map used for main plot ids; an id missing from the map is left unchanged. The
            // null test comes first because a Dictionary rejects a null key.
            if (destinationPlot.PlotPAC?.PACAssociatedPlotSpecificationId != null && mainPlotsDictionnary.TryGetValue(destinationPlot.PlotPAC.PACAssociatedPlotSpecificationId, out var associatedPlotSpecificationId))
            {
                destinationPlot.PlotPAC.PACAssociatedPlotSpecificationId = associatedPlotSpecificationId;
            }
        }

        /// <summary>
        /// Prepares the crop part of the destination for the new year: the harvest date and
        /// realized yield locks and the realized yield itself are always cleared, crop data is
        /// wiped when doResetCropsRelatedDatas is set, the planned next crop may become the crop,
        /// and the main plot id is remapped.
        /// </summary>
        private static void UpdatePlotCrop(Common.Parcels.Plot.Plot  sourcePlot, Common.Parcels.Plot.Plot  destinationPlot, ParcelsGenerationParameters parameters, Dictionary<Guid?, Guid?> mainPlotsDictionnary, bool doResetCropsRelatedDatas)
        {
            var destinationPlotKind = EnumHelperPV.EnumValueOf<PVPlotKinds>(destinationPlot.PlotCrop.PVPlotKindId.ToString(System.Globalization.CultureInfo.CurrentCulture));
            // The sowing date lock is released only for annual source crops not attached to an
            // Atlas; perennial or Atlas-attached sources keep the lock copied with the plot.
            if (sourcePlot.PlotCrop.IsCropPerennial == (short)ParcelType.Annual && sourcePlot.PlotCrop.AttachmentKind != AttachmentKind.Atlas)
            {
                destinationPlot.PlotCrop.IsSowingDateLocked = 0;
            }
            destinationPlot.PlotCrop.IsHarvestingDateLocked = 0;
            destinationPlot.PlotCrop.IsRealizedYieldLocked = 0;
            destinationPlot.PlotCrop.RealizedYield = null;
            destinationPlot.PlotCrop.RealizedYieldUnitId = null;
            // The reset also sets IsCropPerennial to 0 and clears the image id, so UpdatePlotPAC,
            // if called afterwards, treats the plot as non-perennial, and UpdatePlotImage may
            // choose a new image.
            if (doResetCropsRelatedDatas)
            {
                destinationPlot.PlotCrop.CropId = null;
                destinationPlot.PlotCrop.FertiCropId = null;
                destinationPlot.PlotCrop.CropName = "";
                destinationPlot.PlotDescription.ImageId = Guid.Empty;
                destinationPlot.PlotCrop.EstimatedSowingDate = null;
                destinationPlot.PlotCrop.EstimatedHarvestingDate = null;
                destinationPlot.PlotCrop.EstimatedDestructionDate = null;
                destinationPlot.PlotCrop.SowingDate = null;
                destinationPlot.PlotCrop.HarvestingDate = null;
                destinationPlot.PlotCrop.DestructionDate = null;
                destinationPlot.PlotCrop.VarietyId = null;
                destinationPlot.PlotCrop.CropDestinationId = null;
                destinationPlot.PlotCrop.IsGrazedByDairyCows = false;
                destinationPlot.PlotCrop.ObjectiveYield = null;
                destinationPlot.PlotCrop.YieldUnitId = null;
                destinationPlot.PlotCrop.RegrowthId = null;
                destinationPlot.PlotCrop.ResiduesId = null;
                destinationPlot.PlotCrop.ResidueYield = null;
                destinationPlot.PlotCrop.ResidueYieldUnitId = null;
                destinationPlot.PlotCrop.IsExportedGrapeStalks = false;
                destinationPlot.PlotCrop.IsCropPerennial = 0;
            }


            // When crops are not kept and generation moves exactly one year ahead, a CropYear
            // destination takes the source's planned next crop. This runs after the reset, so it
            // overrides the cleared CropId; with a YearDelta of 2 or another kind, the crop stays
            // as set above.
            if (parameters.ParcelsGenerationSettings.IsCropsKept == 0 && destinationPlotKind == PVPlotKinds.CropYear && parameters.YearDelta == 1)
            {
                if (sourcePlot.PlotCrop.NextCropId != null)
                {
                    destinationPlot.PlotCrop.CropId = sourcePlot.PlotCrop.NextCropId;
                }
            }

            // Without kept crops, the planned next crop is dropped in every case, after it may
            // have been used just above.
            if (parameters.ParcelsGenerationSettings.IsCropsKept == 0)
            {
                destinationPlot.PlotCrop.NextCropId = null;
            }

            // The main plot is looked up in the source-to-destination map; a main plot not yet
            // copied leaves the copy its own main plot, as CopyPlotToPlot does.
            mainPlotsDictionnary.TryGetValue(sourcePlot.PlotCrop.MainPlotId, out var mainPlotId);
            destinationPlot.PlotCrop.MainPlotId = mainPlotId ?? destinationPlot.Id;

        }


        /// <summary>
        /// Prepares the description part of the destination: the islet is remapped, identifiers and
        /// diary data are cleared, the harvest year is set, the EDI code marker is adjusted to the
        /// plot kind, the link to the previous year's plot is set and a new SupportId is generated.
        /// </summary>
        private static void UpdatePlotDescription(Common.Parcels.Plot.Plot sourcePlot, Common.Parcels.Plot.Plot destinationPlot, ParcelsGenerationParameters parameters, bool doResetCropsRelatedDatas)
        {
            Guid? isletIdDestination = null;
            // An islet missing from parameters.IsletsDictionnary, or a source without an islet,
            // leaves the destination with a null islet.
            if (sourcePlot.PlotDescription.IsletId != null && parameters.IsletsDictionnary.ContainsKey(sourcePlot.PlotDescription.IsletId.Value))
                isletIdDestination = parameters.IsletsDictionnary[sourcePlot.PlotDescription.IsletId.Value];

            var destinationPlotKind = EnumHelperPV.EnumValueOf<PVPlotKinds>(destinationPlot.PlotCrop.PVPlotKindId.ToString(System.Globalization.CultureInfo.CurrentCulture));


            destinationPlot.PlotDescription.ExternalId = string.Empty;
            destinationPlot.PlotDescription.TraceabilityCode = string.Empty;
            destinationPlot.PlotDescription.IsletId = isletIdDestination;
            destinationPlot.PlotDescription.HarvestYearId = parameters.HarvestYearDestination.Id;
            // For solution country code GB, the traceability code cleared just above is copied
            // back from the source; elsewhere it stays empty.
            if (FunctionManagerServerHelper.GetSolutionCountryCode() == "GB" && sourcePlot.PlotDescription is not null)
            {
                destinationPlot.PlotDescription.TraceabilityCode = sourcePlot.PlotDescription.TraceabilityCode;
            }
            // Fallow and Other plots swap the marker character of the EDI code in opposite
            // directions: a Fallow has every '$' replaced by '#', an Other every '#' by '$', so
            // "A$1" on a Fallow becomes "A#1".
            if (destinationPlotKind == PVPlotKinds.Fallow)
            {
                destinationPlot.PlotDescription.EDICode = destinationPlot.PlotDescription.EDICode.Replace("$", "#");
            }
            if (destinationPlotKind == PVPlotKinds.Other)
            {
                destinationPlot.PlotDescription.EDICode = destinationPlot.PlotDescription.EDICode.Replace("#", "$");
            }
            // The previous plot link is kept only for consecutive years: with source year Y and
            // destination year Y+1 it points to the source's main plot, while a two-year gap or an
            // Other plot leaves it null.
            if (destinationPlotKind != PVPlotKinds.Other && parameters.SourceYearId == parameters.HarvestYearDestination.YearId - 1)
            { 
                destinationPlot.PlotDescription.PreviousPlotId = sourcePlot.PlotCrop.MainPlotId; 
            }
            else 
            { 
                destinationPlot.PlotDescription.PreviousPlotId = null; 
            }
            // A new SupportId is generated on every call, so the copy never shares it with its
            // source.
            destinationPlot.PlotDescription.SupportId = Guid.NewGuid();

            destinationPlot.PlotDescription.OADFertilizingId = null;
            destinationPlot.PlotDescription.OADPhytoKindIds = null;

            destinationPlot.PlotDescription.FertilizerDiaryComment = string.Empty;
            destinationPlot.PlotDescription.PhytoDiaryComment = string.Empty;
            destinationPlot.PlotDescription.BloomingDate = null;

            // Nitrogen balance and planning fields are cleared only on reset; the remains analysis
            // fields below are cleared in every case.
            if (doResetCropsRelatedDatas)
            {
                destinationPlot.PlotDescription.NCropNeed = null;
                destinationPlot.PlotDescription.PlannedRotation = "";
                destinationPlot.PlotDescription.NFarmLaborMineralisation = null;
                destinationPlot.PlotDescription.NGreenFertilizer = null;
                destinationPlot.PlotDescription.NIrrigation = null;
                destinationPlot.PlotDescription.ProductionKindId = null;
                destinationPlot.PlotDescription.SoilConservation = "";
                destinationPlot.PlotDescription.PhytoPreventiveMeasure = "";
            }

            destinationPlot.PlotDescription.RemainsAnalysisDate = null;
            destinationPlot.PlotDescription.CorrectedRemains = null;
        }

        /// <summary>
        /// Loads the fertilization plots of the plots about to be deleted and picks the one with
        /// the largest surface. Its compute-tool-use flag and advice description are returned
        /// together with the whole collection.
        /// </summary>
        private static (FertiPlotCollection fertiPlots, bool computeToolUse, OADDescription oadDescription) GetFertiDataForMergePlots(HashSet<Guid> deletedPlotIds, BusinessResult<List<PlotChange>> businessResult)
        {
            FertiPlotCollection fertiPlots = FertiDalService.LoadFertiPlots(new FertiPlotFilter()
            {
                IsFertiPlotCreating = false,
                LoadingLevel = LoadingLevel.Full,
                PlotIds = deletedPlotIds,
                FertiPlotInfoLevels = FertiPlotInfoLevels.Surface | FertiPlotInfoLevels.Description
            }, businessResult);

            int idxFertiPlotMaxSurface = -1;
            // Starting at decimal.MinValue lets the first plot always win, so the index stays -1
            // only for an empty collection. The strict > keeps the first of equal surfaces, so
            // surfaces 3.2, 5.0, 5.0 select index 1.
            decimal maxSurface = decimal.MinValue;
            bool computeToolusePlotMaxSurface = false;
            for (int i = 0; i < fertiPlots.Count; i++)
            {
                if (fertiPlots[i].PlotSurfaces.Surface > maxSurface)
                {
                    maxSurface = fertiPlots[i].PlotSurfaces.Surface;
                    idxFertiPlotMaxSurface = i;
                    computeToolusePlotMaxSurface = fertiPlots[i].FertiPlotDescription.ComputeToolUse;
                }
            }

            // With no ferti plot, the returned description stays a new, empty OADDescription and
            // the flag stays false.
            OADDescription oadDescription = new OADDescription();

            if (idxFertiPlotMaxSurface != -1)
            {
                // The largest plot's advice is copied.
                oadDescription.OADFertilizingId = fertiPlots[idxFertiPlotMaxSurface].OADDescription.OADFertilizingId;
                oadDescription.OADFarmstarVariety = fertiPlots[idxFertiPlotMaxSurface].OADDescription.OADFarmstarVariety;
                oadDescription.OADSowingDensity = fertiPlots[idxFertiPlotMaxSurface].OADDescription.OADSowingDensity;
                oadDescription.OADVarietyOutletId = fertiPlots[idxFertiPlotMaxSurface].OADDescription.OADVarietyOutletId;
                oadDescription.OADSpaceBetweenRanks = fertiPlots[idxFertiPlotMaxSurface].OADDescription.OADSpaceBetweenRanks;
                oadDescription.OADFarmstarCropAssociatedId = fertiPlots[idxFertiPlotMaxSurface].OADDescription.OADFarmstarCropAssociatedId;
                oadDescription.OADFarmstarRecoveryEstimateId = fertiPlots[idxFertiPlotMaxSurface].OADDescription.OADFarmstarRecoveryEstimateId;
                oadDescription.OADPlowing = fertiPlots[idxFertiPlotMaxSurface].OADDescription.OADPlowing;
                oadDescription.OADFertilizingWidth = fertiPlots[idxFertiPlotMaxSurface].OADDescription.OADFertilizingWidth;
                oadDescription.OADModulationFile = fertiPlots[idxFertiPlotMaxSurface].OADDescription.OADModulationFile;
                oadDescription.OADAbelioOption = fertiPlots[idxFertiPlotMaxSurface].OADDescription.OADAbelioOption;
                oadDescription.OADOrganicInputFrequencyNResult = fertiPlots[idxFertiPlotMaxSurface].OADDescription.OADOrganicInputFrequencyNResult;
            }

            return (fertiPlots, computeToolusePlotMaxSurface, oadDescription);
        }

        #endregion
        /// <summary>
        /// Validates and applies a plot merge in one pass, returning the recorded plot changes as
        /// Value on success, or the violations otherwise. mergedPlots and deletedPlotIds must not
        /// be null; addedPlots and modifiedPlots may be null or empty.
        /// </summary>
        public BusinessResult<List<PlotChange>> MergePlots(PlotCollection addedPlots, PlotCollection mergedPlots, PlotCollection modifiedPlots, List<PVMapObject> newMapObjects, Guid sheetId, HashSet<Guid> deletedPlotIds, HashSet<Guid> mapObjectToDelete)
        {
            ParameterHelper.CheckNullParameter(mergedPlots, nameof(mergedPlots));
            ParameterHelper.CheckNullParameter(deletedPlotIds, nameof(deletedPlotIds));

            BusinessResult<List<PlotChange>> businessResult = new BusinessResult<List<PlotChange>>();
            // The function rights are loaded once and handed to the merger.
            var functions = ComputeRightDalService.GetFunctions(null, businessResult);

            // All participating plots, merged first, then added, then modified, are gathered into
            // one collection so that code updates and checks run across the whole set.
            var result = new PlotCollection();
            foreach (var plot in mergedPlots)
            {
                result.Add(plot);
            }
            if (addedPlots.IsNotNullOrEmpty())
            {
                result.AddRange(addedPlots);
            }
            if (modifiedPlots.IsNotNullOrEmpty())
            {
                result.AddRange(modifiedPlots);
            }

            PlotChanges changes = new PlotChanges();

            // Plot codes are computed before checking, so CheckPlots sees the updated codes.
            PlotRuleService.UpdatePlotCodes(result, null, null, businessResult);

            if (result.Any())
            {
                PlotRuleService.CheckPlots(result, false, false, null, businessResult);
            }

            if (mergedPlots.Any())
            {
                foreach (var plotToMerge in mergedPlots)
                {
                    // Each merged plot is checked against the full set of deleted plot ids.
                    PlotRuleService.CheckMergedPlots(plotToMerge, deletedPlotIds, null, businessResult);
                }
            }

            // Any violation from the code update or the checks stops here, before ferti data is
            // loaded or anything is merged; the result then carries no Value.
            if (businessResult.HasViolations())
            {
                return businessResult;
            }

            // Ferti data of the deleted plots is read before the merger runs, so it reflects their
            // state before execution.
            var fertiDataToMergePlot = GetFertiDataForMergePlots(deletedPlotIds, businessResult);

            // PlotMerger performs the merge itself and fills changes, which becomes the returned
            // Value; any violations it reports go into the same businessResult.
            new PlotMerger()
            {
                AddedPlots = addedPlots,
                MergedPlots = mergedPlots,
                ModifiedPlots = modifiedPlots,
                NewMapObjects = newMapObjects,
                SheetId = sheetId,
                DeletedPlotIds = deletedPlotIds,
                BusinessResult = businessResult,
                FunctionManager = functions,

                Changes = changes,
            }.Execute();

            // Ferti data is carried over only when the merge raised no violation and at least one
            // deleted plot had ferti data; the largest plot's advice and compute-tool-use flag are
            // passed along.
            if(!businessResult.HasViolations() && fertiDataToMergePlot.fertiPlots.IsNotNullOrEmpty())
            {
                UpdateFertiFromMergePlots(businessResult, fertiDataToMergePlot.fertiPlots, mergedPlots, fertiDataToMergePlot.oadDescription, fertiDataToMergePlot.computeToolUse);
            }

            // Value is set only on success, so a caller should read the change list only when
            // IsSuccess holds.
            if (businessResult.IsSuccess)
            {
                businessResult.Value = changes.ToList();
            }
            return businessResult;
        }
    }
}
