/*
 * Combines several plot views into one merged plot view, field group by field group. The cadastral
 * plot step loads cadastral plots that the views lack through IInputPlotService. It then pools
 * them by cadastral plot id, summing worked areas and keeping the earliest crop begin date. The
 * description and PER steps copy values from the plot passed as biggestPlot. The PAC steps keep a
 * field only when every source view agrees with firstPlotView, and otherwise reset it to null,
 * false or None. Only the cadastral step returns a BusinessResult; the other steps write straight
 * into mergePlot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, Action.IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, InputPlot.PlotView>
    {
        /// <summary>
        /// Builds mergePlot's cadastral plot collection from the cadastral plots of every source
        /// view. Views without cadastral plots are first filled from a service load. The
        /// BusinessResult holds only that load's outcome.
        /// </summary>
        private BusinessResult UpdateMergedCadastralPlotsView(InputPlot.PlotView mergePlot, IEnumerable<InputPlot.PlotView> plotViews)
        {
            var result = new BusinessResult();
            // Only views whose PlotCadastralPlots is still null are reloaded; views that already
            // hold cadastral plots keep them and are not refetched.
            var plotIds = from plot in plotViews where plot.PlotCadastralPlots == null select plot.Id;
            int recordCount;
            var filter = new PlotFilter { LoadingLevel = LoadingLevel.Full, Ids = new HashSet<Guid>(plotIds), RespectThreshold = false };
            var plotsResult = ServiceProviderHelper<IInputPlotService>.Instance.LoadPlots(filter, PlotInfoLevels.PlotCadastralPlot, out recordCount);
            var plotCollection = plotsResult.Value;
            // The load result is merged before the check below, so an early return still carries
            // the service's messages to the caller.
            result.Merge(plotsResult);
            // Si le chargement a échoué ou qu'il n'y a pas de collection alors on arrête là le traitement
            if (!result.IsSuccess || plotCollection == null)
            {
                return result;
            }
            var mergedCadastralPlots = new PlotCadastralPlotCollection();
            // This lazy query collects only the cadastral plot ids of the freshly loaded plots,
            // not of the views that already had them, and LoadLookupCadastralPlot enumerates it.
            var mergedCadastralPlotIds = plotCollection.SelectMany(plot => plot.PlotCadastralPlots.Select(cadastral => cadastral.CadastralPlot.Id));
            LoadLookupCadastralPlot(mergedCadastralPlotIds);
            foreach (var plotView in plotViews)
            {
                // Matches by Id; basePlot is null when the service did not return a view's plot.
                var basePlot = plotCollection.FirstOrDefault(plot => plot.Id == plotView.Id);
                if (plotView.PlotCadastralPlots == null && basePlot != null)
                {
                    plotView.SetValueWithoutEdit(InputPlot.PlotView.PlotCadastralPlotsProperty, basePlot.PlotCadastralPlots);
                }
                // A view whose plot was neither preloaded nor returned by the service contributes
                // nothing to the merge.
                if (plotView.PlotCadastralPlots == null)
                {
                    continue;
                }
                foreach (var plotCadastralPlotView in plotView.PlotCadastralPlots)
                {
                    // On regroupe les ilots cadastraux des parcelles
                    var currentPlotCadastralPlot = mergedCadastralPlots.FirstOrDefault(item => item.CadastralPlot.Id == plotCadastralPlotView.CadastralPlot.Id);
                    if (currentPlotCadastralPlot == null)
                    {
                        // The first occurrence of a cadastral plot is added as it is; later
                        // occurrences are folded into it.
                        mergedCadastralPlots.Add(plotCadastralPlotView.Entity);
                        continue;
                    }
                    // Worked areas add up but are capped at the cadastral plot's Surface: 3.0 plus
                    // 2.5 on a plot of surface 4.0 gives Math.Min(5.5, 4.0) = 4.0. The incoming
                    // view's WorkedArea must have a value, because .Value on an empty nullable
                    // throws.
                    currentPlotCadastralPlot.WorkedArea = Math.Min(currentPlotCadastralPlot.WorkedArea + plotCadastralPlotView.WorkedArea.Value, currentPlotCadastralPlot.CadastralPlot.Surface);
                    UpdateDGCCropBeginDateOfCadastralPlot(plotCadastralPlotView, currentPlotCadastralPlot);
                }
            }
            // Replaces the merged view's collection without starting an edit; the returned result
            // reflects only the load step.
            mergePlot.SetValueWithoutEdit(InputPlot.PlotView.PlotCadastralPlotsProperty, mergedCadastralPlots);
            return result;
        }

        /// <summary>
        /// Keeps the earliest known crop begin date on the pooled entry. An incoming date earlier
        /// than or equal to the stored one replaces it. A missing incoming date never clears a
        /// stored one, and a stored null takes any incoming date.
        /// </summary>
        private static void UpdateDGCCropBeginDateOfCadastralPlot(InputPlot.PlotCadastralPlotView plotCadastralPlotView, Common.Parcels.Plot.PlotCadastralPlot currentPlotCadastralPlot)
        {
            // si on a determiné une date de début de culture pour celle de référence
            if (currentPlotCadastralPlot.DGCCropBeginDate != null)
            {
                // et que la date de début de culture de celle qu'on veut union est <= à la date de début de culture de celle de référence
                if (plotCadastralPlotView.DGCCropBeginDate != null && DateHelper.IsLessThanOrEqualTo(plotCadastralPlotView.DGCCropBeginDate.Value, currentPlotCadastralPlot.DGCCropBeginDate, DateComparisonType.Date))
                {
                    // alors on prend la date de début de culture de celle qu'on veut union
                    currentPlotCadastralPlot.DGCCropBeginDate = plotCadastralPlotView.DGCCropBeginDate.Value;
                }
            }
            // si on n'a pas de date début de culture pour celle de référence mais qu'on a une date
            else if (plotCadastralPlotView.DGCCropBeginDate != null)
            {
                currentPlotCadastralPlot.DGCCropBeginDate = plotCadastralPlotView.DGCCropBeginDate.Value;
            }
        }


        /// <summary>
        /// Runs only when the right on function "275" is not None and the merged view has a PER
        /// part. BeginEdit is called even if no number is copied afterwards.
        /// </summary>
        private static void UpdateMergedPlotPERView(InputPlot.PlotView mergePlot, InputPlot.PlotView biggestPlot)
        {
            if (FunctionManager.Instance.GetFunction("275").RightType != RightType.None && mergePlot.PlotPER != null)
            {
                mergePlot.PlotPER.BeginEdit();
                // An empty or absent parcel number on the biggest plot leaves the merged view's
                // current number untouched.
                if (biggestPlot.PlotPER != null && !string.IsNullOrEmpty(biggestPlot.PlotPER.ParcelNumber))
                {
                    mergePlot.PlotPER.ParcelNumber = biggestPlot.PlotPER.ParcelNumber;
                }
            }
        }

        /// <summary>
        /// For Main and Secondary plot kinds, description settings come from the biggest plot
        /// rather than being reconciled across all plots; other kinds are left as they are.
        /// </summary>
        private static void UpdateMergeMainAndSecondaryPlotView(InputPlot.PlotView mergePlot, IEnumerable<InputPlot.PlotView> plotViews, InputPlot.PlotView biggestPlot)
        {
            if (mergePlot.PlotCrop.PVPlotKind == Common.Parcels.Plot.PVPlotKinds.Main || mergePlot.PlotCrop.PVPlotKind == Common.Parcels.Plot.PVPlotKinds.Secondary)
            {
                mergePlot.PlotDescription.ProtectionKindId = biggestPlot.PlotDescription.ProtectionKindId;
                mergePlot.PlotDescription.IrrigationKindId = biggestPlot.PlotDescription.IrrigationKindId;
                mergePlot.PlotDescription.AdviceModeId = biggestPlot.PlotDescription.AdviceModeId;
                mergePlot.PlotDescription.ProductionKindId = biggestPlot.PlotDescription.ProductionKindId;
                mergePlot.PlotDescription.PlannedRotation = biggestPlot.PlotDescription.PlannedRotation;
                mergePlot.PlotDescription.NCropNeed = biggestPlot.PlotDescription.NCropNeed;
                mergePlot.PlotDescription.NFarmLaborMineralisation = biggestPlot.PlotDescription.NFarmLaborMineralisation;
                mergePlot.PlotDescription.NGreenFertilizer = biggestPlot.PlotDescription.NGreenFertilizer;
                mergePlot.PlotDescription.NIrrigation = biggestPlot.PlotDescription.NIrrigation;
                mergePlot.PlotDescription.PhytoPreventiveMeasure = biggestPlot.PlotDescription.PhytoPreventiveMeasure;
                mergePlot.PlotDescription.SoilConservation = biggestPlot.PlotDescription.SoilConservation;

                // Sensitive area and water point fields are copied for Main plots only; Secondary
                // plots keep their own values.
                if (mergePlot.PlotCrop.PVPlotKind == PVPlotKinds.Main)
                {
                    mergePlot.PlotDescription.IsSensitiveArea = biggestPlot.PlotDescription.IsSensitiveArea;
                    mergePlot.PlotDescription.SpecificAreaKindId = biggestPlot.PlotDescription.SpecificAreaKindId;
                    mergePlot.PlotDescription.WaterPointName = biggestPlot.PlotDescription.WaterPointName;
                    mergePlot.PlotDescription.IsWaterPointIncluded = biggestPlot.PlotDescription.IsWaterPointIncluded;
                    mergePlot.PlotDescription.WaterPointDistance = biggestPlot.PlotDescription.WaterPointDistance;
                }
                // Coordinates are not taken from the biggest plot but computed by
                // AllSameValueOrDefault over every source view's value.
                mergePlot.PlotDescription.Longitude = plotViews.Select(item => item.PlotDescription.Longitude).AllSameValueOrDefault();
                mergePlot.PlotDescription.Latitude = plotViews.Select(item => item.PlotDescription.Latitude).AllSameValueOrDefault();
            }
        }

        /// <summary>
        /// Leaves the PAC part untouched when the merged view has none.
        /// </summary>
        private static void UpdateMergedPlotPACView(InputPlot.PlotView mergePlot, IEnumerable<InputPlot.PlotView> plotViews, InputPlot.PlotView firstPlotView)
        {
            if (mergePlot.PlotPAC == null) return;

            // If even one source view has no PAC part, no PAC field is merged at all. This also
            // guarantees that the helpers below can read PlotPAC on every view without a null
            // check.
            var hasNoPACAssociatedPlot = plotViews.Any(item => item.PlotPAC == null);
            if (!hasNoPACAssociatedPlot)
            {
                // BeginEdit is guarded so an edit already in progress on the PAC part is not
                // restarted.
                if (!mergePlot.PlotPAC.IsEditing)
                {
                    mergePlot.PlotPAC.BeginEdit();
                }

                UpdateMergeMainCropPlotPACView(mergePlot, plotViews, firstPlotView);
                UpdateMergedOrganicPlotPACView(mergePlot, plotViews, firstPlotView);
                UpdateMergedMAECPlotPACView(mergePlot, plotViews, firstPlotView);
                UpdateMergedSIEIAEPlotPACView(mergePlot, plotViews, firstPlotView);
                UpdateMergeUpgrade2023PACView(mergePlot, plotViews, firstPlotView);
            }
        }

        /// <summary>
        /// Each PAC field follows one rule: if any source view differs from firstPlotView, the
        /// merged field gets a neutral value (null, false or None); otherwise it takes
        /// firstPlotView's value.
        /// </summary>
        private static void UpdateMergeMainCropPlotPACView(InputPlot.PlotView mergePlot, IEnumerable<InputPlot.PlotView> plotViews, InputPlot.PlotView firstPlotView)
        {
            // IsDeclaredAsIAE and NonUseOfPhyto are recomputed only when the crops agree; with
            // differing crops the crop is cleared and both flags keep their previous merged
            // values. GetValueOrDefault counts a null flag as false, so one null makes the merged
            // flag false.
            if (plotViews.Any(plotView => plotView.PlotPAC.PACCropId != firstPlotView.PlotPAC.PACCropId))
            {
                mergePlot.PlotPAC.PACCropId = null;
            }
            else
            {
                mergePlot.PlotPAC.PACCropId = firstPlotView.PlotPAC.PACCropId;
                // Si toutes les pacs sont déclarées en IAE, on le déclare pour la pac fusionnée
                mergePlot.PlotPAC.IsDeclaredAsIAE = plotViews.All(pv => pv.PlotPAC.IsDeclaredAsIAE.GetValueOrDefault());
                mergePlot.PlotPAC.NonUseOfPhyto = plotViews.All(pv => pv.PlotPAC.NonUseOfPhyto.GetValueOrDefault());
            }
            UpdateMergedSpecificationPlotPACView(mergePlot, plotViews, firstPlotView);

            // When the seed flags disagree the merged plot is not declared for seed, even if most
            // source plots are.
            if (plotViews.Any(plotView => plotView.PlotPAC.IsSeedDestination != firstPlotView.PlotPAC.IsSeedDestination))
            {
                mergePlot.PlotPAC.IsSeedDestination = false;
            }
            else
            {
                mergePlot.PlotPAC.IsSeedDestination = firstPlotView.PlotPAC.IsSeedDestination;
            }
            if (plotViews.Any(plotView => plotView.PlotPAC.SeedDestination != firstPlotView.PlotPAC.SeedDestination))
            {
                mergePlot.PlotPAC.SeedDestination = SeedDestination.None;
            }
            else
            {
                mergePlot.PlotPAC.SeedDestination = firstPlotView.PlotPAC.SeedDestination;
            }
            if (plotViews.Any(plotView => plotView.PlotPAC.SIEBorderLength != firstPlotView.PlotPAC.SIEBorderLength))
            {
                mergePlot.PlotPAC.SIEBorderLength = null;
            }
            else
            {
                mergePlot.PlotPAC.SIEBorderLength = firstPlotView.PlotPAC.SIEBorderLength;
            }
            if (plotViews.Any(plotView => plotView.PlotPAC.Agroforestry != firstPlotView.PlotPAC.Agroforestry))
            {
                mergePlot.PlotPAC.Agroforestry = Agroforestry.None;
            }
            else
            {
                mergePlot.PlotPAC.Agroforestry = firstPlotView.PlotPAC.Agroforestry;
            }
            if (plotViews.Any(plotView => plotView.PlotPAC.PPConversion != firstPlotView.PlotPAC.PPConversion))
            {
                mergePlot.PlotPAC.PPConversion = false;
            }
            else
            {
                mergePlot.PlotPAC.PPConversion = firstPlotView.PlotPAC.PPConversion;
            }
            if (plotViews.Any(plotView => plotView.PlotPAC.PPPlowing != firstPlotView.PlotPAC.PPPlowing))
            {
                mergePlot.PlotPAC.PPPlowing = false;
            }
            else
            {
                mergePlot.PlotPAC.PPPlowing = firstPlotView.PlotPAC.PPPlowing;
            }

            // With an empty plotViews every Any is false, so all fields here take firstPlotView's
            // values.
            if (plotViews.Any(plotView => plotView.PlotPAC.PloughingPeriodId != firstPlotView.PlotPAC.PloughingPeriodId))
            {
                mergePlot.PlotPAC.PloughingPeriodId = null;
            }
            else
            {
                mergePlot.PlotPAC.PloughingPeriodId = firstPlotView.PlotPAC.PloughingPeriodId;
            }
        }

        /// <summary>
        /// Applies the same agree-or-reset rule to the PAC specification and to each of the three
        /// interplanting crops independently. One crop slot can therefore be kept while another is
        /// cleared.
        /// </summary>
        private static void UpdateMergedSpecificationPlotPACView(InputPlot.PlotView mergePlot, IEnumerable<InputPlot.PlotView> plotViews, InputPlot.PlotView firstPlotView)
        {
            if (plotViews.Any(plotView => plotView.PlotPAC.PACSpecificationId != firstPlotView.PlotPAC.PACSpecificationId))
            {
                mergePlot.PlotPAC.PACSpecificationId = null;
            }
            else
            {
                mergePlot.PlotPAC.PACSpecificationId = firstPlotView.PlotPAC.PACSpecificationId;
            }
            if (plotViews.Any(plotView => plotView.PlotPAC.PACAssociatedPlotSpecificationId != firstPlotView.PlotPAC.PACAssociatedPlotSpecificationId))
            {
                mergePlot.PlotPAC.PACAssociatedPlotSpecificationId = null;
            }
            else
            {
                mergePlot.PlotPAC.PACAssociatedPlotSpecificationId = firstPlotView.PlotPAC.PACAssociatedPlotSpecificationId;
            }
            if (plotViews.Any(plotView => plotView.PlotPAC.InterplantingPACCrop1Id != firstPlotView.PlotPAC.InterplantingPACCrop1Id))
            {
                mergePlot.PlotPAC.InterplantingPACCrop1Id = null;
            }
            else
            {
                mergePlot.PlotPAC.InterplantingPACCrop1Id = firstPlotView.PlotPAC.InterplantingPACCrop1Id;
            }
            if (plotViews.Any(plotView => plotView.PlotPAC.InterplantingPACCrop2Id != firstPlotView.PlotPAC.InterplantingPACCrop2Id))
            {
                mergePlot.PlotPAC.InterplantingPACCrop2Id = null;
            }
            else
            {
                mergePlot.PlotPAC.InterplantingPACCrop2Id = firstPlotView.PlotPAC.InterplantingPACCrop2Id;
            }
            if (plotViews.Any(plotView => plotView.PlotPAC.InterplantingPACCrop3Id != firstPlotView.PlotPAC.InterplantingPACCrop3Id))
            {
                mergePlot.PlotPAC.InterplantingPACCrop3Id = null;
            }
            else
            {
                mergePlot.PlotPAC.InterplantingPACCrop3Id = firstPlotView.PlotPAC.InterplantingPACCrop3Id;
            }
        }
    }
}
