/*
 * Keeps a plot's crop fields consistent as the user edits them. Property-change handlers convert
 * or clear yield values when a unit, destination or yield changes, and they refresh the module's
 * actions afterwards. InitializePlotCrop copies a newly chosen crop's settings onto the plot. When
 * the crop's attachment kind differs from the plot's, it goes through ChangeAttachmentKind, which
 * can clear planted grapes, dates and the other listed plots. The planted-grape cut and merge
 * rights depend on the current item's selection and recompute through DependOn.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Lanlavik;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows;
using System.Runtime.InteropServices;
using Lanlavik.Windows.Rights;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Action;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List.Unit;
using System.ComponentModel.Design.Serialization;
using Lanlavik.PV.Core.Map;
using System.IO.MemoryMappedFiles;
using System.Linq.Expressions;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot;
using System.ServiceModel;
using Lanlavik.PV.Common.Right;
using Lanlavik.IC.Common.Linq;

#pragma warning disable CS1591

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Module des parcelles
    /// </summary>
    public partial class InputPlotModule : PVModule<PV.Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, PV.Common.Parcels.Plot.Plot, PlotView>
    {
        /// <summary>
        /// Runs when the crop's yield unit changes, and only while the realized yield is unlocked.
        /// It converts the realized yield and its six-year history from the previous unit to the
        /// new one. The previous unit is taken from RealizedYieldUnitId, which this handler keeps
        /// in step with the last accepted unit.
        /// </summary>
        private void YieldUnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotCrop, PlotCropView, Guid?> e)
        {
            // A null lock counts as unlocked, the same as 0. Any other value leaves the yields
            // untouched, and only the action refresh runs.
            if (e.EntityView.IsRealizedYieldLocked == null || e.EntityView.IsRealizedYieldLocked == 0)
            {
                LookupUnit oldUnit = null;
                LookupUnit newUnit = null;
                if (e.EntityView.RealizedYieldUnitId != null)
                {
                    oldUnit = LookupUnitDataProvider.GetEntity(e.EntityView.RealizedYieldUnitId.Value);
                }

                if (e.CurrentValue != null)
                {
                    newUnit = LookupUnitDataProvider.GetEntity(e.CurrentValue.Value);
                }

                // Nursery and post plots carry no yield unit, so any real unit is reset to empty.
                // The early return skips both the unit bookkeeping and the action refresh.
                if (e.EntityView.PVPlotKind == PVPlotKinds.Pepiniere ||
                    e.EntityView.PVPlotKind == PVPlotKinds.Post)
                {
                    if (!GuidHelper.IsNullOrEmpty(e.CurrentValue))
                    {
                        e.EntityView.YieldUnitId = Guid.Empty;
                        return;
                    }
                }

                // Values are converted only when both units resolve and share the same UnitKinds.
                // Otherwise only the stored unit changes and the numbers are kept as they are.
                if (oldUnit != null && newUnit != null)
                {
                    if (oldUnit.UnitKinds == newUnit.UnitKinds)
                    {
                        if (!GuidHelper.IsNullOrEmpty(e.CurrentValue) &&
                            !GuidHelper.IsNullOrEmpty(e.EntityView.RealizedYieldUnitId))
                        {
                            //on converti la valeur actuelle
                            if (e.EntityView.RealizedYield != null)
                            {
                                // The factor is old Conversion divided by new Conversion. For
                                // example, with old 100 and new 1 the factor is 100, so a yield of
                                // 3 becomes 300. A null realized yield stays null.
                                e.EntityView.RealizedYield *= oldUnit.Conversion / newUnit.Conversion;
                            }
                        }

                        //on converti la valeur de chaque rendement
                        var yieldHistory = e.EntityView.YieldHistory;
                        // The history is put into edit mode only if it is not already editing, so
                        // an edit already open is not restarted. It is not ended here.
                        if (!yieldHistory.IsEditing)
                        {
                            yieldHistory.BeginEdit();
                        }

                        yieldHistory.YieldMinusOne *= oldUnit.Conversion / newUnit.Conversion;
                        yieldHistory.YieldMinusTwo *= oldUnit.Conversion / newUnit.Conversion;
                        yieldHistory.YieldMinusThree *= oldUnit.Conversion / newUnit.Conversion;
                        yieldHistory.YieldMinusFour *= oldUnit.Conversion / newUnit.Conversion;
                        yieldHistory.YieldMinusFive *= oldUnit.Conversion / newUnit.Conversion;
                        yieldHistory.YieldMinusSix *= oldUnit.Conversion / newUnit.Conversion;
                    }
                }

                // Remember the accepted unit so that the next unit change converts from it.
                e.EntityView.RealizedYieldUnitId = e.CurrentValue;
            }

            UpdateIsActionsNeedRefresh(e.EntityView.ParentView as PlotView);
        }

        /// <summary>
        /// Paramètres de la culture courante
        /// </summary>
        private LookupCrop CurrentCrop { get; set; }

        /// <summary>
        /// Whether the plot's crop destination may stand: none is given, or it is one of the destinations of its crop's
        /// botanical species (as the crop change keeps it). A failed destination lookup is thrown.
        /// </summary>
        private bool IsValidCropDestination(PV.Common.Parcels.Plot.Plot plot)
        {
            if (plot?.PlotCrop?.CropDestinationId == null)
                return true;

            // A destination is rejected when the crop is missing or cannot be found, because its
            // botanical species is needed.
            LookupCrop lookupCrop = plot.PlotCrop.CropId.HasValue ? this.LookupCropDataProvider.GetEntity(plot.PlotCrop.CropId.Value) : null;
            if (lookupCrop == null)
                return false;

            LookupCropDestinationFilter filter = new LookupCropDestinationFilter();
            filter.LoadingLevel = LoadingLevel.Friendly;
            filter.BotanicalSpeciesId = lookupCrop.BotanicalSpeciesId;
            BusinessResult businessResult;
            // Destinations are filtered by the crop's botanical species. Violations in the lookup
            // result are thrown before the list is searched.
            List<LookupCropDestination> cropDestinations = this.LookupCropDestinationDataProvider.GetEntities(filter, out businessResult).ToList();
            if (businessResult.HasViolations())
                this.ThrowBusinessResult(businessResult);

            // Both the id and the species membership must match the loaded destination.
            return cropDestinations.Any(cropDestination => cropDestination.Id == plot.PlotCrop.CropDestinationId
                                                           && cropDestination.BotanicalSpeciesIds.Contains(lookupCrop.BotanicalSpeciesId));
        }

        /// <summary>
        /// Copies the new destination onto the plot entity first, because IsValidCropDestination
        /// reads the entity, not the view. It then clears the view's value if that destination does
        /// not fit the crop.
        /// </summary>
        private void CropDestinationIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotCrop, PlotCropView, int?> e)
        {
            PV.Common.Parcels.Plot.Plot plot = (e.EntityView.ParentView as PlotView).Entity;
            plot.PlotCrop.CropDestinationId = e.EntityView.CropDestinationId;

            if (!IsValidCropDestination(plot))
            {
                e.EntityView.CropDestinationId = null;
            }
        }

        /// <summary>
        /// Clears any objective yield entered on a nursery or post plot. The kind is read from the
        /// parent view's PlotCrop. The module's actions are then refreshed in every case.
        /// </summary>
        private void ObjectiveYieldProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotCrop, PlotCropView, decimal?> e)
        {
            PlotView parentView = (PlotView)e.EntityView.ParentView;
            if (parentView.PlotCrop.PVPlotKind == PVPlotKinds.Pepiniere ||
                parentView.PlotCrop.PVPlotKind == PVPlotKinds.Post)
            {
                if (e.CurrentValue != null)
                {
                    e.EntityView.ObjectiveYield = null;
                }
            }

            UpdateIsActionsNeedRefresh(parentView);
        }

        /// <summary>
        /// Nursery and post plots take no residue yield, so any value is cleared back to null.
        /// </summary>
        private void ResidueYieldProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotCrop, PlotCropView, decimal?> e)
        {
            if (e.EntityView.PVPlotKind == PVPlotKinds.Pepiniere ||
                e.EntityView.PVPlotKind == PVPlotKinds.Post)
            {
                if (e.CurrentValue != null)
                {
                    e.EntityView.ResidueYield = null;
                }
            }
        }

        /// <summary>
        /// Same rule for the residue unit, but it is cleared to Guid.Empty rather than null.
        /// </summary>
        private void ResidueYieldUnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotCrop, PlotCropView, Guid?> e)
        {
            if (e.EntityView.PVPlotKind == PVPlotKinds.Pepiniere ||
                e.EntityView.PVPlotKind == PVPlotKinds.Post)
            {
                if (e.CurrentValue != null)
                {
                    e.EntityView.ResidueYieldUnitId = Guid.Empty;
                }
            }
        }

        /// <summary>
        /// Initialize PlotCrop
        /// </summary>
        /// <param name="plot">Current plot</param>
        /// <param name="cropId">new crop</param>
        private void InitializePlotCrop(PlotView plot, Guid cropId)
        {
            LookupCrop lookupCrop = null;

            // The evaluable crop list is loaded only to check its business result. If it reports a
            // problem, the plot is left unchanged.
            var filter = new LookupCropFilter();
            filter.DataKinds = DataKinds.Evaluable;
            filter.LoadingLevel = LoadingLevel.Tiny;
            filter.CropInfoLevels = LookupCropInfoLevels.Essential;
            _ = LookupCropDataProvider.GetEntities(filter, out var businessResult);
            if (!CheckBusinessResult(businessResult))
            {
                return;
            }

            lookupCrop = LookupCropDataProvider.GetEntity(cropId);
            if (lookupCrop == null)
            {
                return;
            }

            // The plot description is put into edit mode before its image is replaced with the
            // crop's image.
            if (lookupCrop.Id != Guid.Empty)
            {
                plot.PlotDescription.BeginEdit();
                plot.PlotDescription.ImageId = lookupCrop.ImageId;
            }

            plot.PlotCrop.AspectId = lookupCrop.AspectId;
            plot.PlotCrop.CropName = lookupCrop.Name;
            plot.PlotCrop.IsCropPerennial = lookupCrop.IsPerennial;
            plot.PlotCrop.BotanicalSpeciesId = lookupCrop.BotanicalSpeciesId;
            // The attachment kind is handed to ChangeAttachmentKind, which compares the old and
            // new kinds before overwriting them.
            if (plot.PlotCrop.AttachmentKind != lookupCrop.AttachmentKind)
            {
                ChangeAttachmentKind(plot, lookupCrop);
            }

            // Planting and main-crop plots take the crop's defaults only where the plot has no
            // value yet, so values the user entered are kept. Other kinds have every yield field
            // and unit cleared.
            if (plot.PlotCrop.PVPlotKind == PVPlotKinds.Planting || plot.PlotCrop.PVPlotKind == PVPlotKinds.MainCrop)
            {
                if (GuidHelper.IsNullOrEmpty(plot.PlotCrop.YieldUnitId) && CheckBusinessResult(businessResult))
                {
                    plot.PlotCrop.YieldUnitId = lookupCrop.YieldUnitId;
                }

                if (plot.PlotCrop.ObjectiveYield == null)
                {
                    plot.PlotCrop.ObjectiveYield = lookupCrop.ObjectiveYield;
                }

                if (GuidHelper.IsNullOrEmpty(plot.PlotCrop.ResidueYieldUnitId))
                {
                    plot.PlotCrop.ResidueYieldUnitId = lookupCrop.ResidueYieldUnitId;
                }

                if (plot.PlotCrop.ResidueYield == null)
                {
                    plot.PlotCrop.ResidueYield = lookupCrop.ResidueYield;
                }
            }
            else
            {
                plot.PlotCrop.ObjectiveYield = null;
                plot.PlotCrop.YieldUnitId = Guid.Empty;
                plot.PlotCrop.ResidueYield = null;
                plot.PlotCrop.ResidueYieldUnitId = Guid.Empty;
            }
        }

        /// <summary>
        /// Réinitialise les valeurs de liaison de la parcelle si l'implantation change au delà de son bornage
        /// </summary>
        /// <param name="plot">parcelle en cours</param>
        /// <param name="lookupCrop">culture correspondant à la plante</param>
        private void ChangeAttachmentKind(PlotView plot, LookupCrop lookupCrop)
        {
            // Leaving the rowed kind cancels pending edits on the planted grapes. It then replaces
            // them with an empty collection without opening an edit.
            if (plot.PlotCrop.AttachmentKind == AttachmentKind.Rowed && lookupCrop.AttachmentKind != AttachmentKind.Rowed)
            {
                if (plot.PlantedGrapes != null)
                {
                    plot.PlantedGrapes.CancelEdit();
                }
                plot.SetValueWithoutEdit(PlotView.PlantedGrapesProperty, new PlantedGrapeCollection());
            }
            // Moving between rowed and attached in either direction locks both dates and empties
            // them.
            if ((plot.PlotCrop.AttachmentKind == AttachmentKind.Rowed && lookupCrop.AttachmentKind == AttachmentKind.Attached)
                || (plot.PlotCrop.AttachmentKind == AttachmentKind.Attached && lookupCrop.AttachmentKind == AttachmentKind.Rowed))
            {
                plot.PlotCrop.IsHarvestingDateLocked = 1;
                plot.PlotCrop.IsSowingDateLocked = 1;
                plot.PlotCrop.SowingDate = null;
                plot.PlotCrop.HarvestingDate = null;
            }
            if (plot.PlotCrop.AttachmentKind == AttachmentKind.Attached && lookupCrop.AttachmentKind == AttachmentKind.Rowed)
            {
                ChangeOtherCropDataToPlanting(plot);
            }
            plot.PlotCrop.AttachmentKind = lookupCrop.AttachmentKind;
            // The planting operations are told of the change once the new kind is stored.
            PlantingPlotOperations.AttachmentKindChanged(plot.Yield());
        }

        /// <summary>
        /// Retourne l'implantation possible pour le type de parcelle
        /// </summary>
        /// <param name="plot">parcelle courante</param>
        /// <returns>Implantation retournée</returns>
        private static AttachmentKind GetAllowedAttachmentKind(PlotView plot)
        {
            // Planting plots allow both kinds as a combined flag value. Every other plot kind
            // allows only Attached.
            if (plot.PlotCrop.PVPlotKind == PVPlotKinds.Planting)
            {
                return AttachmentKind.Rowed | AttachmentKind.Attached;
            }
            return AttachmentKind.Attached;
        }

        /// <summary>
        /// Clears the crop data that does not apply to a planting. It then removes from the lists
        /// every plot other than this one, matched on both Id and ParentId.
        /// </summary>
        private void ChangeOtherCropDataToPlanting(PlotView plot)
        {
            plot.PlotCrop.DestructionDate = null;
            plot.PlotCrop.CropDestinationId = null;
            plot.PlotCrop.IsGrazedByDairyCows = false;
            plot.PlotCrop.RegrowthId = null;
            if (IsCutting)
            {
                // ToList takes a snapshot, so the collections can be changed while looping. In
                // cutting mode each removed view also leaves CutViews.
                foreach (var item in CutViews.Where(p => p.Entity.Id != plot.Entity.Id || p.Entity.ParentId != plot.Entity.ParentId).ToList())
                {
                    CutViews.Remove(item);
                    CurrentItems.Remove(item);
                }
            }
            else
            {
                foreach (PlotView item in CurrentItems.Where(p => p.Entity.Id != plot.Entity.Id || p.Entity.ParentId != plot.Entity.ParentId).ToList())
                {
                    // Set only when at least one other plot is removed, so those removals can be
                    // undone.
                    IsDeleteCancelable = true;
                    CurrentItems.Remove(item);
                }
            }
        }

        /// <summary>
        /// Blocks moving to another plot while error-level property violations remain, provided the
        /// move can be cancelled.
        /// </summary>
        private void CurrentMainAndSecondaryPlots_CurrentChanging(object sender, CurrentChangingEventArgs e)
        {
            if (HasPropertiesViolation(BusinessViolationLevel.Error) && e.IsCancelable)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Builds the planted-grape detail module outside map mode. It links the module to this
        /// module and its active sheet, and resets its surface unit before returning it.
        /// </summary>
        private InputPlantedGrapeModule GetPlantedGrapeDetailModule()
        {
            InputPlantedGrapeModule module = InstanceFor<InputPlantedGrapeModule>(InputPlantedGrapeModule.DetailDescription);
            module.IsMapMode = false;
            module.ParentModule = this;
            module.LookupModuleSheet = this.LookupActiveSheet;
            module.IsMapObjectAvailable = false;
            module.ResetSurfaceLookupUnit();
            return module;
        }

        /// <summary>
        /// Without the editing right the command is denied. While merging it is unavailable. It is
        /// allowed only when exactly one planted grape is selected.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.PlantedGrapes.SelectionState")]
        [DependOn("CurrentItems.CurrentItem.IsAdding")]
        public RightType CutPlantedGrapeRightType
        {
            get
            {
                if (!FunctionManagerClientHelper.HasRight(FunctionManager.Instance, "195", RightKind.Editing))
                {
                    return RightType.Denied;
                }
                if (this.IsMerging)
                {
                    return RightType.Unavailable;
                }

                if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.PlantedGrapes != null && this.CurrentItems.CurrentItem.PlantedGrapes.SelectedItems.Count == 1)
                {
                    return RightType.Allowed;
                }
                return RightType.Unavailable;
            }
        }

        /// <summary>
        /// Same right check as cut, but it needs more than one selected planted grape.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.PlantedGrapes.SelectionState")]
        public RightType MergePlantedGrapeRightType
        {
            get
            {
                if (!FunctionManagerClientHelper.HasRight(FunctionManager.Instance, "195", RightKind.Editing))
                {
                    return RightType.Denied;
                }
                if (IsMerging)
                {
                    return RightType.Unavailable;
                }

                if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.PlantedGrapes != null && this.CurrentItems.CurrentItem.PlantedGrapes.SelectedItems.Count > 1)
                {
                    return RightType.Allowed;
                }
                return RightType.Unavailable;
            }
        }

        /// <summary>
        /// Localized header formatted with the plot unit symbol. It recomputes when the symbol
        /// changes or the list becomes empty or non-empty.
        /// </summary>
        [DependOn("PlotUnit.Symbol")]
        [DependOn("CurrentItems.IsEmpty")]
        public string PlantedGrapeSurfaceHeader => ApplicationResources.Instance.GetString(
            "Core.Parcels.Plot.InputPlotForm.PlantedGrapeSurface",
            PlotUnitSymbol);
    }
}
