/*
 * Prepares the plot input module's lookups and answers the notifications that other screens and
 * lookup footers raise about plots. AddNotifier subscribes the handlers. The
 * InitializeLookupModuleEventArgs overloads fill in a lookup's Params when it starts or is
 * filtered, mostly from the current plot (CurrentItems.CurrentItem) and the default filter's
 * harvest year and farm group. For PAC crop lookups, UpdatePACCropFilter dispatches on the source
 * property to the per-slot setters. The footer handlers give the add command its visibility and
 * farm group, then write the added entity's id into the current plot after BeginEdit. The
 * data-changed handlers refresh or flag only the shown PlotViews whose ids occur in the
 * notification.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using System.Collections.Generic;
using System;
using System.Linq;
using System.ComponentModel;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Settings;
using System.Windows;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Analysis;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.PACList;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Migration;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.Collections;
using System.Reflection;
using MethodBase = System.Reflection.MethodBase;
using PlotFilter = Lanlavik.PV.Common.Parcels.Plot.PlotFilter;
using AspectDataProvider = Lanlavik.PV.Core.Map.Representation.AspectDataProvider;
using LookupCropDataProvider = Lanlavik.PV.Core.List.Crop.LookupCropDataProvider;
using AttachmentKind = Lanlavik.PV.Common.Parcels.Plot.AttachmentKind;
using Lanlavik.Reporting.Rendering;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Module pour la saisie des planches.
    /// </summary>
    public partial class InputPlotModule : Lanlavik.PV.Core.UIEntityForm.PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, Lanlavik.PV.Core.Parcels.Plot.InputPlot.PlotView>
    {
        #region Abonnements aux notifiers en fonction des traitements
        /// <summary>
        /// Subscribes this module once to the aspect provider and each UI notifier; += adds without
        /// checking, so a second call would attach every handler again and each notification would
        /// then be handled twice. Each InputPlotModule_Notified name binds to the overload whose
        /// second parameter matches that notifier's event args type.
        /// </summary>
        private void AddNotifier()
        {
            // Suppression d'une parcelle.
            this.AspectDataProvider.AspectsModified += new EventHandler<AspectDataProvider.AspectsModifiedEventArgs>(this.AspectDataProvider_AspectsModified);

            // Sol au pied modifié.
            this.InstanceFor<UINotifier<SoilAnalysisFooterNotifierEventArgs>>(AnalysisFooterNotifierDescriptions.SoilAnalysisFooterNotifierDescription).Notified += this.InputPlotModule_Notified;

            // Ajout d'un analyse foliaire.
            this.InstanceFor<UINotifier<LeafAnalysisFooterNotifierEventArgs>>(AnalysisFooterNotifierDescriptions.LeafAnalysisFooterNotifierDescription).Notified += this.AddLeafAnalysisFooter_Notified;

            // Eau Irrigation modifiée
            this.InstanceFor<UINotifier<IrrigationWaterAnalysisFooterNotifierEventArgs>>(AnalysisFooterNotifierDescriptions.IrrigationWaterAnalysisFooterNotifierDescription).Notified += this.InputPlotModule_Notified;

            // APPLICATIONS
            this.InstanceFor<UINotifier<ActionSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.ActionSettingsNotifierDescription).Notified += this.InputPlotModule_Notified;

            // DIAGNOSIS
		    this.InstanceFor<UINotifier<DiagnosisSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.DiagnosisSettingsNotifierDescription).Notified += this.InputPlotModule_Notified;

		    // Footers
		    this.InstanceFor<UINotifier<CropFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.CropFooterNotifierDescription).Notified += this.InputPlotModule_Notified;
		    // Crop, variety and unit footers, like the settings notifiers, share the overloaded
		    // InputPlotModule_Notified name; the unit overload fills YieldUnitId or
		    // ResidueYieldUnitId depending on which unit lookup was opening.
		    this.InstanceFor<UINotifier<VarietyFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.VarietyFooterNotifierDescription).Notified += this.InputPlotModule_Notified;
		    this.InstanceFor<UINotifier<UnitFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.UnitFooterNotifierDescription).Notified += this.InputPlotModule_Notified;
		    this.InstanceFor<UINotifier<PlotSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.PlotSettingsNotifierDescription).Notified += this.InputPlotModule_Notified;
		    this.InstanceFor<UINotifier<SoilKindFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.SoilKindFooterNotifierDescription).Notified += this.InputPlotModule_Notified;

		    // Islet and plot changes made elsewhere lead to refreshes of the shown views: the
		    // islet case refreshes only PlotDescription, the plot case the whole view.
		    this.InstanceFor<UINotifier<IsletDataChangedNotifierEventArgs>>(ParcelsDataChangedNotifierDescriptions.IsletDataNotifierChangedDescription).Notified += this.InputPlotModule_Notified;
		    this.InstanceFor<UINotifier<PlotDataChangedNotifierEventArgs>>(ParcelsDataChangedNotifierDescriptions.PlotDataNotifierChangedDescription).Notified += this.InputPlotModule_Notified;

		    // Action changes do not refresh anything right away; they only flag the affected plots
		    // through UpdateIsActionsNeedRefresh.
		    this.InstanceFor<UINotifier<ActionDataChangedNotifierEventArgs>>(ActionDataChangedNotifierDescriptions.ActionDataNotifierChangedDescription).Notified += this.ActionDataChangedNotified;

		    // Planted grape changes likewise only set NeedRefreshPlantedGrapes on the matching
		    // plots.
		    this.InstanceFor<UINotifier<PlantedGrapeDataChangedNotifierEventArgs>>(ParcelsDataChangedNotifierDescriptions.PlantedGrapeDataChangedNotifierDescription).Notified += this.PlantedGrapeDataChangedNotifier_Notified;
        }
        #endregion

        #region Evenements
        /// <summary>
        /// Evènement indiquant que l'année culturale va être modifiée.
        /// </summary>
        public event EventHandler<HarvestYearChangedEventArgs> HarvestYearChanged;
        #endregion

        #region Evenements

        /// <summary>
        /// Logique à exercer lors d'une modification de l'année culturale.
        /// </summary>
        /// <param name="harvestYearId">ID de l'année culturale.</param>
        private void OnHarvestYearChanged(Guid harvestYearId)
        {
            // A new args object is built on each call and carries only the harvest year id.
            HarvestYearChangedEventArgs harvestYearChangedEventArgs = new HarvestYearChangedEventArgs();
            harvestYearChangedEventArgs.HarvestYearId = harvestYearId;
            // The null-conditional call reads the event field once, so with no subscribers nothing
            // is raised and no exception occurs.
            this.HarvestYearChanged?.Invoke(this, harvestYearChangedEventArgs);
        }
        #endregion

        /// <summary>
        /// EvèmentHandler.
        /// </summary>
        public event EventHandler<AddingPlotEventArgs> AddingPlot;

        #region Evenements
        private void OnAddingPlot(PVPlotKinds pVPlotKind)
        {
            // The plot kind passed in may be a combination of PVPlotKinds flags; it is forwarded
            // unchanged.
            AddingPlotEventArgs addingPlotArgs = new AddingPlotEventArgs();
            addingPlotArgs.PVPlotKinds = pVPlotKind;
            this.AddingPlot?.Invoke(this, addingPlotArgs);
        }
        #endregion

        /// <summary>
        /// Sets up the plot lookup, which picks among plots (for example a previous plot). It
        /// restricts the list to user data, one harvest year, the current plot's farm and the plot
        /// kinds enabled in PlotSettings.
        /// </summary>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupPlotFilter> e)
        {
            // If IsFirstHarvestYear reports the default filter's year as the first, the filter
            // gets a freshly generated id. Otherwise it gets the id that GetHarvestYear returns
            // for the PreviousHarvestYear navigation mode.
            if (this.LookupHarvestYearDataProvider.IsFirstHarvestYear(this.PlotFilter.DefaultFilterSettings.HarvestYearId, true))
            {
                e.Params.HarvestYearIds = new List<Guid> { Guid.NewGuid() };
            }
            else
            {
                Guid myChosenHarvestyear = this.LookupHarvestYearDataProvider.GetHarvestYear(this.PlotFilter.DefaultFilterSettings.HarvestYearId, NavigationMode.PreviousHarvestYear, true);
                e.Params.HarvestYearIds = new List<Guid> { myChosenHarvestyear };
            }

            e.Params.DataKinds = DataKinds.User;
            e.Params.IsFilterShown = true;
            // Plot kinds are flags. Planting is always present, and each setting equal to 1 adds
            // its kind. Example: both settings at 1 give Planting | Undersowing | Underplanting;
            // both at 0 leave Planting alone.
            e.Params.PVPlotKinds = PVPlotKinds.Planting;
            if (this.PlotSettings.IsUndersownCropsManaged == 1)
            {
                e.Params.PVPlotKinds = e.Params.PVPlotKinds | PVPlotKinds.Undersowing;
            }

            if (this.PlotSettings.IsSecondaryCropsManaged == 1)
            {
                e.Params.PVPlotKinds = e.Params.PVPlotKinds | PVPlotKinds.Underplanting;
            }

            // Pour filtre sur le FarmId.
            if ((CurrentItems.CurrentItem != null) && (CurrentItems.CurrentItem.PlotDescription != null))
            {
                // Without a current item or description, FarmIds is left as the caller set it.
                e.Params.FarmIds = new List<Guid>() { CurrentItems.CurrentItem.PlotDescription.FarmId };
            }

            // Pour filtre sur la planche précédente.
            if ((CurrentItems.CurrentItem != null) && (CurrentItems.CurrentItem.PlotDescription != null) && (!CurrentItems.CurrentItem.PlotDescription.PreviousPlotId.IsNullOrEmpty()))
            {
                // Preselects the plot already recorded as the previous plot, so the lookup opens
                // on it.
                e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.PlotDescription.PreviousPlotId.Value };
            }

            e.Params.IsActionHarvestParcelsSelector = false;
            e.Params.InputKind = InputKinds.SimpleManagementPlot;

            // Empty crop and variety lists replace null ones, so later code can add to them
            // without a null check; lists already given are kept.
            if (e.Params.CropIds == null)
            {
                e.Params.CropIds = new List<Guid>();
            }

            if (e.Params.VarietyIds == null)
            {
                e.Params.VarietyIds = new List<Guid>();
            }

            // A typed filter takes precedence over the startup trigger. When neither applies,
            // LoadingLevel and FilterValue keep their earlier values.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.ListRequestFilterFront;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.ActiveOnceAtStartup)
            {
                e.Params.LoadingLevel = LoadingLevel.StartApp;
            }

            // Affichage par défaut en mode Web
            e.Params.DisplayPlotKindColumn = true;
            e.Params.DisplayIsletNameColumn = true;
            e.Params.DisplayIsletCodeColumn = true;
            e.Params.DisplayIsletCodeRoColumn = false;
            e.Params.DisplayCropNameColumn = true;
            e.Params.DisplaySoilKindColumn = false;
            e.Params.DisplayVarietyNameColumn = false;
        }

        /// <summary>
        /// Sets up the crop lookup for the current plot's crop field: used crops only, the
        /// attachment kind, data kinds depending on rights, the current crop preselected and a
        /// single farm group.
        /// </summary>
        internal void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
        {
            e.Params.CropInfoLevels = LookupCropInfoLevels.UsedCrop;
            if (this.CurrentItems.CurrentItem != null)
            {
                // An attachment kind the caller already chose is kept; only None is replaced by
                // the kind GetAllowedAttachmentKind derives from the current plot.
                if (e.Params.AttachmentKind == AttachmentKind.None)
                {
                    e.Params.AttachmentKind = GetAllowedAttachmentKind(this.CurrentItems.CurrentItem);
                }
            }
            else
            {
                // With no current plot, Pac is forced even if the caller had set another kind.
                e.Params.AttachmentKind = AttachmentKind.Pac;
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.ListRequestFilterFront;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                // When filtering, the list starts with user data only and no creation from the
                // referential. Right "91" as creation or as add-from-referential widens both. With
                // neither right, referential crops stay hidden.
                e.Params.DataKinds = DataKinds.User;
                e.Params.CanCreateUserDataFromReferential = false;
                if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "91") == true)
                    || (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "91") == true))
                {
                    e.Params.DataKinds = DataKinds.UserAndReferential;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
            }
            else if (e.CurrentTrigger == InitializeTrigger.ActiveOnceAtStartup)
            {
                e.Params.LoadingLevel = LoadingLevel.StartApp;
                // At startup only user data is loaded, whatever the rights. On other triggers
                // without a filter, DataKinds is left unchanged.
                e.Params.DataKinds = DataKinds.User;
            }

            // The preselected crop comes from the PlotCropView that opened the lookup, not from
            // CurrentItems; other senders leave SelectedKeys unchanged.
            if (sender is PlotCropView)
            {
                if ((sender as PlotCropView).CropId.HasValue)
                {
                    e.Params.SelectedKeys = new HashSet<Guid> { (sender as PlotCropView).CropId.Value };
                }
            }

            // Any right on "217" other than None turns on IsUsedSorted.
            if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "217") == false)
            {
                e.Params.IsUsedSorted = true;
            }

            // FarmGroupIds is replaced by a one-element list: the current plot's farm group, or
            // the default filter's when no plot is current. GetFooterFarmGroupId applies the same
            // fallback.
            e.Params.FarmGroupIds = new System.Collections.Generic.List<Guid>(1);
            e.Params.FarmGroupIds.Add(this.CurrentItems.CurrentItem != null ?
                this.CurrentItems.CurrentItem.FarmGroupId :
                this.PlotFilter.DefaultFilterSettings.GetDefaultFarmGroupId());
        }

        #region Lookup IPhytoProductView

        /// <summary>
        /// Fills the PAC crop lookup only when the current plot is a Planting; for other kinds or
        /// no current plot, Params stays as received.
        /// </summary>
        private void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupPACCropFilter> e)
        {
            Common.List.Crop.LookupCrop pCrop = null;

            // The cast assumes CurrentPlots.CurrentItem is a PlotView; the plot's crop is resolved
            // through LookupCropDataProvider to get its botanical species.
            if (this.CurrentPlots.CurrentItem != null && (this.CurrentPlots.CurrentItem as PlotView).PlotCrop.PVPlotKind == PVPlotKinds.Planting)
            {
                if (this.CurrentPlots.CurrentItem != null)
                {
                    if ((this.CurrentPlots.CurrentItem as PlotView).PlotCrop.CropId.HasValue == true)
                    {
                        pCrop = this.LookupCropDataProvider.GetEntity((this.CurrentPlots.CurrentItem as PlotView).PlotCrop.CropId.Value);
                    }
                }

                e.Params.HarvestYearId = this.PlotFilter.DefaultFilterSettings.HarvestYearId;
                if (pCrop != null)
                {
                    e.Params.BotanicalSpeciesId = pCrop.BotanicalSpeciesId;
                }
                else
                {
                    // Without a crop, or when GetEntity returns null, BotanicalSpeciesId is set to
                    // 0 rather than kept from an earlier opening.
                    e.Params.BotanicalSpeciesId = 0;
                }

                // Selection, exclusions and the secondary or interplanting restrictions are
                // applied before the loading level. The returned Params is the same object already
                // held by e, so the result is not used here.
                this.UpdatePACCropFilter(e);

                if (e.FilterParams != null)
                {
                    e.Params.LoadingLevel = LoadingLevel.ListRequestFilterFront;
                    e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                }
                else if (e.CurrentTrigger == InitializeTrigger.ActiveOnceAtStartup)
                {
                    e.Params.LoadingLevel = LoadingLevel.StartApp;
                }
            }
        }

        /// <summary>
        /// The orchard planting date, hemp destination, interplanting cover and ploughing period
        /// lookups take only the default filter's harvest year.
        /// </summary>
        private void InputPlotModuleInitialize(object sender, InitializeLookupModuleEventArgs<LookupOrchardPlantingDateFilter> e)
        {
            e.Params.HarvestYearId = this.PlotFilter.DefaultFilterSettings.HarvestYearId;
        }

        private void InputPlotModuleInitialize(object sender, InitializeLookupModuleEventArgs<LookupHempCultivationDestinationFilter> e)
        {
            e.Params.HarvestYearId = this.PlotFilter.DefaultFilterSettings.HarvestYearId;
        }

        private void InputPlotModule_InitializeInterplantingCoverLookup(object sender, InitializeLookupModuleEventArgs<LookupInterplantingCoverFilter> e)
        {
            e.Params.HarvestYearId = this.PlotFilter.DefaultFilterSettings.HarvestYearId;
        }

        private void InputPlotModule_InitializePloughingPeriodLookup(object sender, InitializeLookupModuleEventArgs<LookupPloughingPeriodFilter> e)
        {
            e.Params.HarvestYearId = this.PlotFilter.DefaultFilterSettings.HarvestYearId;
        }

        /// <summary>
        /// Sets up the OFAG crop lookup. A typed filter sets only the loading level and filter
        /// value; the harvest year and selection are set only at startup.
        /// </summary>
        internal void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupOFAGCropFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.ListRequestFilterFront;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.ActiveOnceAtStartup)
            {
                e.Params.LoadingLevel = LoadingLevel.StartApp;
                // The lookup receives the YearId of the harvest year entity, not its Guid, so
                // GetEntity must find the default filter's harvest year.
                e.Params.HarvestYear = this.LookupHarvestYearDataProvider.GetEntity(this.PlotFilter.DefaultFilterSettings.HarvestYearId).YearId;
                if (this.CurrentItems != null && this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.PlotPER != null)
                {
                    // Sélection de l'élément de la liste
                    if ((this.CurrentItems.CurrentItem.PlotPER.OFAGCropId.HasValue))
                    {
                        // Preselects the plot's current OFAG crop when the PER part exists and has
                        // one.
                        e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.PlotPER.OFAGCropId.Value };
                    }
                }
            }
        }

        /// <summary>
        /// The sowing kind lookup only gets its loading level, following the same
        /// filter-then-startup order as the other lookups.
        /// </summary>
        internal void InputPlotModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSowingKindFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.ListRequestFilterFront;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.ActiveOnceAtStartup)
            {
                e.Params.LoadingLevel = LoadingLevel.StartApp;
            }
        }

        /// <summary>
        /// Chooses the PAC crop lookup's selection and restrictions from the name of the
        /// PlotPACView property that opened it. Without a current item, PAC part or source
        /// property, Params is returned untouched; an unknown property name likewise changes
        /// nothing.
        /// </summary>
        private LookupPACCropFilter UpdatePACCropFilter(InitializeLookupModuleEventArgs<LookupPACCropFilter> e)
        {
            if ((this.CurrentItems.CurrentItem == null) || (this.CurrentItems.CurrentItem.PlotPAC == null) || (e.SourceProperty == null))
            {
                return e.Params;
            }

            // The main PAC crop only preselects its current value; no restriction is added.
            if (e.SourceProperty.Name == PlotPACView.PACCropIdProperty.Name)
            {
                if ((this.CurrentItems.CurrentItem.PlotPAC.PACCropId.HasValue))
                {
                    e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.PlotPAC.PACCropId.Value };
                }
            }
            else if (e.SourceProperty.Name == PlotPACView.SecondaryPACCropIdProperty.Name)
            {
                if ((this.CurrentItems.CurrentItem.PlotPAC.SecondaryPACCropId.HasValue))
                {
                    e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.PlotPAC.SecondaryPACCropId.Value };
                }

                // The secondary crop field sets SecondaryPACCropOnly even when nothing is
                // preselected.
                e.Params.SecondaryPACCropOnly = true;
            }
            else if (e.SourceProperty.Name == PlotPACView.InterplantingPACCrop1IdProperty.Name)
            {
                // Each of the three interplanting slots has its own setter, which selects that
                // slot's crop and excludes the other two.
                this.SetLookupPACCropFilterForInterplantingPACCrop1IdProperty(e);
            }
            else if (e.SourceProperty.Name == PlotPACView.InterplantingPACCrop2IdProperty.Name)
            {
                this.SetLookupPACCropFilterForInterplantingPACCrop2IdProperty(e);
            }
            else if (e.SourceProperty.Name == PlotPACView.InterplantingPACCrop3IdProperty.Name)
            {
                this.SetLookupPACCropFilterForInterplantingPACCrop3IdProperty(e);
            }

            return e.Params;
        }

        /// <summary>
        /// For slot 3, the slot's crop is preselected and the crops of slots 1 and 2 are excluded.
        /// Example: slot 1 = A, slot 2 empty, slot 3 = C gives SelectedKeys {C} and
        /// ExcludedPACCropIds [A].
        /// </summary>
        private void SetLookupPACCropFilterForInterplantingPACCrop3IdProperty(InitializeLookupModuleEventArgs<LookupPACCropFilter> e)
        {
            if (this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop3Id.HasValue)
            {
                e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop3Id.Value };
            }

            // ExcludedPACCropIds is replaced by a new list, so exclusions from a previous opening
            // do not carry over. It may stay empty when the other slots are blank.
            e.Params.ExcludedPACCropIds = new List<Guid>();
            if (this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop1Id.HasValue)
            {
                e.Params.ExcludedPACCropIds.Add(this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop1Id.Value);
            }

            if (this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop2Id.HasValue)
            {
                e.Params.ExcludedPACCropIds.Add(this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop2Id.Value);
            }

            // InterPlantingCropOnly is set whether or not any slot holds a crop.
            e.Params.InterPlantingCropOnly = true;
        }

        /// <summary>
        /// For slot 2, the same rule applies with slots 1 and 3 excluded. Example: slot 1 = A, slot
        /// 2 = B, slot 3 = C gives SelectedKeys {B} and ExcludedPACCropIds [A, C].
        /// </summary>
        private void SetLookupPACCropFilterForInterplantingPACCrop2IdProperty(InitializeLookupModuleEventArgs<LookupPACCropFilter> e)
        {
            if (this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop2Id.HasValue)
            {
                e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop2Id.Value };
            }

            e.Params.ExcludedPACCropIds = new List<Guid>();
            if (this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop1Id.HasValue)
            {
                e.Params.ExcludedPACCropIds.Add(this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop1Id.Value);
            }

            if (this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop3Id.HasValue)
            {
                e.Params.ExcludedPACCropIds.Add(this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop3Id.Value);
            }

            e.Params.InterPlantingCropOnly = true;
        }

        /// <summary>
        /// For slot 1, slots 2 and 3 are excluded. When slot 1 is empty, SelectedKeys keeps
        /// whatever value it already had.
        /// </summary>
        private void SetLookupPACCropFilterForInterplantingPACCrop1IdProperty(InitializeLookupModuleEventArgs<LookupPACCropFilter> e)
        {
            if (this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop1Id.HasValue)
            {
                e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop1Id.Value };
            }

            e.Params.ExcludedPACCropIds = new List<Guid>();
            if (this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop2Id.HasValue)
            {
                e.Params.ExcludedPACCropIds.Add(this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop2Id.Value);
            }

            if (this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop3Id.HasValue)
            {
                e.Params.ExcludedPACCropIds.Add(this.CurrentItems.CurrentItem.PlotPAC.InterplantingPACCrop3Id.Value);
            }

            e.Params.InterPlantingCropOnly = true;
        }
        #endregion

        #region Notifications of the lookups' footers and of the other screens

        /// <summary>
        /// The soil analysis lookup's footer: a soil analysis may be added from the plot with the creation right on soil
        /// analyses, for the farm group of the current plot (of the default filter without one); the one added becomes the
        /// current plot's.
        /// </summary>
        private void InputPlotModule_Notified(object sender, SoilAnalysisFooterNotifierEventArgs e)
        {
            // Each footer handler works in three stages. AddCommandVisibility decides whether the
            // add command may run, AddCommandAccess tells the add screen where the entity goes,
            // and EntityAdded writes the new id into the plot. Other levels are ignored.
            if (e == null || e.NotifierLevel == FooterNotifierLevel.None)
                return;

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.AddCommandVisibility:
                    // Soil analyses are checked against the FunctionKeys.SOIL_ANALYSIS creation
                    // right.
                    e.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, FunctionKeys.SOIL_ANALYSIS);
                    break;

                case FooterNotifierLevel.AddCommandAccess:
                    e.FarmGroupId = GetFooterFarmGroupId();
                    e.IsAddedFromPlot = true;
                    break;

                case FooterNotifierLevel.EntityAdded:
                    if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.PlotDescription != null)
                    {
                        // Here and in the other footer handlers, BeginEdit is called on the
                        // sub-view before the id is assigned, so the change belongs to an open
                        // edit of the plot. With no current plot or description, the added
                        // analysis is not linked.
                        CurrentItems.CurrentItem.PlotDescription.BeginEdit();
                        CurrentItems.CurrentItem.PlotDescription.SoilAnalysisId = e.AddedEntityId;
                    }
                    break;
            }
        }

        /// <summary>
        /// The leaf analysis lookup's footer: added from the plot with the creation right "238" (as the grouped plot screen
        /// gives it), for the current plot's farm group; the one added becomes the current plot's.
        /// </summary>
        private void AddLeafAnalysisFooter_Notified(object sender, LeafAnalysisFooterNotifierEventArgs e)
        {
            if (e == null || e.NotifierLevel == FooterNotifierLevel.None)
                return;

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.AddCommandVisibility:
                    // Visibility depends only on the creation right; unlike the crop lookup, no
                    // farm group check is made here.
                    e.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "238");
                    break;

                case FooterNotifierLevel.AddCommandAccess:
                    e.FarmGroupId = GetFooterFarmGroupId();
                    e.IsAddedFromPlot = true;
                    break;

                case FooterNotifierLevel.EntityAdded:
                    // The leaf analysis goes into PlotPtAnalysis; with no current plot or analysis
                    // part, the added entity is not linked.
                    if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.PlotPtAnalysis != null)
                    {
                        CurrentItems.CurrentItem.PlotPtAnalysis.BeginEdit();
                        CurrentItems.CurrentItem.PlotPtAnalysis.LeafAnalysisId = e.AddedEntityId;
                    }
                    break;
            }
        }

        /// <summary>
        /// The irrigation water analysis lookup's footer: added from the plot with the creation right "238" (as the grouped
        /// plot screen gives it), for the current plot's farm group; the one added becomes the current plot's.
        /// </summary>
        private void InputPlotModule_Notified(object sender, IrrigationWaterAnalysisFooterNotifierEventArgs e)
        {
            if (e == null || e.NotifierLevel == FooterNotifierLevel.None)
                return;

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.AddCommandVisibility:
                    e.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "238");
                    break;

                case FooterNotifierLevel.AddCommandAccess:
                    e.FarmGroupId = GetFooterFarmGroupId();
                    e.IsAddedFromPlot = true;
                    break;

                case FooterNotifierLevel.EntityAdded:
                    // The irrigation water analysis goes into the same PlotPtAnalysis part as the
                    // leaf analysis, in its own field.
                    if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.PlotPtAnalysis != null)
                    {
                        CurrentItems.CurrentItem.PlotPtAnalysis.BeginEdit();
                        CurrentItems.CurrentItem.PlotPtAnalysis.IrrigationWaterAnalysisId = e.AddedEntityId;
                    }
                    break;
            }
        }

        /// <summary>
        /// The unit lookups' footer: a unit may be added; the one added goes to the unit field whose lookup was opening
        /// (the yield or the residue yield unit of the current plot's crop).
        /// </summary>
        private void InputPlotModule_Notified(object sender, UnitFooterNotifierEventArgs e)
        {
            if (e == null || e.NotifierLevel == FooterNotifierLevel.None)
                return;

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.AddCommandVisibility:
                    // Adding a unit is always visible. No AddCommandAccess case exists here, so no
                    // farm group is passed.
                    e.CanExecute = true;
                    break;

                case FooterNotifierLevel.EntityAdded:
                    if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.PlotCrop != null)
                    {
                        // The cache is dropped first, so the unit added is found.
                        LookupUnitDataProvider.Invalidate();
                        // A unit that still cannot be found after the refresh is not assigned.
                        if (LookupUnitDataProvider.GetEntity(e.AddedEntityId) != null)
                        {
                            // If both opening flags are set, the yield unit wins. If neither is
                            // set, the unit is added but no field is filled.
                            if (_isYieldUnitLookupOpening)
                            {
                                CurrentItems.CurrentItem.PlotCrop.BeginEdit();
                                CurrentItems.CurrentItem.PlotCrop.YieldUnitId = e.AddedEntityId;
                            }
                            else if (_isResidueYieldUnitLookupOpening)
                            {
                                CurrentItems.CurrentItem.PlotCrop.BeginEdit();
                                CurrentItems.CurrentItem.PlotCrop.ResidueYieldUnitId = e.AddedEntityId;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>The soil kind lookup's footer: the soil kind added becomes the current plot's.</summary>
        private void InputPlotModule_Notified(object sender, SoilKindFooterNotifierEventArgs e)
        {
            // Only EntityAdded is handled; visibility and access levels fall through with nothing
            // set.
            if (e == null || e.NotifierLevel != FooterNotifierLevel.EntityAdded)
                return;

            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.PlotDescription != null)
            {
                CurrentItems.CurrentItem.PlotDescription.BeginEdit();
                CurrentItems.CurrentItem.PlotDescription.SoilKindId = e.AddedEntityId;
            }
        }

        /// <summary>Islets changed on another screen: the plots of the islets updated or deleted are shown again.</summary>
        private void InputPlotModule_Notified(object sender, IsletDataChangedNotifierEventArgs e)
        {
            if (e == null || CurrentItems == null)
                return;

            // Updated and deleted islets are merged into one id set; a null list counts as empty.
            // Example: islets X updated and Y deleted refresh every shown plot whose IsletId is X
            // or Y.
            var isletIds = new HashSet<Guid>((e.Updated ?? new List<Common.Parcels.Islet.Islet>()).Concat(e.Deleted ?? new List<Common.Parcels.Islet.Islet>()).Select(islet => islet.Id));
            // Plots without an IsletId never match.
            foreach (PlotView plotView in CurrentItems.Where(view => view.PlotDescription != null && view.PlotDescription.IsletId.HasValue && isletIds.Contains(view.PlotDescription.IsletId.Value)))
            {
                plotView.PlotDescription.Refresh();
            }
        }

        /// <summary>Plots changed (on this screen or another): those shown here are shown again.</summary>
        private void InputPlotModule_Notified(object sender, PlotDataChangedNotifierEventArgs e)
        {
            // Only Updated plots are considered; when Updated is null, nothing happens even if
            // other lists are filled.
            if (e == null || CurrentItems == null || e.Updated == null)
                return;

            // The HashSet removes duplicate ids, so a plot listed twice is refreshed once.
            var plotIds = new HashSet<Guid>(e.Updated.Select(plot => plot.Id));
            foreach (PlotView plotView in CurrentItems.Where(view => plotIds.Contains(view.Id)))
            {
                plotView.Refresh();
            }
        }

        /// <summary>Actions changed on another screen: the plots they work on have their actions loaded again on the next save.</summary>
        private void ActionDataChangedNotified(object sender, ActionDataChangedNotifierEventArgs e)
        {
            if (e == null || CurrentItems == null)
                return;

            // Added, updated and deleted actions are treated alike; null lists are skipped.
            var actions = new[] { e.Added, e.Updated, e.Deleted }.Where(list => list != null).SelectMany(list => list);
            // An action's plots come from ActionPlots when that list is present, otherwise from
            // the description's InitialPlotsIds, otherwise none. A present but empty ActionPlots
            // therefore yields no plot.
            var plotIds = new HashSet<Guid>(actions.SelectMany(action => action.ActionPlots != null
                ? action.ActionPlots.Select(actionPlot => actionPlot.PlotId)
                : action.ActionDescription != null ? action.ActionDescription.InitialPlotsIds : Enumerable.Empty<Guid>()));
            foreach (PlotView plotView in CurrentItems.Where(view => plotIds.Contains(view.Id)))
            {
                UpdateIsActionsNeedRefresh(plotView);
            }
        }

        /// <summary>Planted grapes changed on another screen: the plots they belong to load them again.</summary>
        private void PlantedGrapeDataChangedNotifier_Notified(object sender, PlantedGrapeDataChangedNotifierEventArgs e)
        {
            if (e == null || CurrentItems == null)
                return;

            // Every planted grape from the three lists adds its PlotId; duplicate ids are merged.
            var plotIds = new HashSet<Guid>(new[] { e.Added, e.Updated, e.Deleted }.Where(list => list != null).SelectMany(list => list).Select(plantedGrape => plantedGrape.PlotId));
            foreach (PlotView plotView in CurrentItems.Where(view => plotIds.Contains(view.Id)))
            {
                // Only the flag is set here; the grapes themselves are loaded later by the view.
                plotView.NeedRefreshPlantedGrapes = true;
            }
        }

        /// <summary>The farm group an analysis added from a footer goes to: the current plot's, else the default filter's.</summary>
        private Guid GetFooterFarmGroupId()
        {
            // Used by the soil, leaf and irrigation water footers at AddCommandAccess.
            return CurrentItems.CurrentItem != null ? CurrentItems.CurrentItem.FarmGroupId : PlotFilter.DefaultFilterSettings.GetDefaultFarmGroupId();
        }
        #endregion
    }
}
