/*
 * Fills the crop fields of a merged plot view from the plot views being merged. For most fields
 * the merged value is kept when the source plots agree, and otherwise it is cleared or taken from
 * the crop reference data read through LookupCropDataProvider. UpdateMergedPlotCropView drives the
 * work: it sets CropId first, because the residue and objective-yield helpers look the crop up
 * from that merged id. Yields are compared after multiplying each plot's value by its unit's
 * Conversion factor, with the first plot view as the baseline. The planted-grape and
 * characteristic merges are separate entry points; the planted-grape merge reloads the source
 * plots through the input plot service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Characteristic.InputCharacteristic;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// ViewModel du module de saisie des parcelles.
    /// </summary>
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, PlotView>
    {
        /// <summary>
        /// Copies a characteristic value onto the merged plot only when every source plot holds the
        /// same value for that characteristic. Characteristics whose values disagree keep whatever
        /// value the merged plot already had.
        /// </summary>
        internal static void UpdateMergeDataCharacteristicsView(PlotView mergePlot, IEnumerable<PlotView> plotViews)
        {
            if (mergePlot.DataCharacteristics == null)
            {
                return;
            }

            foreach (DataCharacteristicView dataCharacPlot in mergePlot.DataCharacteristics)
            {
                // This query is lazy, so the Distinct count and First each enumerate the source
                // plots again.
                var mergedCharacteristicValues = plotViews
                    .Select(item => item.DataCharacteristics.FirstOrDefault(dc => dc.CharacteristicId == dataCharacPlot.CharacteristicId))
                    .Select(dc => dc.Value);

                // Example: source values 5, 5, 5 give one distinct value and 5 is copied; values 5
                // and 7 give two, so nothing is written.
                if (mergedCharacteristicValues.Distinct().Count() == 1)
                {
                    dataCharacPlot.SetValueWithoutEdit(DataCharacteristicView.ValueProperty, mergedCharacteristicValues.First());
                }
            }
        }

        /// <summary>
        /// Returns an empty successful result and changes nothing unless the merged plot's
        /// attachment kind is ItemIsMotherPlant.
        /// </summary>
        private BusinessResult UpdateMergedPlantedGrapesView(PlotView mergePlot, IEnumerable<PlotView> plotViews)
        {
            var result = new BusinessResult();

            if (mergePlot.PlotCrop.AttachmentKind != AttachmentKind.ItemIsMotherPlant)
            {
                return result;
            }

            // Replacing the collection means grapes are never appended to those left by an earlier
            // merge.
            mergePlot.Entity.PlantedGrapes = new PlantedGrapeCollection();
            var plotIds = plotViews.Select(plot => plot.Id);
            // The filter selects exactly the source plots by id, and the load asks for
            // PlotInfoLevels.LoadPlantedGrapes so that their grapes come back with them.
            var filter = new PlotFilter();
            filter.Ids = new HashSet<Guid>(plotIds);
            filter.RespectThreshold = false;
            filter.LoadingLevel = LoadingLevel.Full;
            var plots = ServiceProviderHelper<IInputPlotService>.Instance.Load(filter, PlotInfoLevels.LoadPlantedGrapes);
            // Service errors are passed to the caller; on failure the method returns before
            // copying, so no grapes are copied.
            result.Merge(plots);

            if (!result.IsSuccess)
            {
                return result;
            }

            var detailPlots = plots.Value;
            // The loaded plots go through InitializeLookupForPlantedGrapes before any of their
            // grapes are copied.
            InitializeLookupForPlantedGrapes(detailPlots);
            foreach (var detailPlot in detailPlots)
            {
                if (detailPlot.PlantedGrapes == null)
                {
                    continue;
                }

                foreach (var plantedGrape in detailPlot.PlantedGrapes)
                {
                    // Fresh ids keep the copied grapes from carrying the same ids as the grapes of
                    // the source plots they came from.
                    plantedGrape.Id = Guid.NewGuid();
                }

                mergePlot.PlantedGrapes.AddRangeEntity(detailPlot.PlantedGrapes);
            }

            return result;
        }

        private void UpdateMergedPlotCropView(PlotView mergePlot, IEnumerable<PlotView> plotViews, PlotView firstPlotView)
        {
            // NextCropId is merged whether or not the crops agree, unlike the fields in the block
            // below.
            mergePlot.PlotCrop.NextCropId = plotViews.Select(item => item.PlotCrop.NextCropId).AllSameValueOrDefault();
            // Crop agreement gates the block. Example: crops A, A, B set the merged CropId to null
            // and leave species, variety, yields, destruction mode, regrowth, residues, grazing
            // and residue yield untouched; crops A, A, A fill them all.
            if (plotViews.Any(plotView => plotView.PlotCrop.CropId != firstPlotView.PlotCrop.CropId))
            {
                mergePlot.PlotCrop.CropId = null;
            }
            else
            {
                mergePlot.PlotCrop.CropId = firstPlotView.PlotCrop.CropId;
                // When every plot has a null crop, the botanical species is not looked up and
                // stays as it was.
                if (mergePlot.PlotCrop.CropId.HasValue)
                {
                    mergePlot.PlotCrop.BotanicalSpeciesId = LookupCropDataProvider.GetEntity(mergePlot.PlotCrop.CropId.Value).BotanicalSpeciesId;
                }

                mergePlot.PlotCrop.VarietyId = plotViews.Select(item => item.PlotCrop.VarietyId).AllSameValueOrDefault();

                if (mergePlot.PlotCrop.PVPlotKind == PVPlotKinds.ClassicalCrop)
                {
                    UpdateMergedObjectiveYield(mergePlot, plotViews, firstPlotView);
                }

                mergePlot.PlotCrop.DestructionModeId = plotViews.Select(item => item.PlotCrop.DestructionModeId).AllSameValueOrDefault();
                mergePlot.PlotCrop.RegrowthId = plotViews.Select(item => item.PlotCrop.RegrowthId).AllSameValueOrDefault();
                mergePlot.PlotCrop.ResiduesId = plotViews.Select(item => item.PlotCrop.ResiduesId).AllSameValueOrDefault();
                // True only if every plot holds an explicit true, so a single null or false gives
                // false. An empty sequence gives true, because All is true on an empty sequence.
                mergePlot.PlotCrop.IsGrazedByDairyCows = plotViews.All(plotView => plotView.PlotCrop.IsGrazedByDairyCows.HasValue && plotView.PlotCrop.IsGrazedByDairyCows.Value);
                // Must follow the CropId assignment, since this helper reads the merged crop id to
                // find the default residue values.
                UpdateResidueYieldAndExportedGrapeStalks(mergePlot, plotViews, firstPlotView);
            }

            // These merges run whether or not the crops agree.
            UpdateMergedAttachmentKind(mergePlot, plotViews);
            UpdateMergedSowingDate(mergePlot, plotViews);
            UpdateMergedHarvestingDate(mergePlot, plotViews);
            UpdateMergedDestructionDate(mergePlot, plotViews);
            UpdateMergedEstimatedDates(mergePlot, plotViews);
            // Realized yield is merged only for classical crops and forage intercrops, judged by
            // the merged plot's own kind.
            if (mergePlot.PlotCrop.PVPlotKind == PVPlotKinds.ClassicalCrop || mergePlot.PlotCrop.PVPlotKind == PVPlotKinds.ForageIntercrop)
            {
                UpdateMergedRealizedYield(mergePlot, plotViews);
            }

            mergePlot.PlotCrop.CropDestinationId = plotViews.Select(item => item.PlotCrop.CropDestinationId).AllSameValueOrDefault();
            // This check runs last, after every other merged field has been assigned. A
            // destination that it rejects is cleared.
            if (!IsValidCropDestination(mergePlot.UpdatingEntity))
            {
                mergePlot.PlotCrop.CropDestinationId = null;
            }
        }

        /// <summary>
        /// Keeps the first plot's residue yield when every plot with a residue unit gives the same
        /// converted amount. Example: 2 with Conversion 1000 gives 2000, and 2000 with Conversion 1
        /// also gives 2000, so they match; 3000 would differ and send the merged plot to the crop
        /// defaults.
        /// </summary>
        private void UpdateResidueYieldAndExportedGrapeStalks(PlotView mergePlot, IEnumerable<PlotView> plotViews, PlotView firstPlotView)
        {
            var lookedUpCrop = default(LookupCrop);
            // lookedUpCrop stays null when the merged crop id is null or empty.
            if (!mergePlot.PlotCrop.CropId.IsNullOrEmpty())
            {
                lookedUpCrop = LookupCropDataProvider.GetEntity(mergePlot.PlotCrop.CropId.Value);
            }

            var firstPlotUnit = default(LookupUnit);
            if (firstPlotView.PlotCrop.ResidueYieldUnitId != null)
            {
                firstPlotUnit = LookupUnitDataProvider.GetEntity(firstPlotView.PlotCrop.ResidueYieldUnitId.Value);
            }

            // Because of lifted arithmetic, a missing unit or a null yield gives a null product.
            // Two nulls compare equal, so a plot with a null yield matches a null baseline.
            var convertedFirstPlotResidue = default(decimal?);
            if (firstPlotUnit != null)
            {
                convertedFirstPlotResidue = firstPlotView.PlotCrop.ResidueYield * firstPlotUnit.Conversion;
            }

            bool isMergedPlotHasDifferentResidueValue = false;
            // Plots without a residue unit are skipped and can never cause a mismatch.
            foreach (PlotView plotView in plotViews.Where(plotView => plotView.PlotCrop.ResidueYieldUnitId != null && !plotView.PlotCrop.ResidueYieldUnitId.Value.IsNullOrEmpty()))
            {
                var unit = LookupUnitDataProvider.GetEntity(plotView.PlotCrop.ResidueYieldUnitId.Value);
                var currentPlotResidue = plotView.PlotCrop.ResidueYield * unit.Conversion;
                isMergedPlotHasDifferentResidueValue = convertedFirstPlotResidue != currentPlotResidue;
                if (isMergedPlotHasDifferentResidueValue)
                {
                    break;
                }
            }

            // On any mismatch, the crop's default residue yield and unit are used, or null with
            // Guid.Empty when there is no crop.
            if (isMergedPlotHasDifferentResidueValue)
            {
                if (lookedUpCrop != null)
                {
                    mergePlot.PlotCrop.ResidueYieldUnitId = lookedUpCrop.ResidueYieldUnitId;
                    mergePlot.PlotCrop.ResidueYield = lookedUpCrop.ResidueYield;
                }
                else
                {
                    mergePlot.PlotCrop.ResidueYield = null;
                    mergePlot.PlotCrop.ResidueYieldUnitId = Guid.Empty;
                }
            }
            else
            {
                mergePlot.PlotCrop.ResidueYield = firstPlotView.PlotCrop.ResidueYield;
                // A null unit on the first plot is stored as Guid.Empty.
                mergePlot.PlotCrop.ResidueYieldUnitId = firstPlotView.PlotCrop.ResidueYieldUnitId == null ? Guid.Empty : firstPlotView.PlotCrop.ResidueYieldUnitId;
            }

            var botanicalSpeciesCode = mergePlot.PlotCrop.GetBotanicalSpeciesCode();
            // The first plot's export flag, which is true here, is copied only when the merged
            // species code and every source plot's species code are "ZMO" and every source flag is
            // true. Otherwise the crop default applies if the looked-up crop is "ZMO". When
            // neither case holds, the flag is left unchanged.
            if (!string.IsNullOrEmpty(botanicalSpeciesCode) && botanicalSpeciesCode.Equals("ZMO") && plotViews.Count() == plotViews.Count(item => item.PlotCrop.IsExportedGrapeStalks.HasValue && item.PlotCrop.IsExportedGrapeStalks.Value && !string.IsNullOrEmpty(item.PlotCrop.GetBotanicalSpeciesCode()) && item.PlotCrop.GetBotanicalSpeciesCode().Equals("ZMO")))
            {
                mergePlot.PlotCrop.IsExportedGrapeStalks = plotViews.First().PlotCrop.IsExportedGrapeStalks;
            }
            else if (lookedUpCrop != null && !string.IsNullOrEmpty(lookedUpCrop.BotanicalSpeciesCode) && lookedUpCrop.BotanicalSpeciesCode.Equals("ZMO"))
            {
                mergePlot.PlotCrop.IsExportedGrapeStalks = lookedUpCrop.IsExportedGrapeStalks;
            }
        }

        /// <summary>
        /// ItemIsMotherPlant and ItemWithMotherPlant together give None, either one alone is kept,
        /// and neither gives None. Example: mother plant plus None gives ItemIsMotherPlant.
        /// </summary>
        private static void UpdateMergedAttachmentKind(PlotView mergePlot, IEnumerable<PlotView> plotViews)
        {
            if (plotViews.Any(it => it.PlotCrop.AttachmentKind == AttachmentKind.ItemIsMotherPlant))
            {
                if (plotViews.Any(it => it.PlotCrop.AttachmentKind == AttachmentKind.ItemWithMotherPlant))
                {
                    mergePlot.PlotCrop.AttachmentKind = AttachmentKind.None;
                }
                else
                {
                    mergePlot.PlotCrop.AttachmentKind = AttachmentKind.ItemIsMotherPlant;
                }
            }
            else
            {
                if (plotViews.Any(it => it.PlotCrop.AttachmentKind == AttachmentKind.ItemWithMotherPlant))
                {
                    mergePlot.PlotCrop.AttachmentKind = AttachmentKind.ItemWithMotherPlant;
                }
                else
                {
                    mergePlot.PlotCrop.AttachmentKind = AttachmentKind.None;
                }
            }
        }

        /// <summary>
        /// Works in two stages. It first checks that every plot's yield unit has the same UnitKinds
        /// as the first plot's unit, and only then compares the converted yields. A mismatch at
        /// either stage falls back to the crop's default yield and unit.
        /// </summary>
        private void UpdateMergedObjectiveYield(PlotView mergePlot, IEnumerable<PlotView> plotViews, PlotView firstPlotView)
        {
            var firstPlotUnit = default(LookupUnit);
            if (firstPlotView.PlotCrop.YieldUnitId != null)
            {
                firstPlotUnit = LookupUnitDataProvider.GetEntity(firstPlotView.PlotCrop.YieldUnitId.Value);
            }

            var convertedFirstPlotObjYield = default(decimal?);
            if (firstPlotUnit != null)
            {
                convertedFirstPlotObjYield = firstPlotView.PlotCrop.ObjectiveYield * firstPlotUnit.Conversion;
            }

            bool isMergedPlotHasDifferentObjYieldUnit = false;
            foreach (PlotView plotView in plotViews.Where(plotView => plotView.PlotCrop.YieldUnitId != null && !plotView.PlotCrop.YieldUnitId.Value.IsNullOrEmpty()))
            {
                var unit = LookupUnitDataProvider.GetEntity(plotView.PlotCrop.YieldUnitId.Value);
                // If the first plot has no unit, its kind is null, so any plot that does have a
                // unit counts as different.
                var currentPlotYieldUnitKind = firstPlotUnit?.UnitKinds;
                var updatedObjYieldUnitKind = unit?.UnitKinds;
                isMergedPlotHasDifferentObjYieldUnit = currentPlotYieldUnitKind != updatedObjYieldUnitKind;
                if (isMergedPlotHasDifferentObjYieldUnit)
                {
                    break;
                }
            }

            if (isMergedPlotHasDifferentObjYieldUnit)
            {
                if (!mergePlot.PlotCrop.CropId.IsNullOrEmpty())
                {
                    var lookedUpCrop = LookupCropDataProvider.GetEntity(mergePlot.PlotCrop.CropId.Value);
                    if (lookedUpCrop != null)
                    {
                        mergePlot.PlotCrop.ObjectiveYield = lookedUpCrop.ObjectiveYield;
                    }
                    else
                    {
                        mergePlot.PlotCrop.ObjectiveYield = null;
                    }
                }
                else
                {
                    mergePlot.PlotCrop.ObjectiveYield = null;
                }

                // The yield unit follows the crop's default unit when a crop id exists, and
                // becomes Guid.Empty otherwise.
                if (!mergePlot.PlotCrop.CropId.IsNullOrEmpty())
                {
                    var lookedUpCrop = LookupCropDataProvider.GetEntity(mergePlot.PlotCrop.CropId.Value);
                    mergePlot.PlotCrop.YieldUnitId = lookedUpCrop.YieldUnitId;
                }
                else
                {
                    mergePlot.PlotCrop.YieldUnitId = Guid.Empty;
                }
            }
            else
            {
                // The unit kinds agree, so the values are compared after conversion. Example: 50
                // with Conversion 0.1 and 5 with Conversion 1 both give 5, so they match.
                bool isMergedPlotHasDifferentObjYield = false;
                foreach (PlotView plotView in plotViews.Where(plotView => plotView.PlotCrop.YieldUnitId != null && !plotView.PlotCrop.YieldUnitId.Value.IsNullOrEmpty()))
                {
                    var unit = LookupUnitDataProvider.GetEntity(plotView.PlotCrop.YieldUnitId.Value);
                    var currentPlotObjYield = plotView.PlotCrop.ObjectiveYield * unit.Conversion;
                    isMergedPlotHasDifferentObjYield = convertedFirstPlotObjYield != currentPlotObjYield;
                    if (isMergedPlotHasDifferentObjYield)
                    {
                        break;
                    }
                }

                if (isMergedPlotHasDifferentObjYield)
                {
                    if (!mergePlot.PlotCrop.CropId.IsNullOrEmpty())
                    {
                        var lookedUpCrop = LookupCropDataProvider.GetEntity(mergePlot.PlotCrop.CropId.Value);
                        if (lookedUpCrop != null)
                        {
                            mergePlot.PlotCrop.ObjectiveYield = lookedUpCrop.ObjectiveYield;
                        }
                        else
                        {
                            mergePlot.PlotCrop.ObjectiveYield = null;
                        }
                    }
                    else
                    {
                        mergePlot.PlotCrop.ObjectiveYield = null;
                    }

                    if (!mergePlot.PlotCrop.CropId.IsNullOrEmpty())
                    {
                        var lookedUpCrop = LookupCropDataProvider.GetEntity(mergePlot.PlotCrop.CropId.Value);
                        mergePlot.PlotCrop.YieldUnitId = lookedUpCrop.YieldUnitId;
                    }
                    else
                    {
                        mergePlot.PlotCrop.YieldUnitId = Guid.Empty;
                    }
                }
                else
                {
                    // All the converted yields match, so the merged plot takes the first plot's
                    // raw yield and unit, with a null unit stored as Guid.Empty.
                    mergePlot.PlotCrop.ObjectiveYield = firstPlotView.PlotCrop.ObjectiveYield;
                    mergePlot.PlotCrop.YieldUnitId = firstPlotView.PlotCrop.YieldUnitId == null ? Guid.Empty : firstPlotView.PlotCrop.YieldUnitId;
                }
            }
        }
    }
}
