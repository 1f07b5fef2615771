/*
 * Computes the RightType and Visibility values that enable or hide the plot module's ribbon
 * buttons and form sections, and runs the parcel generation command. Most right getters combine
 * three inputs: the user's function rights read from FunctionManager.Instance, whether the module
 * is in map mode, and the business kind or link level of the active sheet. The DependOn attributes
 * name the properties whose changes affect each value. Generation goes through
 * ParcelsGenerationCommand. Its CanExecute handler checks the filter, the available harvest years
 * and the rights. Its Execute handler saves pending edits, shows the generation form, deletes the
 * destination year's existing non-trace plots through Delete, generates new ones and then switches
 * the module to that harvest year.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.PVEnvironment;
using Lanlavik.PV.Common.PVEnvironment.Helper;
using Lanlavik.PV.Common.Prophyl;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Spotifarm;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Module d'édition d'un ensemble de parcelles.
	/// </summary>
	public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>
	{
        /// <summary>
        /// Grants Writing to the generation label only when every check passes. The checks run in
        /// order and the first failing one returns None: a filter exists, it has at least one farm
        /// id, HasToManyItems is not true, PlotAndIsletDomainCount is non-zero and
        /// UnfilteredPlotsCount is zero.
        /// </summary>
        [DependOn("CurrentItems.Count")]
        [DependOn("PlotAndIsletDomainCount")]
        [DependOn("UnfilteredPlotsCount")]
        [DependOn("HasToManyItems")]
        public RightType ParcelsGenerationLabelOverrideRightType
        {
            get
            {
                // Tested first because the next check dereferences
                // PlotFilter.DefaultFilterSettings.
                if (PlotFilter == null)
                    return RightType.None;

                if (PlotFilter.DefaultFilterSettings.FarmIds.Count == 0)
                    return RightType.None;

                // The explicit comparison with true means only a true value disables the label at
                // this step.
                if (HasToManyItems == true)
                    return RightType.None;

                if (PlotAndIsletDomainCount == 0)
                    return RightType.None;

                // Any plot outside the current filter disables the label; only a count of exactly
                // zero lets evaluation continue.
                if (UnfilteredPlotsCount != 0)
                    return RightType.None;

                // Trace items are ignored here. An empty list, or one holding only traces, skips
                // this block and yields Writing. Otherwise the only accepted case is exactly one
                // item that is being added while the module is in Adding state. For example, two
                // non-trace items give None, and so does one already saved item.
                if (CurrentItems.Any(i => !i.IsTrace))
                {
                    // Dans le cas d'une parcelle qui n'est pas en création, le ruban doit être grisé
                    if (CurrentItems.Count != 1 || CurrentItems[0].IsAdding == false || this.EditState != EditState.Adding)
                        return RightType.None;
                }

                return RightType.Writing;
            }
        }

        /// <summary>
        /// RightType override for "Parcels generation" ribbon button
        /// </summary>
        public RightType ParcelsGenerationRibonButtonOverrideRightType
        {
            get
            {
                // Unlike the label, the button looks only at the creation right of the PLOT
                // function and ignores the module's items and counts.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, FunctionKeys.PLOT))
                    return RightType.Writing;

                return RightType.None;
            }
        }

        /// <summary>
        /// Gets som value.
        /// </summary>
        public string ParcelsWithoutPlotLabel
        {
            get
            {
                // The value is held in the module's property store under
                // ParcelsWithoutPlotLabelProperty, read and written through GetValue and SetValue
                // rather than a field.
                return GetValue(ParcelsWithoutPlotLabelProperty);
            }
            set
            {
                SetValue(ParcelsWithoutPlotLabelProperty, value);
            }
        }

        /// <summary>
        /// Nb max d'enregistrement total pour les salles "blanches" Domaines et Parcelles.
        /// </summary>
        public int PlotAndIsletDomainCount
        {
            get
            {
                return GetValue(PlotAndIsletDomainCountProperty);
            }
            set
            {
                SetValue(PlotAndIsletDomainCountProperty, value);
            }
        }

        /// <summary>
        /// Read by ParcelsGenerationLabelOverrideRightType, which returns Writing only while this
        /// count is 0. It is stored through GetValue/SetValue like the other counts.
        /// </summary>
        public int UnfilteredPlotsCount
        {
            get
            {
                return GetValue(UnfilteredPlotsCountProperty);
            }
            set
            {
                SetValue(UnfilteredPlotsCountProperty, value);
            }
        }

        /// <summary>
        /// Exécute la commande de régénération des parcelles
        /// </summary>
        [DependOn("PlotAndIsletDomainCount")]
        [DependOn("UnfilteredPlotsCount")]
        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentItem.IsAdding")]
        public ViewCommand ParcelsGenerationCommand
        {
            get
            {
                // The command object comes from the property store. The DependOn attributes list
                // the counts and current-item state that affect whether it can run.
                return GetValue(ParcelsGenerationCommandProperty);
            }
        }

        /// <summary>
        /// Decides availability on each evaluation. It queries the harvest years usable for plot
        /// generation for the filtered farms, then combines the module's item counts with the
        /// user's rights.
        /// </summary>
        private static void ParcelsGenerationCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputPlotModule> e)
        {
            BusinessResult result;

            // Trace items do not count as real plots for the checks below.
            int itemsCountWitoutTrace = e.EntityView.CurrentItems.Count(item => item.IsTrace == false);
            // Without a filter there are no farm ids to query, so the command is disabled before
            // any lookup.
            if (e.EntityView.PlotFilter == null)
            {
                e.CanExecute = false;
                return;
            }
            // The farm ids come from the module's current default filter, so the list of available
            // years follows the selected farms.
            AvailableLookupHarvestYearFilter filter = new AvailableLookupHarvestYearFilter { LoadingLevel = LoadingLevel.FillEntityOnly, FarmIds = e.EntityView.PlotFilter.DefaultFilterSettings.FarmIds };
            // Restricts the lookup to harvest years usable for plot generation.
            filter.HarvestYearUsage = HarvestYearUsage.PlotGeneration;
            IEnumerable<LookupHarvestYear> availableHarvestYears = e.EntityView.AvailableLookupHarvestYearDataProvider.GetEntities(filter, out result);

            // A lookup with violations disables the command and reports the result through
            // ThrowBusinessResult instead of deciding from the returned list.
            if (result.HasViolations())
            {
                e.CanExecute = false;
                e.EntityView.ThrowBusinessResult(result);
                return;
            }

            // Both groups must hold. The first group requires something to generate from: a
            // non-zero domain/plot count, more than one non-trace item, or exactly one non-trace
            // item with a current item that is not being added. The second group requires the
            // GENERATE_PLOTS creation right, or at least one available year while no current item
            // is being added. Example: count 3, no GENERATE_PLOTS right, two available years and a
            // saved current item give true. Example: count 0 and a single non-trace item in
            // creation give false.
            e.CanExecute = (e.EntityView.PlotAndIsletDomainCount > 0 ||
                  itemsCountWitoutTrace > 1 ||
                  (itemsCountWitoutTrace == 1 && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.IsAdding == false)) &&
                  (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, FunctionKeys.GENERATE_PLOTS) ||
                  (availableHarvestYears.Any() && (e.EntityView.CurrentItems.CurrentItem == null || e.EntityView.CurrentItems.CurrentItem.IsAdding == false)));
        }

        /// <summary>
        /// Runs the generation in sequence: save, dialog, delete, generate, then switch year. Each
        /// step runs only after the previous one succeeded.
        /// </summary>
        private static void ParcelsGenerationCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            BusinessResult result = new BusinessResult();
            bool launchParcelsGeneration = false;
            // The deep copy lets the generation form edit its own filter settings without touching
            // the module's PlotFilter.
            DefaultFilterSettings parcelsGenerationDefaultFilterSettings = CloneableManager.DeepCopy(e.EntityView.PlotFilter.DefaultFilterSettings);

            // SaveExecutedDefault saves pending edits first. A false return sets Handled, and the
            // rest of the method, including the cache clear at the end, is skipped.
            e.Handled = !e.EntityView.Manager.SaveExecutedDefault(sender);

            if (!e.Handled)
            {
                ParcelsGenerationForm parcelsGenerationForm;

                // The active sheet id is passed to the form when a sheet is open; otherwise the
                // form receives null.
                if (e.EntityView.SheetModule.ActiveSheet != null)
                {
                    parcelsGenerationForm = new ParcelsGenerationForm(parcelsGenerationDefaultFilterSettings, e.EntityView.SheetModule.ActiveSheet.SheetId);
                }
                else
                {
                    parcelsGenerationForm = new ParcelsGenerationForm(parcelsGenerationDefaultFilterSettings, null);
                }


                // Nothing is deleted or generated unless the user closes the form with Ok.
                if (parcelsGenerationForm.ShowDialog() == DialogResult.Ok)
                {
                    // Paired with DisableWaitStatus in the finally block, so the wait status ends
                    // even if deletion or generation throws.
                    Wait.EnableWaitStatus();

                    try
                    {
                        // Selects the plots to remove before generating. These are the plots of
                        // the farms and farm groups chosen in the form, in the destination harvest
                        // year picked there.
                        PlotFilter filter = new PlotFilter();
                        filter.LoadingLevel = LoadingLevel.FillEntityOnly;
                        filter.RespectThreshold = false;
                        filter.DefaultFilterSettings = new DefaultFilterSettings()
                        {
                            FarmIds = parcelsGenerationForm.Module.ParcelsGenerationDefaultFilterSettings.FarmIds,
                            FarmGroupIds = parcelsGenerationForm.Module.ParcelsGenerationDefaultFilterSettings.FarmGroupIds,
                            HarvestYearId = parcelsGenerationForm.Module.CurrentItem.DestinationHarvestYearId
                        };
                        // Main, secondary and undersown plots are selected and traces are
                        // excluded, so trace plots of the destination year are left in place.
                        filter.PlotFilterSettings = new PlotFilterSettings() { IsMainPlotVisible = 1, IsSecondaryPlotVisible = 1, IsUndersownPlotVisible = 1, IsTraceVisible = 0 };

                        // Calls the private Delete below, which loads the plots matching this
                        // filter and then deletes them.
                        BusinessResult deletionResult = e.EntityView.Delete(filter);

                        // Generation runs only if CheckBusinessResult accepts the deletion result.
                        if (e.EntityView.CheckBusinessResult(deletionResult))
                        {
                            // Settings are updated from the form's entity only when
                            // GenerateParcels returns true. The flag defers the year switch and
                            // the success message until after the wait status has ended.
                            if (parcelsGenerationForm.Module.GenerateParcels())
                            {
                                launchParcelsGeneration = true;

                                SettingsManager.UpdateSettings(parcelsGenerationForm.Module.CurrentEntity);
                            }
                        }

                    }

                    finally
                    {
                        Wait.DisableWaitStatus();
                    }

                }

                if (launchParcelsGeneration)
                {
                    // Moves the module to the destination harvest year so that it works on the
                    // newly generated year.
                    e.EntityView.OnHarvestYearChanged(parcelsGenerationForm.Module.CurrentItem.DestinationHarvestYearId);

                    int yearId = e.EntityView.LookupHarvestYearDataProvider.GetEntity(parcelsGenerationForm.Module.CurrentItem.DestinationHarvestYearId).YearId; // Pas de GetEntities, car sur le millésime sélectionné pour la génération, on a forcément un FillOneEntityAndOneUpdatableChildList

                    // The message is built with the year number (YearId), not the harvest-year id.
                    DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.ParcelsGenerationForm.ParcelsGenerationSuccess", yearId), MessageBoxButton.OK);
                }

                e.EntityView.CheckBusinessResult(result);
                // The available harvest-year provider is cleared whenever the save succeeded,
                // whether the dialog was confirmed or cancelled.
                e.EntityView.AvailableLookupHarvestYearDataProvider.Clear();
            }
        }
        #region SupprimerParcelles
        /// <summary>
        /// Loads the plots matching the filter with the ParkFeatures info level, deletes them by
        /// id, then asks Spotifarm to delete the sendable ones. Every result is merged into one
        /// BusinessResult, and the method returns at the first failure. A failed load therefore
        /// deletes nothing, and a failed delete sends nothing to Spotifarm.
        /// </summary>
        private BusinessResult Delete(PlotFilter filter)
        {
            BusinessResult overallResult = new BusinessResult();

            // On charge les plots à supprimer.
            var loadResult = ServiceProviderHelper<IInputPlotService>.Instance.Load(filter, PlotInfoLevels.ParkFeatures);
            overallResult.Merge(loadResult);
            if (!overallResult.IsSuccess)
            {
                return overallResult;
            }

            var plotsToDelete = loadResult.Value;
            // Finding no matching plot counts as success: the merged load result is returned
            // without calling DeletePlots.
            if (plotsToDelete.IsNullOrEmpty())
            {
                return overallResult;
            }

            // Ids are collected into a HashSet, so a duplicated plot id is sent only once.
            overallResult.Merge(ServiceProviderHelper<IInputPlotService>.Instance.DeletePlots(new HashSet<Guid>(plotsToDelete.Select(item => item.Id)), false));
            if (!overallResult.IsSuccess)
            {
                return overallResult;
            }


            // The Spotifarm step is skipped when the command is not configured or no sender
            // exists. Only plots that IsSendable accepts are passed to it.
            if (SpotifarmCommand.IsConfigured && this.SpotifarmSender != null)
            {
                SpotifarmSender.Delete(new List<Guid>(plotsToDelete.Where(item => SpotifarmSender.IsSendable(item)).Select(item => item.Id)));
            }
            return overallResult;

        }
        #endregion SupprimerParcelles

        /// <summary>
        /// Active le bouton d'import d'un fichier COMITE si l'onglet actif est assolement pour la ferme sélectionnée.
        /// </summary>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType WizardImportOverrideRightType
        {
            // Always Writing outside map mode. In map mode, Writing only when the active sheet's
            // business kind is IslesDomaineParcelles. No function right is checked.
            get
            {
                if (IsMapMode) // Si je ne suis pas dans les onglet c'est valide
                {
                    if (LookupActiveSheet != null && this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.IslesDomaineParcelles)
                    {
                        return RightType.Writing;
                    }
                    else
                    {
                        return RightType.None;
                    }
                }
                else
                {
                    return RightType.Writing;
                }
            }
        }

        /// <summary>
        /// Active le bouton d'export d'un fichier COMITE si l'onglet actif est assolement pour la ferme sélectionnée.
        /// </summary>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType ExportWizardPlotOverrideRightType
        {
            // Follows the same rule as WizardImportOverrideRightType: Writing outside map mode, or
            // in map mode only on an IslesDomaineParcelles sheet.
            get
            {
                if (IsMapMode) // Si je ne suis pas dans les onglet c'est valide
                {
                    if (LookupActiveSheet != null && this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.IslesDomaineParcelles)
                    {
                        return RightType.Writing;
                    }
                    else
                    {
                        return RightType.None;
                    }
                }
                else
                {
                    return RightType.Writing;
                }
            }
        }

        /// <summary>
        /// Active le bouton d'import d'un fichier COMITE si l'onglet actif est assolement pour la ferme sélectionnée.
        /// </summary>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType IsletWizardImportOverrideRightType
        {
            get
            {
                // Requires the ISLET creation right, map mode and an IslesPPAC sheet. Unlike the
                // plot wizard, it returns None outside map mode.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, FunctionKeys.ISLET))
                {
                    if (IsMapMode)
                    {
                        if (LookupActiveSheet != null && this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.IslesPPAC)
                        {
                            return RightType.Writing;
                        }
                        else
                        {
                            return RightType.None;
                        }
                    }
                    else
                    {
                        return RightType.None;
                    }
                }
                else
                {
                    return RightType.None;
                }
            }
        }
        /// <summary>
        /// Active le bouton d'import si l'onglet actif est assolement pour la ferme sélectionnée.
        /// </summary>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType CadastralPlotWizardImportOverrideRightType
        {
            get
            {
                // Has the same structure as the islet import, but uses the CADASTRAL creation
                // right and a PartsCadastrales sheet.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, FunctionKeys.CADASTRAL))
                {
                    if (IsMapMode)
                    {
                        if (LookupActiveSheet != null && this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.PartsCadastrales)
                        {
                            return RightType.Writing;
                        }
                        else
                        {
                            return RightType.None;
                        }
                    }
                    else
                    {
                        return RightType.None;
                    }
                }
                else
                {
                    return RightType.None;
                }
            }
        }
        /// <summary>
        /// Active le bouton d'import d'un fichier COMITE si l'onglet actif est assolement pour la ferme sélectionnée.
        /// </summary>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType SecondaryObjectWizardImportOverrideRightType
        {
            get
            {
                if (IsMapMode)
                {
                    // Only linear or surface object sheets qualify, and sheets whose business kind
                    // type is Reference are excluded.
                    if (this.LookupActiveSheet != null && (this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.ObjetsLineaires || this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.ObjetsSurfaciques))
                    {
                        if (this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindType != SheetBusinessKindType.Reference)
                        {
                            // The right that is tested depends on the sheet's link level: Team
                            // sheets need the transverse creation right, Farm sheets the farm one.
                            // Example: a Farm-level sheet with only the
                            // TRANSVERSE_SECONDARY_OBJECT creation right gives None.
                            if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, FunctionKeys.TRANSVERSE_SECONDARY_OBJECT) && this.LookupActiveSheet.RightLinkLevel == RightLinkLevel.Team)
                                || (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, FunctionKeys.FARM_SECONDARY_OBJECT) && this.LookupActiveSheet.RightLinkLevel == RightLinkLevel.Farm))
                            {
                                return RightType.Writing;
                            }
                        }
                    }

                    return RightType.None;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// Active le bouton d'export d'un fichier COMITE si l'onglet actif est assolement pour la ferme sélectionnée.
        /// </summary>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType SecondaryObjectWizardExportOverrideRightType
        {
            get
            {
                if (IsMapMode)
                {
                    if (this.LookupActiveSheet != null && (this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.ObjetsLineaires || this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.ObjetsSurfaciques))
                    {
                        if (this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindType != SheetBusinessKindType.Reference)
                        {
                            // Uses the same sheet and link-level gating as the import button, but
                            // tests the Export right kind instead of the creation right.
                            if ((FunctionManagerClientHelper.HasRight(FunctionManager.Instance, FunctionKeys.TRANSVERSE_SECONDARY_OBJECT, RightKind.Export) && this.LookupActiveSheet.RightLinkLevel == RightLinkLevel.Team)
                                 || (FunctionManagerClientHelper.HasRight(FunctionManager.Instance, FunctionKeys.FARM_SECONDARY_OBJECT, RightKind.Export) && this.LookupActiveSheet.RightLinkLevel == RightLinkLevel.Farm))
                            {
                                return RightType.Writing;
                            }
                        }
                    }

                    return RightType.None;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// Active le bouton d'import d'un fichier COMITE si l'onglet actif est assolement pour la ferme sélectionnée.
        /// </summary>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType ExclusionCauseWizardImportOverrideRightType
        {
            get
            {
                if (IsMapMode)
                {
                    if (this.LookupActiveSheet != null && this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.CausesExclusion)
                    {
                        // Team and Farm link levels are both tested against the
                        // TRANSVERSE_EXCLUSION_CAUSE creation right; any other link level gives
                        // None.
                        if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, FunctionKeys.TRANSVERSE_EXCLUSION_CAUSE) && this.LookupActiveSheet.RightLinkLevel == RightLinkLevel.Team)
                             || (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, FunctionKeys.TRANSVERSE_EXCLUSION_CAUSE) && this.LookupActiveSheet.RightLinkLevel == RightLinkLevel.Farm))
                        {
                            return RightType.Writing;
                        }

                    }

                    return RightType.None;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType IntraPlotDataSourceImportRightType
        {
            get
            {
                // Needs both the PLOT Import right and the INTRA_PLOT_DATA_SOURCE creation right.
                // After that it follows the plot wizard rule: Writing outside map mode, or in map
                // mode only on an IslesDomaineParcelles sheet.
                if (FunctionManagerClientHelper.HasRight(FunctionManager.Instance, FunctionKeys.PLOT, RightKind.Import) && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, FunctionKeys.INTRA_PLOT_DATA_SOURCE))
                {
                    if (IsMapMode)
                    {
                        if(this.LookupActiveSheet != null && this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.IslesDomaineParcelles)
                        {

                            return RightType.Writing;
                        }
                        else
                        {
                            return RightType.None;
                        }
                    }
                    else
                    {
                        return RightType.Writing;

                    }

                }
                else
                {
                    return RightType.None;
                }
            }
        }

        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public string ImportSecondaryObjectTitle
        {
            get
            {

                // Returns the ImportDraw resource text for linear or surface object sheets, and an
                // empty string for any other sheet or when no sheet is active.
                if (LookupActiveSheet != null)
                {
                    if (this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.ObjetsLineaires || this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.ObjetsSurfaciques)
                    {
                        return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.ImportDraw");
                    }
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Indique si on peut exporter des fichiers de parcelle pour le conseil.
        /// A noter que cette fonctionnalité est également masquée dans le développement
        /// </summary>
        [DependOn("CurrentHarvestYearId")]
        public RightType ExportProphylOverrideRightType
        {
            // Four gates apply in order. The environment must be a test one, a harvest year must
            // be selected, the provider must find that year, and its YearId must equal
            // ProphylHelper.DefaultYearId.
            get
            {
                if (!EnvironmentHelper.IsTestEnvironment) return RightType.None; // La fonctionnalité n'est utlisée que pour les environnements de test
                if (CurrentHarvestYearId.IsNullOrEmpty()) return RightType.None;

                var harvestYear = LookupHarvestYearDataProvider.GetEntity(CurrentHarvestYearId);
                // A null lookup result disables the export instead of reaching the YearId
                // comparison.
                if (harvestYear == null) return RightType.None;

                if (harvestYear.YearId != ProphylHelper.DefaultYearId)
                    return RightType.None;

                return RightType.Writing;
            }
        }
        /// <summary>
        /// Static, so it depends only on the user's ISLET right and not on module state. Any right
        /// other than none gives Writing.
        /// </summary>
        public static RightType IsletOverrideRightType
		{
			 get
			{
				if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, FunctionKeys.ISLET))
					return RightType.None;
				return RightType.Writing;
			}
		}
		public static RightType ForeignIsletOverrideRightType
		{
			 get
			{
				// Returns None only when the user has no right on all four functions; a right on
				// any one of them gives Writing.
				if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, FunctionKeys.PLOT_LOCATION) && FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, FunctionKeys.LAND_LEASE_DETAIL) && FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, FunctionKeys.REFUND_FARM_PREMIUM) && FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, FunctionKeys.AGROFORESTRY))
					return RightType.None;
				return RightType.Writing;
			}
		}
		public static RightType SoilAnalysisOverrideRightType
		{
			 get
			{
				// Gives Writing for any SOIL_ANALYSIS right other than none.
				if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, FunctionKeys.SOIL_ANALYSIS))
					return RightType.None;
				return RightType.Writing;
			}
		}
		public static RightType FarmLabelOverrideRightType
		{
			get
			{
				// Passes the FARM function's right type through unchanged.
				return FunctionManager.Instance.GetFunction(FunctionKeys.FARM).RightType;
			}
		}
        [DependOn("CurrentItems.CurrentItem.PlotCrop.PVPlotKind")]
        [DependOn("CurrentItems.CurrentPosition")]
		public RightType FarmOverrideRightType
		{
			 get
			{
                // When the FARM right is Writing, the field is writable only for a current item
                // whose crop kind is Islet or ForeignIsland. It is read-only for other items and
                // when no item is selected. Any other FARM right gives None. Example: Writing
                // right with a plain plot selected gives Reading.
                RightType functionRightType = FunctionManager.Instance.GetFunction(FunctionKeys.FARM).RightType;
				if (this.CurrentItems.CurrentItem == null)
				{
					if (functionRightType == RightType.Writing)
						return RightType.Reading;
					else
						return RightType.None;
				}
				else
				{
					if (functionRightType == RightType.Writing)
					{
                        // A current item with a null PlotCrop falls through to Reading.
                        if (CurrentItems.CurrentItem.PlotCrop != null)
                        {
                            if (this.CurrentItems.CurrentItem.PlotCrop.PVPlotKind == PVPlotKinds.Islet || this.CurrentItems.CurrentItem.PlotCrop.PVPlotKind == PVPlotKinds.ForeignIsland)
                            {
                                return RightType.Writing;
                            }
                        }
					    return RightType.Reading;
					}
					else
						return RightType.None;
                }
			}
		}
        
        [DependOn("CurrentItems.CurrentItem.PlotCrop.PVPlotKind")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType PERGroupboxOFAGAndBiodiversity
        {
            get
            {
                // Writing only for a current item whose crop kind is Islet; ForeignIsland does not
                // qualify here, unlike in FarmOverrideRightType.
                if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.PlotCrop != null && CurrentItems.CurrentItem.PlotCrop.PVPlotKind == PVPlotKinds.Islet)
                    return RightType.Writing;

                return RightType.None;
            }
        }
		public static Visibility IsletOverrideVisibility
		{
			get
			{
				// Visibility counterpart of IsletOverrideRightType. Collapsed removes the element
				// from layout entirely instead of leaving empty space.
				if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, FunctionKeys.ISLET))
					return Visibility.Collapsed;
				else
					return Visibility.Visible;
			}
		}
	}
}
