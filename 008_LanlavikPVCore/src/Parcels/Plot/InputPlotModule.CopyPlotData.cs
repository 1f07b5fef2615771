/*
 * Keeps linked plots and the module's display state in step with edits made on the plot entry
 * form. Property-change handlers refresh three things: the running total of plan surface, the
 * timeline bounds and crop column headers for the selected harvest year, and the date filter. An
 * edited value on a MonoPlot can be pushed to the other plots that share its MainPlotId. This
 * works through a table that maps each property name to an action writing that value onto a target
 * plot view. Helpers resolve a farm's city, reassign islet ids across the current items, and
 * compute the right types that show or lock the previous undersown crop block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Modale de finalisation de plots pour l'application PV
    /// </summary>
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, PlotView>
    {
        #region Events
        private void ZntReductionAquaProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotSurfaces, PlotSurfacesView, ZNTReductionAqua> e)
        {
            // The changed property's name is the key used to pick the copy action, so it must
            // match a key built in GetCopyPlotDataActions ("ZntReductionAqua").
            CopyPlotData((PlotView)e.EntityView.ParentView, e.Property.Name, e.CurrentValue);
        }

        private void PlanSurfaceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotSurfaces, PlotSurfacesView, decimal?> e)
        {
            // The total is only adjusted for MonoPlot parents. It is kept incrementally: the old
            // value is removed and the new one is added. For example, an old value of 2.5 and a
            // new one of 4 raise TotalPlanSurface by 1.5. A null old value (first entry) only
            // adds, and a null new value (cleared) only subtracts.
            if ((e.EntityView.ParentView as PlotView).PlotCrop.PVPlotKind == PVPlotKinds.MonoPlot)
            {
                if (e.OldValue != null)
                    TotalPlanSurface = TotalPlanSurface - e.OldValue.Value;

                if (e.CurrentValue != null)
                    TotalPlanSurface = TotalPlanSurface + e.CurrentValue.Value;
            }

            // Runs for every plot kind, not just MonoPlot, after any change to the total.
            UpdateRealizedYieldSurfaces(e);
            
        }

        private void CurrentHarvestYearProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, int> e)
        {
            string cropHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.InputPlotForm.Crop");
            // A year of 0 means no harvest year is selected, so the else branch falls back to the
            // current calendar year and to plain headers.
            if (e.CurrentValue != 0)
            {
                // For harvest year Y the timeline spans 1 July of Y-1 to 31 December of Y, so it
                // covers the season leading into the harvest.
                TimeLineStartDate = new DateTime(e.CurrentValue - 1, 7, 1);
                TimeLineEndDate = new DateTime(e.CurrentValue, 12, 31);
                CropHeader = cropHeader + " " + e.CurrentValue.ToString();
                // Each header carries the harvest year minus its offset: Crop is Y, Previous is
                // Y-1, Penultimate Y-2, PrePenultimate Y-3, and N4 to N8 are Y-4 to Y-8.
                PreviousCropHeader = cropHeader + " " + (e.CurrentValue - 1).ToString();                
                PenultimateCropHeader = cropHeader + " " + (e.CurrentValue - 2).ToString();
                PrePenultimateCropHeader = cropHeader + " " + (e.CurrentValue - 3).ToString();
                N4CropHeader = cropHeader + " " + (e.CurrentValue - 4).ToString();
                N5CropHeader = cropHeader + " " + (e.CurrentValue - 5).ToString();
                N6CropHeader = cropHeader + " " + (e.CurrentValue - 6).ToString();
                N7CropHeader = cropHeader + " " + (e.CurrentValue - 7).ToString();
                N8CropHeader = cropHeader + " " + (e.CurrentValue - 8).ToString();
                ParcelsWithoutPlotLabel = ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.InputPlotForm.ParcelsWithoutField", CurrentHarvestYear);
            }
            else
            {
                // With no year selected, the timeline uses the same July-to-December window built
                // on today's year. The headers carry no year suffix, and the parcels label is
                // cleared.
                TimeLineStartDate = new DateTime(DateTime.Now.Year - 1, 7, 1);
                TimeLineEndDate = new DateTime(DateTime.Now.Year, 12, 31);
                CropHeader = cropHeader;
                PreviousCropHeader = cropHeader;
                PenultimateCropHeader = cropHeader;
                PrePenultimateCropHeader = cropHeader;
                N4CropHeader = cropHeader;
                N5CropHeader = cropHeader;
                N6CropHeader = cropHeader;
                N7CropHeader = cropHeader;
                N8CropHeader = cropHeader;
                ParcelsWithoutPlotLabel = "";

            }
        }

        private void FilterDateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ListOfEntities<Common.Parcels.Plot.Plot>, InputPlotModule, DateTime?> e)
        {
            // Changes made from code (trigger Method) are ignored, so only other triggers re-run
            // the filter command. This keeps programmatic date updates from filtering again.
            if (e.PropertyChangeTrigger == PropertyChangeTrigger.Method)
                return;

            e.EntityView.FilterByDateCommand.Execute(null);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Copies one edited value from a MonoPlot to its dependent plots. Non-MonoPlot sources are
        /// ignored. Targets are the current items with the same MainPlotId that are not MonoPlot
        /// themselves, so the source never receives its own value. A property name with no entry in
        /// the action table copies nothing.
        /// </summary>
        private void CopyPlotData(PlotView plotView, string propertyName, object value)
        {
            if (plotView.PlotCrop.PVPlotKind != PVPlotKinds.MonoPlot)
                return;

            var linkedPlots = CurrentItems.Where(plot => plot.PlotCrop.MainPlotId == plotView.PlotCrop.MainPlotId).ToList();
            // The table is rebuilt on every call because each action captures this call's value
            // and source plot view.
            var copyPlotDataActions = GetCopyPlotDataActions(plotView, value);

            foreach (var linkedPlot in linkedPlots) 
            {
                Action<PlotView> copyPlotDataAction;
                if (linkedPlot.PlotCrop.PVPlotKind != PVPlotKinds.MonoPlot && copyPlotDataActions.TryGetValue(propertyName, out copyPlotDataAction)) 
                {
                    copyPlotDataAction(linkedPlot);
                }
            }
        }

        /// <summary>
        /// Builds one action per copyable property, keyed by property name. Each action opens an
        /// edit on the target's sub-view before writing to it. Most actions cast value straight to
        /// the target property's type. Several are limited to certain plot kinds:
        /// NonSpeculativeCrop targets do not receive surfaces, units, spreading surfaces or ZNT
        /// reductions, and they are the only kind that receives BlockNumber and
        /// OrganicAgricultureConductId.
        /// </summary>
        private static Dictionary<string, Action<PlotView>> GetCopyPlotDataActions(PlotView plotView, object value)
        {
            var actions = new Dictionary<string, Action<PlotView>>();

            actions.Add("Name", p =>
            {
                // Name and CityId are copied only when the value is a non-blank string, so a null
                // or whitespace-only value leaves the target unchanged.
                if (CheckStringValue(value))
                {
                    p.PlotDescription.BeginEdit();
                    p.PlotDescription.Name = (string)value;
                }
            });

            // The target gets the source code with a kind-specific suffix: "#" for
            // IntermediateCrop and "$" for Pasture. Other kinds get BeginEdit but keep their code.
            actions.Add("EDICode", p => 
            {
                p.PlotDescription.BeginEdit();
                if (p.PlotCrop.PVPlotKind == PVPlotKinds.IntermediateCrop)
                {
                    p.PlotDescription.EDICode = (string)value + "#";
                }
                else if (p.PlotCrop.PVPlotKind == PVPlotKinds.Pasture)
                {
                    p.PlotDescription.EDICode = (string)value + "$";
                }
            });

            actions.Add("CityId", p =>
            {
                if (CheckStringValue(value))
                {
                    p.PlotDescription.BeginEdit();
                    p.PlotDescription.CityId = (string)value;
                }
            });

            actions.Add("FarmId", p =>
            {
                p.PlotDescription.BeginEdit();
                p.PlotDescription.FarmId = (Guid)value;
            });

            actions.Add("IsletId", p =>
            {
                p.PlotDescription.BeginEdit();
                p.PlotDescription.IsletId = (Guid?)value;
            });

            actions.Add("SoilAnalysisId", p =>
            {
                p.PlotDescription.BeginEdit();
                p.PlotDescription.SoilAnalysisId = (Guid?)value;
            });

            actions.Add("LeafAnalysisId", p =>
            {
                p.PlotPtAnalysis.BeginEdit();
                p.PlotPtAnalysis.LeafAnalysisId = (Guid?)value;
            });

            actions.Add("IrrigationWaterAnalysisId", p =>
            {
                p.PlotPtAnalysis.BeginEdit();
                p.PlotPtAnalysis.IrrigationWaterAnalysisId = (Guid?)value;
            });

            actions.Add("SoilKindId", p =>
            {
                p.PlotDescription.BeginEdit();
                p.PlotDescription.SoilKindId = (Guid?)value;
            });

            actions.Add("PreviousPlotId", p =>
            {
                p.PlotDescription.BeginEdit();
                p.PlotDescription.PreviousPlotId = (Guid?)value;
            });

            actions.Add("Surface", p =>
            {
                if (p.PlotCrop.PVPlotKind != PVPlotKinds.NonSpeculativeCrop)
                {
                    p.PlotSurfaces.BeginEdit();
                    p.PlotSurfaces.Surface = (decimal)value;
                }
            });

            actions.Add("SurfaceUnitId", p =>
            {
                if (p.PlotCrop.PVPlotKind != PVPlotKinds.NonSpeculativeCrop)
                {
                    p.PlotSurfaces.BeginEdit();
                    p.PlotSurfaces.SurfaceUnitId = (Guid)value;
                }
            });

            actions.Add("SPESpreadingSurface", p =>
            {
                // The scalar value is not used here; all spreading surfaces are read from the
                // source plot view.
                CopySPESpreadingSurface(plotView, p);
            });

            actions.Add("ZNTSpreadingSurface", p =>
            {
                CopyZNTSpreadingSurface(plotView, p);
            });

            actions.Add("IsSensitiveArea", p =>
            {
                // Only NonSpeculativeCrop and IntermediateCrop targets take the sensitive-area
                // flag.
                if ((p.PlotCrop.PVPlotKind == PVPlotKinds.NonSpeculativeCrop)
                    || (p.PlotCrop.PVPlotKind == PVPlotKinds.IntermediateCrop))
                {
                    p.PlotDescription.BeginEdit();
                    p.PlotDescription.IsSensitiveArea = (bool)value;
                }
            });

            actions.Add("ZntReductionResident", p =>
            {
                if (p.PlotCrop.PVPlotKind != PVPlotKinds.NonSpeculativeCrop)
                {
                    p.PlotSurfaces.BeginEdit();
                    p.PlotSurfaces.ZntReductionResident = (ZNTReductionResident)value;
                }
            });

            actions.Add("ZntReductionAqua", p =>
            {
                if (p.PlotCrop.PVPlotKind != PVPlotKinds.NonSpeculativeCrop)
                {
                    p.PlotSurfaces.BeginEdit();
                    p.PlotSurfaces.ZntReductionAqua = (ZNTReductionAqua)value;
                }
            });

            actions.Add("IsDrained", p =>
            {
                p.PlotDescription.BeginEdit();
                p.PlotDescription.IsDrained = (bool)value;
            });

            actions.Add("BlockNumber", p =>
            {
                if (p.PlotCrop.PVPlotKind == PVPlotKinds.NonSpeculativeCrop)
                {
                    p.PlotDescription.BeginEdit();
                    p.PlotDescription.BlockNumber = (string)value;
                }
            });

            actions.Add("OrganicAgricultureConductId", p =>
            {
                if (p.PlotCrop.PVPlotKind == PVPlotKinds.NonSpeculativeCrop)
                {
                    p.PlotDescription.BeginEdit();
                    // Null is mapped to a null enum explicitly, so clearing the field on the
                    // source also clears it on the target.
                    p.PlotDescription.OrganicAgricultureConductId = value != null ? (OrganicAgricultureConduct)value : (OrganicAgricultureConduct?)null;
                }
            });

            return actions;
        }

        /// <summary>
        /// Returns false for null and non-string values, because the null-propagated length is null
        /// and a comparison with null is false. Whitespace-only strings also give false because the
        /// trimmed length is 0.
        /// </summary>
        private static bool CheckStringValue(object stringValue) => (stringValue as string)?.Trim().Length > 0;

        /// <summary>
        /// Each destination surface is matched to the source surface at index Order - 1, so Order 1
        /// reads source index 0. The source list must therefore hold at least as many entries as
        /// the highest Order on the destination.
        /// </summary>
        private static void CopySPESpreadingSurface(PlotView srcPlot, PlotView destPlot)
        {
            if (destPlot.PlotCrop.PVPlotKind != PVPlotKinds.NonSpeculativeCrop)
            {
                foreach (var destSPSurface in destPlot.PlotSurfaces.PlotSPESpreadingSurfaces)
                {
                    destSPSurface.BeginEdit();
                    // The source SpreadingSurface must have a value, since .Value is read
                    // directly.
                    destSPSurface.SpreadingSurface = srcPlot.PlotSurfaces.PlotSPESpreadingSurfaces[destSPSurface.Order.Value - 1].SpreadingSurface.Value;
                }
            }
        }

        /// <summary>
        /// Unlike the SPE copy, each destination surface reads the source entry at index Order
        /// itself, so Order 1 reads source index 1.
        /// </summary>
        private static void CopyZNTSpreadingSurface(PlotView srcPlot, PlotView destPlot)
        {
            if (destPlot.PlotCrop.PVPlotKind != PVPlotKinds.NonSpeculativeCrop)
            {
                foreach (var destSPSurface in destPlot.PlotSurfaces.PlotZNTSpreadingSurfaces)
                {
                    destSPSurface.BeginEdit();
                    destSPSurface.SpreadingSurface = srcPlot.PlotSurfaces.PlotZNTSpreadingSurfaces[destSPSurface.Order.Value].SpreadingSurface.Value;
                }
            }
        }
        /// <summary>
        /// Récupération du cityId de la première recherche LookupFarm en fonction du farmId
        /// </summary>
        /// <param name="farmId">Affectation en cours</param>
        /// <param name="currentCityId">Cityid en cours</param>
        /// <returns></returns>
        public string GetCityId(Guid farmId, string currentCityId)
        {
            // Returns an empty string unless the current city is empty, the farm id is set, and
            // the farm lookup returns a city. When a city is already present, the result is empty
            // rather than the current value.
            string cityId = string.Empty;

            if (string.IsNullOrEmpty(currentCityId) && !GuidHelper.IsNullOrEmpty(farmId))
            {
                LookupFarm lookupFarm = LookupFarmDataProvider.GetEntity(farmId);
                if (lookupFarm != null)
                {
                    cityId = lookupFarm.CityId.ToString();
                }
            }

            // An empty GUID city id is treated the same as no city.
            if (string.IsNullOrEmpty(cityId) || GuidHelper.IsNullOrEmpty(new Guid(cityId)))
            {
                cityId = string.Empty;
            }

            return cityId;
        }

        /// <summary>
        /// Change les parcelles et les planches correspondant au IsletId à l'IsletId indiqué
        /// </summary>
        /// <param name="oldIsletId">IsletId à remplacer</param>
        /// <param name="newIsletId">IsletId à affecter</param>
        public void ChangeIsletId(Guid oldIsletId, Guid newIsletId)
        {
            // Only current items are scanned. Matching plots are updated through
            // SetValueWithoutEdit, so no edit session is opened on them, unlike the copy actions.
            foreach (var plot in CurrentItems)
            {
                if (plot.PlotDescription.IsletId == oldIsletId)
                {
                    plot.PlotDescription.SetValueWithoutEdit(PlotDescriptionView.IsletIdProperty, newIsletId);
                }
            }
        }
        #endregion internal methods

        #region Properties definition
        /// <summary>
        /// Date de debut pour filtrer la frise
        /// </summary>
        public DateTime TimeLineStartDate
        {
            get { return GetValue(TimeLineStartDateProperty); }
            set { SetValue(TimeLineStartDateProperty, value); }
        }

        /// <summary>
        /// Date de fin pour filtrer la frise
        /// </summary>
        public DateTime TimeLineEndDate
        {
            get { return GetValue(TimeLineEndDateProperty); }
            set { SetValue(TimeLineEndDateProperty, value); }
        }

        /// <summary>
        /// Gestion de la possibilité de modification du blocRights de culture.
        /// </summary>
        [DependOn("CurrentPreviousUndersownPlot.Id")]
        [DependOn("CurrentPreviousUndersownPlot.PlotCrop.CropId")]
        public RightType PreviousUndersownPlotCropOverrideRightType
        {
            get
            {
                // The block is read-only in two cases. The first is when the user lacks creation
                // right "4" and there is either no previous undersown plot or one without a crop.
                // The second is when the current plot has error-level property violations,
                // whatever the rights.
                if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "4") == false
                        && (CurrentPreviousUndersownPlot == null
                            || GuidHelper.IsNullOrEmpty(CurrentPreviousUndersownPlot.PlotCrop.CropId)))
                     // ou les proprietes du plots sont en erreur
                     || (CurrentItems.CurrentItem != null
                         && CurrentItems.CurrentItem.HasPropertiesViolation(BusinessViolationLevel.Error)))
                {
                    return RightType.VisibleNotModifiable;
                }
                else
                {
                    return RightType.Modifiable;
                }
            }
        }

        /// <summary>
        /// Gestion de la possibilité de modification du blocRights de culture.
        /// </summary>
        [DependOn("CurrentPreviousUndersownPlot.Id")]
        [DependOn("CurrentItems.CurrentItem.PlotDescription.Name")]
        [DependOn("CurrentItems.CurrentItem.PlotCrop.AttachmentKind")]
        public RightType PreviousUndersownCropOverrideRightType
        {
            get
            {
                // recupération des intercultures de la liste
                // lock des que 1 dérobée est présente dans la liste
                List<PlotView> interCropPlots = CurrentPlots
                    .Cast<PlotView>()
                    .Where(plot => plot.IsOwned
                                && plot.PlotCrop != null
                                && plot.PlotCrop.PVPlotKind == PVPlotKinds.IntermediateCrop)
                    .ToList();
                // Shipping attachment is checked first, so it hides the block even when intercrops
                // exist or undersown crops are managed.
                if (CurrentItems?.CurrentItem?.PlotCrop?.AttachmentKind == AttachmentKind.UnderShipping)
                {
                    return RightType.Invisible; // cas ou on affecte une culture "sur expedition" le blocRights sera invisible temporairement.
                }
                // The block appears only if an owned intermediate-crop plot is in the list or
                // undersown crops are managed. A plot being added, not yet being modified, and not
                // an intercrop gets a read-only block. Every other current item can edit it.
                if (interCropPlots.Any() || PlotSettings.IsUndersownCropsManaged == ManagementKind.Managed)
                {
                    // Pour les plots de type dérobée le blocRights est toujours modifiable, sauf en cas(en modif) ou on a deplace le plot.
                    if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.PlotCrop != null &&
                        CurrentItems.CurrentItem.IsAdding && // en création
                        CurrentItems.CurrentItem.PlotCrop.PVPlotKind != PVPlotKinds.IntermediateCrop &&
                        !CurrentItems.CurrentItem.IsModifying) // pas en modification
                        return RightType.VisibleNotModifiable;
                    else
                        return RightType.Modifiable;
                }
                // No owned intercrop and no undersown management leaves the block hidden.
                return RightType.Invisible;
            }
        }
        #endregion
    }
}
