/*
 * Prepares the filter parameters of four lookup modules (leaf analysis, surface unit, residue
 * yield unit and next crop) just before each loads, and attaches the module's handlers to manager
 * commands, help videos and plot crop and surface property changes. The initializers share one
 * pattern: when FilterParams is present, the lookup loads at its data-grid level and the criteria
 * text becomes the filter value. On a user click it loads at the open-lookup level, and with any
 * other trigger the loading level is left as it was. The surface and residue yield unit
 * initializers also share three opening flags and set them so only their own is true.
 */
using Lanlavik.Progiciel.Windows.Controls.HelpVideos;
namespace Lanlavik.PV.Core.Parcels.Plot
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Analysis.Leaf;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Export;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Core.UIEntityForm;
    using Lanlavik.PV.Core.Third.Farm;
    using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Lookups;
    using Lanlavik.Windows.Rights;
    using Lanlavik.PV.Common.Right;
    using Action = Lanlavik.PV.Core.Action;
    using Lanlavik.PV.Common.Localization;

    ///<summary>
    /// Lookups management.
    ///</summary>
    public partial class InputPlotModule : IEnvironmentInfo, Action.IActionModal<InputPlotModule, Plot, PlotView>
	{
		#region Lookups

        /// <summary>
        /// Initializes LookupLeafAnalysis parameters before loading LookupLeafAnalysis module.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event params</param>
        private void LookupLeafAnalysis_Initialize(object sender, InitializeLookupModuleEventArgs<LookupLeafAnalysisFilter> e)
        {
            // Hidden leaf analyses are excluded whatever farm group is chosen below.
            e.Params.ShowHidden = false;

            // The farm group comes from the farm of the selected plot's description. Only when
            // there is no selected plot or no description does the default filter supply the
            // groups. If a plot is selected but its farm is not found, FarmGroupIds stays
            // unchanged and the default filter is not used.
            if (CurrentPlots.CurrentItem != null && (CurrentPlots.CurrentItem as PlotView).PlotDescription != null)
            {
                LookupFarm farm = this.LookupFarmDataProvider.GetEntity(((PlotView)CurrentPlots.CurrentItem).PlotDescription.FarmId);

                if (farm != null)
                {
                    e.Params.FarmGroupIds = new List<Guid> { farm.FarmGroupId };
                }
            }
            else
            {
                if (DefaultFilter != null && DefaultFilter.FarmGroupIds.Any())
                {
                    // ToList gives the lookup its own list, so changes to it do not reach
                    // DefaultFilter.FarmGroupIds.
                    e.Params.FarmGroupIds = DefaultFilter.FarmGroupIds.ToList();
                }
            }

            // FilterParams wins over the trigger: a user click that carries filter params still
            // loads at grid level.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.DataGridLeafAnalysis;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.UserClick)
            {
                e.Params.LoadingLevel = LoadingLevel.OpenLookup;
            }
        }

        /// <summary>
        /// Initializes LookupSurfaceUnit parameters before loading LookupUnit module.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event params</param>
        private void InputPlotModule_InitializeSurfaceUnitLookup(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            // Marks the surface unit lookup as the one opening and clears the other two flags, so
            // later handlers can tell which unit lookup this module last initialized.
            this._isSurfaceUnitLookupOpening = true;
            this._isYieldUnitLookupOpening = false;
            this._isResidueYieldUnitLookupOpening = false;

            e.Params.UnitKinds = UnitKinds.Surface;
            e.Params.UnitUsageKinds = UnitUsageKinds.IsPlotUsed;
            e.Params.UnitVisibility = UnitVisibilityKind.IsVisible;
            e.Params.HasFooterNotifier = true;
            // Only plot-used surface units are offered, and the plot-used setting cannot be
            // changed from inside the lookup.
            e.Params.IsPlotUsedIsReadOnly = true;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.DataGridUnit;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.UserClick)
            {
                e.Params.LoadingLevel = LoadingLevel.OpenLookup;
            }
        }

        /// <summary>
        /// Initializes LookupResidueYieldUnit parameters before loading LookupUnit module.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event params</param>
        private void InputPlotModule_InitializeResidueYieldUnitLookup(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            this._isSurfaceUnitLookupOpening = false;
            this._isYieldUnitLookupOpening = false;
            // None of the initializers here sets the yield unit flag to true; both of them only
            // clear it.
            this._isResidueYieldUnitLookupOpening = true;

            // Residue yield units are searched among units of the Yield kind, limited to those
            // visible in plot parameters. The kind is held in temp and assigned after the
            // selection step below.
            UnitKinds temp = UnitKinds.Yield;
            e.Params.UnitUsageKinds = UnitUsageKinds.IsPlotUsed;
            e.Params.UnitVisibility = UnitVisibilityKind.IsVisibleInPlotParams;
            e.Params.HasFooterNotifier = true;

            // Preselects the residue yield unit already on the current crop. For example, with a
            // non-empty ResidueYieldUnitId G, SelectedKeys becomes {G}. With a null or empty id,
            // no key is preselected.
            if (CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.PlotCrop.ResidueYieldUnitId))
            {
                e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.PlotCrop.ResidueYieldUnitId.Value };                
            }

            e.Params.UnitKinds = temp;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.DataGridUnit;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.UserClick)
            {
                e.Params.LoadingLevel = LoadingLevel.OpenLookup;
            }
        }

        /// <summary>
        /// Initializes lookupCrop parameters before loading LookupCropModule.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event params</param>
        private void InputPlotModule_InitializeNextCrop(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
        {
            // These crop settings apply to every trigger, even when the loading level is left
            // untouched.
            e.Params.CropInfoLevels = LookupCropInfoLevels.SimpleWithShowHiddenAndPreference;
            e.Params.AttachmentKind = AttachmentKind.AttachmentOnly;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.DataGridCrop;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                // By default, a filtered grid load shows only referential crops and forbids
                // creating user data from them.
                e.Params.DataKinds = DataKinds.Referential;
                e.Params.CanCreateUserDataFromReferential = false;

                // A creation right or an add-from-referential right on function "91" widens the
                // grid to all data and allows creating user data from referential crops.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "91")
                    || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "91"))
                {
                    e.Params.DataKinds = DataKinds.AllData;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
            }
            else if (e.CurrentTrigger == InitializeTrigger.UserClick)
            {
                // A plain user click opens the lookup on referential data only;
                // CanCreateUserDataFromReferential is not set on this path.
                e.Params.LoadingLevel = LoadingLevel.OpenLookup;
                e.Params.DataKinds = DataKinds.Referential;
            }

            // When raised from a plot crop view, that view's existing next crop is preselected;
            // with no NextCropId nothing is preselected.
            if (sender is PlotCropView)
            {
                if ((sender as PlotCropView).NextCropId.HasValue)
                {
                    e.Params.SelectedKeys = new HashSet<Guid> { (sender as PlotCropView).NextCropId.Value };                
                }
            }

            // Any right other than none on function "217" turns on IsUsedSorted.
            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "217"))
            {
                e.Params.IsUsedSorted = true;
            }

            // Always replaces FarmGroupIds with exactly one group. It is the current item's farm
            // group, or, with no current item, the default farm group from the plot filter
            // settings.
            e.Params.FarmGroupIds = new List<Guid>(1) { (CurrentItems.CurrentItem != null) ? CurrentItems.CurrentItem.FarmGroupId : DefaultFilterSettingsHelper.GetDefaultFarmGroupId(PlotFilter.DefaultFilterSettings) };
        }

        #endregion

        #region Methods

        /// <summary>
        /// Subscribe to events.
        /// </summary>
        private void SubscribeManagerEvents()
        {
            // Each call adds these handlers again, so calling this twice makes every handler run
            // twice per event.
            this.Manager.PreviewCommandExecuted += new EventHandler<PreviewCommandEventArgs>(Manager_PreviewCommandExecuted);
            this.Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
            this.Manager.SaveExecuted += Manager_SaveExecuted;
            this.Manager.AfterSaveExecuted += Manager_AfterSaveExecuted;
            
            // HelpVideosManager is used through its type rather than an instance, so this
            // subscription is not tied to this module's Manager.
            HelpVideosManager.FilterHelpVideos += HelpVideosManager_FilterHelpVideos;
        }

        /// <summary>
        /// Subscribe to property events on plot crop.
        /// </summary>
        private void SubscribePlotCropEvents()
        {
            // These handlers go on the property descriptors of PlotCropView, not on one view, so
            // they fire for changes on any plot crop view. The dates and the crop id get a
            // Changing handler as well as a Changed one; the other properties get only Changed.
            PlotCropView.SowingDateProperty.Changing += SowingDateProperty_Changing;
            PlotCropView.SowingDateProperty.Changed += SowingDateProperty_Changed;
            PlotCropView.HarvestingDateProperty.Changing += HarvestingDateProperty_Changing;
            PlotCropView.HarvestingDateProperty.Changed += HarvestingDateProperty_Changed;
            PlotCropView.DestructionDateProperty.Changing += DestructionDateProperty_Changing;
            PlotCropView.DestructionDateProperty.Changed += DestructionDateProperty_Changed;
            PlotCropView.CropIdProperty.Changing += CropIdProperty_Changing;
            PlotCropView.CropIdProperty.Changed += CropIdProperty_Changed;
            PlotCropView.VarietyIdProperty.Changed += VarietyIdProperty_Changed;
            PlotCropView.ObjectiveYieldProperty.Changed += ObjectiveYieldProperty_Changed;
            PlotCropView.YieldUnitIdProperty.Changed += YieldUnitIdProperty_Changed;
            PlotCropView.CropDestinationIdProperty.Changed += CropDestinationIdProperty_Changed;
            PlotCropView.ResidueYieldProperty.Changed += ResidueYieldProperty_Changed;
            PlotCropView.ResidueYieldUnitIdProperty.Changed += ResidueYieldUnitIdProperty_Changed;
        }

        /// <summary>
        /// Subscribe to property events on plot surface.
        /// </summary>
        private void SubscribeSurfacesEvents()
        {
            // Surface, plan surface, unit and ZNT reduction changes are handled only after they
            // happen. Both spreading surfaces, SPE and ZNT, also get a Changing handler that runs
            // before the new value is set.
            PlotSurfacesView.SurfaceUnitIdProperty.Changed += SurfaceUnitIdProperty_Changed;
            PlotSurfacesView.SurfaceProperty.Changed += SurfaceProperty_Changed;
            PlotSurfacesView.PlanSurfaceProperty.Changed += PlanSurfaceProperty_Changed;
            PlotSPESpreadingSurfaceView.SpreadingSurfaceProperty.Changing += SpeSpreadingSurfaceProperty_Changing;
            PlotSPESpreadingSurfaceView.SpreadingSurfaceProperty.Changed += SpeSpreadingSurfaceProperty_Changed;
            PlotZNTSpreadingSurfaceView.SpreadingSurfaceProperty.Changing += ZntSpreadingSurfaceProperty_Changing;
            PlotZNTSpreadingSurfaceView.SpreadingSurfaceProperty.Changed += ZntSpreadingSurfaceProperty_Changed;
            PlotSurfacesView.ZntReductionAquaProperty.Changed += ZntReductionAquaProperty_Changed;
            PlotSurfacesView.ZntReductionResidentProperty.Changed += ZntReductionResidentProperty_Changed;
        }
        #endregion
    }
}
