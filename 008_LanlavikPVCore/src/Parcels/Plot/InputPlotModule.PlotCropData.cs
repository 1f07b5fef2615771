/*
 * Reacts to changes on a plot's crop in the plot input module. UpdatePlotCropData copies defaults
 * from the chosen lookup crop into empty fields and recomputes the realized yield through
 * ComputeRealizedYield, which can load the plot's actions and reload the plot from the input plot
 * service. ResetPlot clears the values that still match the old crop's defaults, and
 * ResetCropInformations wipes the crop fields. The plot kind decides which fields are touched:
 * main and secondary plots get destination, residue, regrowth and grape-stalk values, while
 * uncultivated and agroindustrial plots get a destruction mode. A variety change handler sets the
 * PAC specification from the variety's default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Gestion de l'entrée des ilots
    /// </summary>
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, PlotView>
    {
        /// <summary>
        /// Répercution du changement d'informations d'itinéraire cultural
        /// </summary>
        /// <param name="e">Informations sur le changement de propriété à l'étage du stadium</param>
        /// <param name="newCrop">Nouvelles informations de l'itinéraire cultural ciblé</param>
        /// <param name="plotview">Ilot contenant l'itinéraire cultural à modifier</param>
        private void UpdatePlotCropData(UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.PlotCrop, PlotCropView, Guid?> e, LookupCrop newCrop, PlotView plotview)
        {
            // Without a lookup crop there are no defaults to copy, so nothing is changed, not even
            // FertiCropId.
            if (newCrop == null)
                return;

            // FertiCropId is overwritten even when set; the fields below keep any value already
            // present.
            plotview.PlotCrop.FertiCropId = newCrop.FertiCropId;

            // Objective yield and unit are filled separately and only where missing; e.g. a view
            // with ObjectiveYield 8 and no unit keeps 8 and receives the crop's unit.
            if (!e.EntityView.ObjectiveYield.HasValue || e.EntityView.YieldUnitId.IsNullOrEmpty())
            {
                if (!e.EntityView.ObjectiveYield.HasValue)
                    e.EntityView.ObjectiveYield = newCrop.ObjectiveYield;

                if (e.EntityView.YieldUnitId.IsNullOrEmpty())
                    e.EntityView.YieldUnitId = newCrop.YieldUnitId;
            }

            // Realized yield is replaced every time, with null when ComputeRealizedYield finds no
            // matching harvest; its unit is copied from YieldUnitId after the default above, so
            // this order keeps both units consistent.
            e.EntityView.RealizedYield = ComputeRealizedYield(plotview, newCrop);
            e.EntityView.RealizedYieldUnitId = e.EntityView.YieldUnitId;

            // Plot kinds here and in the next test don't overlap, so at most one of the two blocks
            // runs.
            if (plotview.PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || plotview.PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot)
                UpdatePlotCropDataForMainAndSecondaryPlot(e, newCrop, plotview);

            // For these kinds only the destruction mode is defaulted, and only when none is set;
            // BeginEdit is called before writing to PlotCrop.
            if (plotview.PlotCrop.PVPlotKind == PVPlotKinds.Uncultivated || plotview.PlotCrop.PVPlotKind == PVPlotKinds.Agroindustrial)
                if (!plotview.PlotCrop.DestructionModeId.HasValue)
                {
                    plotview.PlotCrop.BeginEdit();
                    plotview.PlotCrop.DestructionModeId = newCrop.DestructionModeId;
                }
        }

        /// <summary>
        /// Mise à jour des informations d'itinéraire cultural principal ou secondaire
        /// </summary>
        /// <param name="e">Informations sur le changement de propriété à l'étage du stadium</param>
        /// <param name="newCrop">Nouvelles informations de l'itinéraire cultural ciblé</param>
        /// <param name="plotview">Ilot contenant l'itinéraire cultural à modifier</param>
        private static void UpdatePlotCropDataForMainAndSecondaryPlot(UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.PlotCrop,
                                                                                   PlotCropView, Guid?> e, LookupCrop newCrop,
                                                                                   PlotView plotview)
        {
            // Crop destination is filled only when empty, keeping a user choice.
            if (!e.EntityView.CropDestinationId.HasValue)
                e.EntityView.CropDestinationId = newCrop.CropDestinationId;

            // Residues and regrowth live on PlotCrop, not on the event's view, so each assignment
            // is preceded by BeginEdit on that object.
            if (!plotview.PlotCrop.ResiduesId.HasValue)
            {
                plotview.PlotCrop.BeginEdit();
                plotview.PlotCrop.ResiduesId = newCrop.ResiduesId;
            }

            if (!plotview.PlotCrop.RegrowthId.HasValue)
            {
                plotview.PlotCrop.BeginEdit();
                plotview.PlotCrop.RegrowthId = newCrop.RegrowthId;
            }

            // Same fill-if-missing rule as for the objective yield, applied to the residue yield
            // and its unit.
            if (!e.EntityView.ResidueYield.HasValue || e.EntityView.ResidueYieldUnitId.IsNullOrEmpty())
            {
                if (!e.EntityView.ResidueYield.HasValue)
                    e.EntityView.ResidueYield = newCrop.ResidueYield;

                if (e.EntityView.ResidueYieldUnitId.IsNullOrEmpty())
                    e.EntityView.ResidueYieldUnitId = newCrop.ResidueYieldUnitId;
            }

            // The grape-stalk flag is kept only when already true; false or null is replaced by
            // the crop's value, even if that is also false.
            if (e.EntityView.IsExportedGrapeStalks == null || !e.EntityView.IsExportedGrapeStalks.Value)
            {
                e.EntityView.BeginEdit();
                e.EntityView.IsExportedGrapeStalks = newCrop.IsExportedGrapeStalks;
            }
        }

        /// <summary>
        /// Calcul du rendement réalisé
        /// </summary>
        /// <param name="plotview">Ilot contenant l'itinéraire cultural à modifier</param>
        /// <param name="newCrop">Nouvelles informations de l'itinéraire cultural ciblé</param>
        /// <returns>Valeur recalculée du rendement réalisé</returns>
        private decimal? ComputeRealizedYield(PlotView plotview, LookupCrop newCrop)
        {
            // Stays null on every path where no harvest of the same botanical species can be
            // found.
            decimal? computedYield = null;
            bool newCropMatchForCurrentOperation = false;

            // A plot in adding state returns null before any loading.
            if (plotview.IsAdding)
                return computedYield;

            if (plotview.PlotCrop.PVPlotKind != PVPlotKinds.MainPlot && plotview.PlotCrop.PVPlotKind != PVPlotKinds.SecondaryPlot)
                return computedYield;

            // The harvest kind's data value is parsed with the invariant culture so it can be
            // compared with the integer OperationKindId of each action.
            int harvestKindId = int.Parse(EnumHelper.GetDataValue(OperationKinds.Harvest), CultureInfo.InvariantCulture);

            // Actions are loaded for this single plot only when absent; CheckBusinessResult
            // handles the outcome of the load.
            if (plotview.Actions == null)
            {
                BusinessResult result = new BusinessResult();
                LoadActionData(new HashSet<Guid> { plotview.Id }, result, true);
                CheckBusinessResult(result);
            }

            // Loading may still leave Actions null, in which case no yield is computed.
            if (plotview.Actions == null)
                return computedYield;

            // Only the first action whose current operation is a harvest is used.
            ActionView actionView = plotview.Actions.FirstOrDefault(item => item.CurrentOperation.OperationKindId == harvestKindId);

            if (actionView != null)
            {
                // First throws if the harvest action has no entry for this plot.
                ActionPlotView actionPlotView = actionView.ActionPlots.First(a => a.PlotId == plotview.Id);

                // The crop recorded on the harvest for this plot is the one compared with the new
                // crop.
                var oldCrop = LookupCropDataProvider.GetEntity(actionPlotView.CropId);

                // Matching is by botanical species, not crop id: two different crops of the same
                // species still count as a match.
                if (oldCrop != null)
                    newCropMatchForCurrentOperation = newCrop.BotanicalSpeciesId == oldCrop.BotanicalSpeciesId;
            }

            if (newCropMatchForCurrentOperation)
            {
                // On a match the realized yield is not computed locally; the stored value is
                // reloaded from the service at minimum loading level with plot-crop information.
                var filter = new PlotFilter()
                {
                    LoadingLevel = LoadingLevel.Minimum,
                    Ids = new HashSet<Guid> { plotview.Id }
                };

                var result = ServiceProviderHelper<IInputPlotService>.Instance.LoadPlots(filter, PlotInfoLevels.PlotCrop, out _);
                CheckBusinessResult(result);
                // First assumes the service returned the requested plot.
                computedYield = result.Value.First().PlotCrop.RealizedYield;
            }

            return computedYield;
        }

        /// <summary>
        /// Reset les informations d'ilot
        /// </summary>
        /// <param name="e">Informations sur le changement de propriété à l'étage du stadium</param>
        /// <param name="oldCrop">Anciennes informations de l'itinéraire cultural ciblé</param>
        /// <param name="plotview">Ilot contenant l'itinéraire cultural à modifier</param>
        private static void ResetPlot(UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.PlotCrop, PlotCropView, Guid?> e, LookupCrop oldCrop,
                                    PlotView plotview)
        {
            // A field is cleared when there is no old crop, when the old crop has no default for
            // it, or when it still equals that default; a value the user changed away from the
            // default is kept.
            if (plotview.PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || plotview.PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot)
            {
                if (oldCrop == null || !oldCrop.CropDestinationId.HasValue || e.EntityView.CropDestinationId == oldCrop.CropDestinationId)
                    e.EntityView.CropDestinationId = null;
                // The dairy-cow grazing flag is cleared unconditionally for these kinds.
                e.EntityView.IsGrazedByDairyCows = false;

                if (oldCrop == null || !oldCrop.ResiduesId.HasValue || plotview.PlotCrop.ResiduesId == oldCrop.ResiduesId)
                {
                    plotview.PlotCrop.BeginEdit();
                    plotview.PlotCrop.ResiduesId = null;
                }
                if (oldCrop == null || !oldCrop.RegrowthId.HasValue || plotview.PlotCrop.RegrowthId == oldCrop.RegrowthId)
                {
                    plotview.PlotCrop.BeginEdit();
                    plotview.PlotCrop.RegrowthId = null;
                }
                // The botanical code comes from the plot's current crop data.
                var botanicalCodeOldCrop = plotview.PlotCrop.GetBotanicalSpeciesCode();
                // isVinyard is true for an empty code or any code other than "ZMO", so the
                // grape-stalk flag is kept only for that code and only when it differs from the
                // old crop's value.
                var isVinyard = string.IsNullOrEmpty(botanicalCodeOldCrop) || !botanicalCodeOldCrop.Equals("ZMO");

                if (oldCrop == null || isVinyard || plotview.PlotCrop.IsExportedGrapeStalks == oldCrop.IsExportedGrapeStalks)
                {
                    plotview.PlotCrop.BeginEdit();
                    plotview.PlotCrop.IsExportedGrapeStalks = false;
                }
            }
            // The destruction mode follows the same keep-if-changed rule for uncultivated and
            // agroindustrial plots.
            if (plotview.PlotCrop.PVPlotKind == PVPlotKinds.Uncultivated || plotview.PlotCrop.PVPlotKind == PVPlotKinds.Agroindustrial)
            {
                if (oldCrop == null || !oldCrop.DestructionModeId.HasValue || plotview.PlotCrop.DestructionModeId == oldCrop.DestructionModeId)
                {
                    plotview.PlotCrop.BeginEdit();
                    plotview.PlotCrop.DestructionModeId = null;
                }
            }
        }

        /// <summary>
        /// Reset les informations de plante
        /// </summary>
        /// <param name="plotCropView">Informations de l'itinéraire cultural</param>
        private void ResetCropInformations(PlotCropView plotCropView)
        {
            // Sowing and harvesting dates are cleared together only when neither is locked; a lock
            // on one keeps both.
            if (plotCropView.IsSowingDateLocked == 0
                && plotCropView.IsHarvestingDateLocked == 0)
            {
                plotCropView.SowingDate = null;
                plotCropView.HarvestingDate = null;
            }
            plotCropView.DestructionDate = null;
            plotCropView.VarietyId = null;
            plotCropView.CropDestinationId = null;
            plotCropView.IsGrazedByDairyCows = false;
            plotCropView.ObjectiveYield = null;
            // The yield unit is reset to Guid.Empty rather than null.
            plotCropView.YieldUnitId = Guid.Empty;
            (plotCropView.ParentView as PlotView).PlotDescription.ImageId = GetCropImageId((plotCropView.ParentView as PlotView).PlotCrop.PVPlotKind);
            plotCropView.CropDestinationId = null;
            // A locked realized yield survives the reset.
            if (plotCropView.IsRealizedYieldLocked == 0)
                plotCropView.RealizedYield = null;

            (plotCropView.ParentView as PlotView).PlotCrop.BeginEdit();
            (plotCropView.ParentView as PlotView).PlotCrop.ResiduesId = null;
            (plotCropView.ParentView as PlotView).PlotCrop.RegrowthId = null;
            (plotCropView.ParentView as PlotView).PlotCrop.DestructionModeId = null;

            // Remaining crop descriptors are cleared unconditionally, whatever the lock flags.
            plotCropView.CropName = null;
            plotCropView.AspectId = null;
            plotCropView.FertiCropId = null;
            plotCropView.IsExportedGrapeStalks = false;
            plotCropView.ResidueYield = null;
            plotCropView.ResidueYieldUnitId = Guid.Empty;
        }

        /// <summary>
        /// Gestion du changement de variété
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VarietyIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.PlotCrop, PlotCropView, Guid?> e)
        {
            // The PAC update runs only for main plots and when the rights manager doesn't report
            // right "138" as none; the variety usage notification at the end runs for every plot.
            if ((e.EntityView.ParentView as PlotView).PlotCrop.PVPlotKind == PVPlotKinds.MainPlot)
            {
                if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "138"))
                {
                    var pac = (e.EntityView.ParentView as PlotView).PlotPAC;

                    // BeginEdit is called on the PAC view even when no change follows.
                    pac.BeginEdit();

                    // Clearing the variety leaves the PAC specification unchanged.
                    if (e.CurrentValue.HasValue)
                    {
                        if (pac.PACCropId.HasValue)
                        {
                            var pacCrop = LookupPACCropDataProvider.GetEntity(pac.PACCropId.Value);
                            // Only PAC crops whose specification category is Variety take their
                            // specification from the variety.
                            if (pacCrop != null && pacCrop.PACSpecificationCategory == PACSpecificationCategory.Variety)
                            {
                                UdpatePlotPACSpecification(pac, e.CurrentValue.Value);
                            }
                        }
                    }
                }
            }

            // Variety usage is signalled with a null argument after every variety change.
            LookupVarietyDataProvider.VarietiesUsageChanged(null);
        }

        /// <summary>
        /// Looks up the variety and, when it has a default PAC specification, requests that
        /// specification through its lookup provider before assigning the id; an unknown variety or
        /// a missing default leaves the PAC view as it was.
        /// </summary>
        private void UdpatePlotPACSpecification(PlotPACView plotPAC, Guid varietyId)
        {
            var variety = LookupVarietyDataProvider.GetEntity(varietyId);

            if (variety != null)
            {
                if (variety.DefaultPACSpecificationId.HasValue)
                {

                    var lookupPACSpecificationFilter = new LookupPACSpecificationFilter();
                    lookupPACSpecificationFilter.IdsToLoad = new HashSet<Guid> { variety.DefaultPACSpecificationId.Value };
                    lookupPACSpecificationFilter.LoadingLevel = Common.LoadingLevel.Minimum;

                    // The request's business result is checked before the id is set on the PAC
                    // view.
                    CheckBusinessResult(LookupPACSpecificationDataProvider.GetEntities(lookupPACSpecificationFilter));
                    plotPAC.PACSpecificationId = variety.DefaultPACSpecificationId;
                }
            }
        }
    }
}
