/*
 * Loads the plots shown by the input module, keeps islet surfaces consistent when edits are
 * cancelled, filters the master list and deletes a plot after confirmation. LoadData runs
 * BeforeLoadData, then InitializeProperties, then counts and loads plots in blocks from
 * IInputPlotService, adds plots found on the map sheet but not yet loaded, initialises lookups and
 * finally fills CurrentEntities and refreshes the views, counters and totals. One BusinessResult
 * gathers the errors of every step and is reported once at the end, or earlier when a step fails.
 * PlotFilter, PlotUnit/IsletUnit and the islet surface provider are shared by loading, cancelling
 * and view initialisation.
 */
namespace Lanlavik.PV.Core.Parcels.Plot
{
	using Lanlavik.ComponentModel;
	using Lanlavik.Data;
	using Lanlavik.Data.MWC;
	using Lanlavik.PV;
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.BusinessFilter;
	using Lanlavik.PV.Common.List.HarvestYear;
	using Lanlavik.PV.Common.List.Operation;
	using Lanlavik.PV.Common.List.Unit;
	using Lanlavik.PV.Common.Map;
	using Lanlavik.PV.Common.Parcel;
	using Lanlavik.PV.Common.Parcels;
	using Lanlavik.PV.Common.Parcels.Plot;
	using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
	using Lanlavik.PV.Common.Settings;
	using Lanlavik.PV.Core;
	using Lanlavik.PV.Core.Action;
	using Lanlavik.PV.Core.List.HarvestYear;
	using Lanlavik.PV.Core.List.Operation;
	using Lanlavik.PV.Core.List.Unit;
	using Lanlavik.PV.Core.Map;
	using Lanlavik.PV.Core.Map.Spreading;
	using Lanlavik.PV.Core.Map.Znt;
	using Lanlavik.PV.Core.Mileos;
	using Lanlavik.PV.Core.Parcels.Islet;
	using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;
	using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
	using Lanlavik.PV.Core.Parcels.Plot.Synthesis;
	using Lanlavik.PV.Core.Settings;
	using Lanlavik.PV.Core.UIEntityForm;
	using Lanlavik.Resources;
	using Lanlavik.Rights;
	using Lanlavik.ServiceModel;
	using Lanlavik.Windows;
	using Lanlavik.PV.Common.Authentication;
	using Lanlavik.Windows.Controls;
	using Lanlavik.Progiciel;
	using Lanlavik.Progiciel.ServiceModel;
	using Lanlavik.IC.Core;
	using Lanlavik.Windows.Data;
	using Lanlavik.Windows.Data.PropertyDescription;
	using Lanlavik.Windows.Input;
	using Lanlavik.Windows.Rights;
	using Microsoft.Win32;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Data;
	using System.Linq;
	using System.Resources;
	using System.Runtime.InteropServices;
	using System.Security.AccessControl;
	using System.Text;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Documents;
	using System.Windows.Media.Imaging;
	using System.Windows.Threading;
	
	
	/// <summary>
	/// The plot input module.
	/// </summary>
    [System.Runtime.InteropServices.GuidAttribute("60578A12-DF04-46DC-B499-9B0D34C3A8DD")]
	public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, Core.Parcels.Plot.InputPlot.PlotView>, IEnvironmentInfo, Lanlavik.PV.Core.Action.IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, Lanlavik.PV.Core.Parcels.Plot.InputPlot.PlotView>
	{
		#region Propriétés

        /// <summary>
        ///     <para>Droit sur le message invitant à effectuer un filtrage sur les surfaces définies.</para>
        ///     <para>Default Value: DeniedAccess(1)</para>
        ///     <value value="1">DeniedAccess</value>
        ///     <value value="2">GrantedAccess</value>
        /// </summary>
        public Lanlavik.Rights.RightType EmptyRightType { get; set; }

        /// <summary>
        /// Set to DeniedAccess by InitializeProperties on every load.
        /// </summary>
        public Lanlavik.Rights.RightType FilterByDateButtonRightType
        { get; set; }

        /// <summary>
        ///     <para>Indique si la suppression en cours peut être annulée.</para>
        /// </summary>
        public bool IsDeleteCancelable { get; set; }

        /// <summary>
        /// Reset to false by CancelEditInternal.
        /// </summary>
        public bool IsCurrentCycleChanged
        { get; set; }

        /// <summary>
        /// <para>Harvest year used for PAC creation.</para>
        /// </summary>
        public int CurrentHarvestYear
        { get; set; }

        /// <summary>
        /// <para>Harvest year id used for PAC creation.</para>
        /// </summary>
        public Guid CurrentHarvestYearId
        { get; set; }

        /// <summary>
        ///     <para>Block navigation in details if true</para>
        /// </summary>
        public bool FreezeDetailsNavigation { get; set; }

        /// <summary>
        ///     <para>Gets or sets the plot surface format.</para>
        /// </summary>
        public override string SurfaceFormat { get; set; }

        /// <summary>
        ///     <para>unité surface miroir de la parcelle</para>
        /// </summary>
        public Common.List.Unit.LookupUnit IsletUnit { get; set; }

        /// <summary>
        ///     <para>Unité privilégiée pour la surface des PAC</para>
        /// </summary>
        public Common.List.Unit.LookupUnit PlotUnit { get; set; }

        /// <summary>
        ///     <para>Used while cancel to select the old current item of the plot view</para>
        /// </summary>
        public PlotView OldCurrentItem { get; set; }

        /// <summary>
        ///     <para>Gets or sets a nullable <see cref="DateTime"/> used to filter the plot list.</para>
        /// </summary>
        public DateTime? FilterDate
        { get; set; }

        #endregion

        #region Méthodes publiques

        /// <summary>
        ///     <para>Annule les modifications en cours et rétablit les surfaces des îlots.</para>
        /// </summary>
        protected override void CancelEditInternal()
        {
            // Pending PAC deletions and extra modified plots are dropped first, so the cancel does
            // not carry them into a later save.
            _plotPACIdsToDelete.Clear();
            _additionalModifiedPlots.Clear();

            // Retirer des îlots la surface des PAC principales
            foreach (PlotView item in CurrentPlots)
            {
                // First pass: each main plot linked to an islet takes its current, edited surface
                // back out of the islet, converted from PlotUnit to IsletUnit. The base cancel
                // then restores cached values and the second pass adds the restored surface.
                // Example: a plot restored to 2 but edited to 3 gives -3 then +2, undoing the +1
                // edit on the islet. Surface is read with .Value, so it must have a value for
                // these plots.
                if (item.PlotCrop.PVPlotKind == PVPlotKinds.Plot && !GuidHelper.IsNullOrEmpty(item.PlotDescription.IsletId))
                {
                    this.InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).UpdateIsletSurface(item.PlotDescription.IsletId.Value, item.PlotSurfaces.Surface.Value * (-1), this.PlotUnit, this.IsletUnit);
                }
            }

            // Remettre à l'état les valeurs du cache AVANT MODIFICATIONS
            base.CancelEditInternal();

            // Cleared with the other edit state so a cancelled undersown addition is not carried
            // forward.
            IsNextUndersownPlotAdded = false;
            foreach (PlotView item in CurrentPlots)
            {
				// Second pass: add back the restored surface for the same main plots with an
				// islet that lost their surface in the first pass.
				if (item.PlotCrop.PVPlotKind == PVPlotKinds.Plot && !GuidHelper.IsNullOrEmpty(item.PlotDescription.IsletId))
                {
                    this.InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).UpdateIsletSurface(item.PlotDescription.IsletId.Value, item.PlotSurfaces.Surface.Value, this.PlotUnit, this.IsletUnit);
                }
                // Restored views are no longer flagged as needing an action refresh.
                item.IsActionsNeedRefresh = false;
            }
            IsCurrentCycleChanged = false;

            // Spreading surfaces, planting operations and queued post-save changes are reset, so
            // nothing from the cancelled edit is applied after a later save.
            _speSpreadingSurface.Reset();
            _zntSpreadingSurface.Reset();

            PlantingPlotOperations.Reset();

            _changesToApplyAfterSave.Clear();

            // Queued on the current dispatcher at Background priority, so it runs after pending
            // higher-priority work. Outside map mode, when no item is current, it reselects
            // OldCurrentItem if set, else the first item, and then refreshes CurrentPlots.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                if (this.CurrentItems.CurrentItem == null && !IsMapMode)
                {
                    if (OldCurrentItem != null)
                    {
                        this.CurrentItems.MoveCurrentTo(OldCurrentItem);
                    }
                    else
                    {
                        this.CurrentItems.MoveCurrentToFirst();
                    }
                }

                GetCurrentPlots();
            }), DispatcherPriority.Background, null);
        }

        /// <summary>
        ///     <para>If View plot is visible in master. False if undersown and secondary are not visible by filter</para>
        /// </summary>
        /// <param name="e">Event argument</param>
        private void CurrentItemsProperty_PreviewFilter(object sender, PreviewFilterEventArgs<PlotView> e)
        {
            // In map mode every view visible in master is accepted, including traces. The list
            // view also rejects traces.
            if (IsMapMode)
            {
                e.Accept = e.EntityView.IsVisibleInMaster;
            }
            else
            {
                // on n'affiche pas les traces
                e.Accept = e.EntityView.IsVisibleInMaster && !e.EntityView.IsTrace;
            }
        }

        /// <summary>
        ///     <para>Met à jour le nombre de PAC sélectionnées par type.</para>
        /// </summary>
        private void UpdateSelectedPlotCount()
        {
            // Three separate passes over the selection count main (1), secondary (2) and sown (4)
            // plots. Traces and items without PlotCrop are left out, and any other kind id is
            // counted by none of them.
            _countMainPlotSelected = (from item in CurrentItems.SelectedItems
                                      where item.PlotCrop != null
                                          && item.PlotCrop.PVPlotKindId == 1 // 1 = Principales
                                          && !item.IsTrace // Sans prendre en compte les traces
                                      select item).Count();

            _countSecondaryPlotSelected = (from item in CurrentItems.SelectedItems
                                      where item.PlotCrop != null
                                          && item.PlotCrop.PVPlotKindId == 2 // 2 = Intercalaires
                                          && !item.IsTrace // Sans prendre en compte les traces
                                      select item).Count();

            _countPreviousPlotSelected = (from item in CurrentItems.SelectedItems
                                      where item.PlotCrop != null
                                          && item.PlotCrop.PVPlotKindId == 4 // 4 = culture semée
                                          && !item.IsTrace // Sans prendre en compte les traces
                                      select item).Count();
        }

        /// <summary>
        ///     <para>Loads the data.</para>
        /// </summary>
        /// <returns>Returns false if too many items match the filter</returns>
        public bool LoadData()
        {
            // Runs first so the business filter is loaded and the secondary/undersown visibility
            // flags are forced before counting.
            BeforeLoadData();

            BusinessResult br = new BusinessResult();
            // Cached surface unit and plot lookup entries from a previous load are discarded
            // before reloading.
            this._surfaceLookupUnit = null;
            this.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).Clear();

            PlotKindSurfaceUnit plotSurfaceUnit = ParcelRule.GetPlotKindSurfaceUnit(this.UnitSettings, PlotKindSurfaceUnitType.Plot);
            PlotKindSurfaceUnit isletUnit = ParcelRule.GetPlotKindSurfaceUnit(this.UnitSettings, PlotKindSurfaceUnitType.Islet);

            // A missing unit setting gives Guid.Empty. The islet unit is then not looked up, but
            // the plot unit is looked up whatever the id.
            Guid plotSurfaceUnitId = plotSurfaceUnit != null ? plotSurfaceUnit.UnitId : Guid.Empty;
            Guid isletSurfaceUnitId = isletUnit != null ? isletUnit.UnitId : Guid.Empty;

            InitializeProperties();

            int unfilteredPlotsCount;
            int plotAndIsletDomainCount;
            bool hasToManyItems;
            // When the filtered count exceeds the threshold, the collection comes back empty and
            // the map completion and view setup below are skipped.
            var plots = LoadPlotsByBlock(br, out unfilteredPlotsCount, out plotAndIsletDomainCount, out hasToManyItems);

            // Ajouter les pacs pas encore chargés depuis la map
            if (ParentModule != null && !hasToManyItems)
            {
                // Only for a module with a parent, and only when under the threshold.
                this.LoadMissingPlotsFromMap(br, plots);
            }
           

            // Any load or count error is reported and loading stops before the master list is
            // filled. The return value still depends only on the threshold.
            if (br.HasViolations())
            {
                this.CheckBusinessResult(br);
                return !hasToManyItems;
            }

            if (!hasToManyItems)
            {
                // The harvest year is re-resolved when none is cached or the default filter now
                // points to another year. The crop default dates then come from that year and the
                // licence country.
                if(GuidHelper.IsNullOrEmpty(CurrentHarvestYearId) || CurrentHarvestYearId != PlotFilter.DefaultFilterSettings.HarvestYearId)
                {
                    LookupHarvestYear currentHarvestYear = LookupHarvestYearDataProvider.GetEntity(PlotFilter.DefaultFilterSettings.HarvestYearId);
                    CurrentHarvestYear = currentHarvestYear.YearId;
                    CurrentHarvestYearId = currentHarvestYear.Id;
                }
                // Get life span of crop cycle
                CropDefaultDates cropDefaultDates = new PlotRule().GetCropDefaultDates(CurrentHarvestYear, ((Progiciel.Data.Licence.InstalledLicenceBase)ClientContext.Current.InstalledLicence).Country);

                // Counts from the service are only published when the list is actually loaded.
                this.PlotAndIsletDomainCount = plotAndIsletDomainCount;
                this.UnfilteredPlotsCount = unfilteredPlotsCount;
                FreezeDetailsNavigation = false;

                // Initialiser les recherches
                BusinessResult br1 = InitializeLookups(plots);
                // Errors from lookup initialisation, together with earlier ones, stop loading
                // before the entities are put in the master list.
                br.Merge(br1);

                if (br.HasViolations())
                {
                    this.CheckBusinessResult(br);
                    return !hasToManyItems;
                }

                // Must be set before InitializePlotViews, which copies PlotUnit into every view.
                this.PlotUnit = LookupUnitDataProvider.GetEntity(plotSurfaceUnitId);

                // Date de destruction par défaut des cultures pérennes
                foreach (Common.Parcels.Plot.Plot plot in plots)
                {
                    // A perennial crop (flag 1) without an estimated destruction date gets the
                    // default perennial destruction date of the harvest year. Existing dates are
                    // kept.
                    if (plot.PlotCrop.IsCropPerennial == 1)
                    {
                        if (!plot.PlotCrop.EstimatedDestructionDate.HasValue)
                        {
                            plot.PlotCrop.EstimatedDestructionDate = cropDefaultDates.PerennialCropDestructionDate;
                        }
                    }
                }

                /*Load all plots for master*/
                this.CurrentEntities.LoadFrom(plots);

                /*Update properties*/
                UpdateSelectedPlotCount();
                // Passing true recomputes each view's visibility from the filter and syncs its map
                // object. Totals are computed afterwards from the initialised views.
                InitializePlotViews(true);
                InitializeTotalSurfaces();
            }
            else
            {
                // Over the threshold, CurrentEntities is not reloaded and only the plot unit is
                // refreshed.
                this.PlotUnit = LookupUnitDataProvider.GetEntity(plotSurfaceUnitId);
            }

            // On cache la colonne physionomie quand le droit est refusé.
            if (DisplayDiagnosisColumn == RightType.DeniedAccess)
            {
                ClearDiagnosisColumn();
            }
            // Per-plot cached results are dropped so they are rebuilt for the newly loaded plots.
            _dicMileosBRByPlot = null;

            if (!GuidHelper.IsNullOrEmpty(isletSurfaceUnitId))
            {
                this.IsletUnit = LookupUnitDataProvider.GetEntity(isletSurfaceUnitId);
            }

            // Loaded on every call. Only its business result is merged here.
            br.Merge(LookupOADPhytoDataProvider.GetEntities(new LookupOADPhytoFilter()));

            if (this.GraphManager != null)
            {
                this.GraphManager.ClearCache();
            }

            // The right follows whether any item is current after loading: denied with none,
            // granted otherwise.
            if (this.CurrentItems.CurrentItem == null)
            {
                this.EmptyRightType = RightType.DeniedAccess;
            }
            else
            {
                this.EmptyRightType = RightType.GrantedAccess;
            }

            // Reports every error gathered by the successful path, including the OADPhyto lookup.
            CheckBusinessResult(br);
            
            HasToManyItems = hasToManyItems;
            
            // False means the threshold was exceeded and the list was left unloaded.
            return !hasToManyItems;
        }

        private void InitializeProperties()
        {
            // When DateToday is 1, the label embeds today's short date in the resource string.
            // Otherwise it is empty.
            if (PlotFilter.PlotFilterSettings.DateToday == 1)
            {
                this.DateFilterLabel = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DateFilterLabel", DateTime.Now.Date.ToShortDateString());
            }
            else
            {
                this.DateFilterLabel = "";
            }

            // Copied from the filter settings so the module exposes the date the list is filtered
            // on.
            FilterDate = PlotFilter.PlotFilterSettings.FilterDate;
            FilterByDateButtonRightType = RightType.DeniedAccess;

            this.InitializePlotSettingsDependency(PlotSettings);

            /*Set plot surface fornat*/
            if (this.UnitSettings!=null)
            {
                // Without unit settings the surface format falls back to an empty string.
                this.SurfaceFormat = ParcelRule.SurfaceFormat(this.UnitSettings, PlotKindSurfaceUnitType.Plot);
            }
            else
            {
                this.SurfaceFormat = "";
            }

            // When ending dates are entered, the ending-date column is granted and the first date
            // column is titled as a starting date. Otherwise the right is the default value and
            // the header is a plain date.
            if (ActionSettings.ActionDomainSettings.EndingDateInput)
            {
                EndingDateActionRightType = RightType.GrantedAccess;
                ActionStartingDateHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.StartingDate");
            }
            else
            {
                EndingDateActionRightType = default(RightType);
                ActionStartingDateHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Date");
            }
            
        }

        /// <summary>
        ///     <para>Initializes the plot business filter.</para>
        /// </summary>
        public void InitializePlotBusinessFilter()
        {
            // _isFilterLoaded makes the business filter load once per module instance, however
            // many times LoadData runs.
            if (!this._isFilterLoaded)
            {
                BusinessFilterModule.LoadFilter();
                this._isFilterLoaded = true;
            }
        }

        protected override void BeforeLoadData()
        {
            base.BeforeLoadData();

            InitializePlotBusinessFilter();

            // Crop kinds that are not managed are forced out of the filter, so their plots are not
            // shown even if the saved filter asked for them.
            if (PlotSettings.IsSecondaryCropsManaged == 0)
            {
                PlotFilter.PlotFilterSettings.IsSecondaryPlotVisible = 0;
            }
            if (PlotSettings.IsUndersownCropsManaged == 0)
            {
                PlotFilter.PlotFilterSettings.IsUndersownPlotVisible = 0;
            }

            // Diagnosis information is requested on every load.
            PlotFilter.WithDiagnosisInfo = true;

            // Amount kind comes from the user action settings, cast from its stored id.
            this.AmountKind = (AmountKind)Lanlavik.PV.Core.Settings.SettingsManager.GetSettings<PV.Common.Settings.ActionSettings>().ActionUserSettings.AmountKindId;
            if (_mileosUIHelper != null)
            {
                // Marks the technician list stale so the helper refreshes it on next use.
                _mileosUIHelper.IsTechniciansUpToDate = false;
            }
        }
        
        private static PlotInfoLevels GetLoadInfoLevels()
        {
            // The base levels are always requested. Each function right below that differs from
            // the default RightType adds one more level, as does the licence country check.
            PlotInfoLevels c1 = (PlotInfoLevels.Yield | PlotInfoLevels.Environment | PlotInfoLevels.CropCycle | PlotInfoLevels.PunytCredit | PlotInfoLevels.ActionDefinitionCharacteristics
                | PlotInfoLevels.CurrencyDependency | PlotInfoLevels.DetailContent | PlotInfoLevels.MapEngine | PlotInfoLevels.ConfidenceArea);

            if (Windows.Rights.FunctionManager.Instance.GetFunction("275").RightType != default(RightType))
            {
                c1 |= PlotInfoLevels.ActionCharacteristics;
            }

            if (Windows.Rights.FunctionManager.Instance.GetFunction("316").RightType != default(RightType))
            {
                c1 |= PlotInfoLevels.ActionAnimation;
            }

            if (Windows.Rights.FunctionManager.Instance.GetFunction("305").RightType != default(RightType))
            {
                c1 |= PlotInfoLevels.MaterialCharacteristics;
            }

            if (((Progiciel.Data.Licence.InstalledLicenceBase)ClientContext.Current.InstalledLicence).Country == ((CountryCode)2).ToString())
            {
                c1 |= PlotInfoLevels.CharacteristicsTraceChecked;
            }

            if (Windows.Rights.FunctionManager.Instance.GetFunction("326").RightType != default(RightType))
            {
                c1 |= PlotInfoLevels.Recommendations;
            }

            // Alertes
            if (Windows.Rights.FunctionManager.Instance.GetFunction("238").RightType != default(RightType))
            {
                c1 |= PlotInfoLevels.Alerts;
            }

            return c1;
        }

        private PlotCollection LoadPlotsByBlock(BusinessResult br, out int unfilteredPlotsCount, out int plotAndIsletDomainCount, out bool hasTooManyItems)
        {
            PlotInfoLevels infolevels = GetLoadInfoLevels();

            // A clone is used so the threshold and cursor changes below never alter the module's
            // PlotFilter. Counting ignores the threshold.
            PlotFilter filter = (PlotFilter)this.PlotFilter.Clone();
            filter.RespectThreshold = false; // Pas de threshold pour les comptages

            // The unfiltered count keeps only DefaultFilterSettings, so it measures the domain
            // without the user's extra criteria.
            PlotFilter filterUnFiltered = new PlotFilter();
            filterUnFiltered.DefaultFilterSettings = filter.DefaultFilterSettings;
            filterUnFiltered.RespectThreshold = false;

            // Each service result is merged into br. Their values are read whether or not the call
            // succeeded.
            var countUnfilteredPlotsResult = ServiceProviderHelper<IInputPlotService>.Instance.Count(filterUnFiltered);
            br.Merge(countUnfilteredPlotsResult);
            unfilteredPlotsCount = countUnfilteredPlotsResult.Value;
            var countPlotsResult = ServiceProviderHelper<IInputPlotService>.Instance.Count(filter);
            br.Merge(countPlotsResult);

            var thresholdResult = ServiceProviderHelper<IInputPlotService>.Instance.InputThreshold();
            br.Merge(thresholdResult);

            var countPlotIslets = ServiceProviderHelper<IInputPlotService>.Instance.PlotAndIsletCount(filter.DefaultFilterSettings.FarmIds);
            br.Merge(countPlotIslets);
            plotAndIsletDomainCount = countPlotIslets.Value;

            // Only applies when the module filter respects the threshold. Example: threshold 500
            // with 501 matching plots gives true and an empty list. With 500 plots, loading goes
            // ahead.
            hasTooManyItems = this.PlotFilter.RespectThreshold && countPlotsResult.Value > thresholdResult.Value;

            var plots = new PlotCollection();

            if(hasTooManyItems)
            {
                return plots;
            }

            // Loading uses the threshold again and asks for complete crop cycles.
            filter.RespectThreshold = true;

            string message = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.LoadingMessage");
            // The wait dialog is sized on the filtered count so block progress can be shown.
            using (var wait = new Wait(countPlotsResult.Value, message, true))
            {
                filter.CropCycleComplete = true;

                LoadPlotsByBlock(plots, filter, infolevels, wait, br);
            }

            return plots;
        }

        /// <summary>
        /// <para>Load all plots by blocks into a collection.</para>
        /// </summary>
        private void LoadPlotsByBlock(List<Common.Parcels.Plot.Plot> plots, PlotFilter filter, PlotInfoLevels infolevels, Wait wait, BusinessResult br)
        {
            // Cursor paging: each request asks for plots after LastLoadedId, the id of the last
            // plot received. The cursor starts empty and the loop ends on the first empty block,
            // so the service must return blocks in an order consistent with that id.
            filter.LastLoadedId = Guid.Empty;

            while (true)
            {
                var blockResult = ServiceProviderHelper<IInputPlotService>.Instance.Load(filter, infolevels);
                // Each block is reported at once as well as merged into br for the caller.
                CheckBusinessResult(blockResult);
                br.Merge(blockResult);

                if (blockResult.Value.Count == 0)break;
                
                plots.AddRange(blockResult.Value);

                filter.LastLoadedId = plots[plots.Count - 1].Id;
                // Progress is clamped to StepCount. Example: 120 counted and 130 received gives
                // position 120.
                wait.Position = Math.Min(plots.Count, wait.StepCount);
            }
		}

		/// <summary>
		/// Chargement de pacs pas encore dans la liste mais présentent dans la map
		/// </summary>
		/// <param name="br">Resultat req</param>
		/// <param name="plots">Liste de pacs</param>
		private void LoadMissingPlotsFromMap(BusinessResult br, List<Common.Parcels.Plot.Plot> plots)
        {
            // Skipped when earlier steps failed or no map engine is attached.
            if (!br.IsSuccess) return;
            if (this.MapEngine==null)return;
            SheetRef sheet = this.MapEngine.Content.Map.Sheets.Get(MapCategorySheetView.SheetId);
			// Sheet objects whose ids match no loaded plot's map object id are requested. Example:
			// sheet objects A, B, C and loaded plots on A gives B and C. Empty map ids are
			// ignored.
			HashSet<Guid> knownMapObjectIds = new HashSet<Guid>(plots.Select(item => item.MapObjectId).Where(id => id != Guid.Empty));
			List<Guid> addedIds = sheet.Where(item => !knownMapObjectIds.Contains(item.Id)).Select(item => item.Id).ToList();
			if (addedIds.Count == 0) return;

            PlotFilter filter = new PlotFilter();
            // With no default settings and no threshold, the map ids alone select the plots.
            filter.DefaultFilterSettings = null;
            filter.MapFilter = new MapFilter();
            filter.MapFilter.MapObjectIds = addedIds;
            filter.RespectThreshold = false;
            BusinessResult<List<Common.Parcels.Plot.Plot>> addedBr = ServiceProviderHelper<IInputPlotService>.Instance.Load(filter, GetLoadInfoLevels());
            br.Merge(addedBr);
            // Map-only plots are appended after the block-loaded ones and go through the same
            // lookups and view setup.
            plots.AddRange(addedBr.Value);
        }

        private BusinessResult InitializeLookups(PlotCollection plots)
        {
            // The initializer works on the module and the loaded plots. Its result is handed back
            // for LoadData to merge and check.
            var initializer = new InputPlotModuleLookupsInitializer(this, Windows.Rights.FunctionManager.Instance, plots);
            initializer.Initialize();
            return initializer.Br;
        }

        public void InitializePlotViews(bool initIsVisibleInMaster)
        {
            foreach(PlotView item in CurrentItems)
            {
                // With true, visibility comes from the filter and is synced to the map. With
                // false, every view is forced visible. Unit, surface units and characteristics are
                // set for all views either way.
                if (initIsVisibleInMaster)
                {
                    InitIsVisibleInMaster(item);
                }
                else
                {
                    item.IsVisibleInMaster = true;
                }
                item.PlotUnit = PlotUnit;
                this.SetPlotSurfacesUnit(item);
                item.SetCharacteristicsProperties(false);
            }
        }

        /// <summary>
        /// <para>Retourne la valeur du flag «IsVisibleInMaster» en fonction du filtre plot.</para>
        /// </summary>
        private bool GetIsVisibleInMaster(PlotView view)
        {
            // Visibility depends on the map mode, the surface unit and the current PlotFilter.
            var isVisibiliteInMaster = new IsVisibleInMaster();
            isVisibiliteInMaster.IsMapMode = IsMapMode;
            isVisibiliteInMaster.SurfaceLookupUnit = SurfaceLookupUnit;
            isVisibiliteInMaster.Filter = PlotFilter;
            return isVisibiliteInMaster.Get(view);
        }

        /// <summary>
        ///     <para>Initializes a view when loading a list.</para>
        /// </summary>
        protected override void InitIsVisibleInMaster(PlotView view)
        {
            view.IsVisibleInMaster = GetIsVisibleInMaster(view);
            // The matching geometry on the plot sheet is shown or hidden with the view. A view
            // without a map object on the sheet only gets the flag.
            if (this.PVMapEngine != null)
            {
                GeometryRef desiredMapObject = this.PVMapEngine.Content.Map.Sheets.Get(MapCategorySheetView.SheetId).Get(view.MapObjectId);
                if (desiredMapObject != null)
                {
                    desiredMapObject.Visible = view.IsVisibleInMaster;
                }
            }
        }

        /// <summary>
        ///     <para>Supprime la PAC après confirmation.</para>
        /// </summary>
        /// <param name="deletingPlot"></param>
        private void DeletePlot(PlotView deletingPlot)
        {
            // The first main plot is picked before removal, so it can be the plot being deleted.
            PlotView nextCurrentPlot = null;
            var plotKindsPlot = (from item in CurrentPlots.Cast<PlotView>()
                                 where item.PlotCrop.PVPlotKind == PVPlotKinds.Plot
                                 select item).ToList();
            if (plotKindsPlot.Any())
            {
                nextCurrentPlot = plotKindsPlot.First();
            }
            
            // DR_119391
            this.IsDeleteCancelable = true;

            // The message is built from a one-item collection holding only the plot being deleted.
            String plotNames = new PlotDeleteManager(new ReadOnlyCollection<PlotView>(new List<PlotView>() { deletingPlot })).GetDeleteRequestMessage(false);

            // Undersown deletions skip the dialog. The flag is cleared after every attempt,
            // whatever the outcome.
            if (this.IsUndersownPlotDeleting || DialogBox.ShowDeletingWarning(plotNames) == MessageBoxResult.Yes)
            {
                this.CurrentItems.Remove(deletingPlot);
            }
            this.IsUndersownPlotDeleting = false;

            // DR_119391
            this.IsDeleteCancelable = false;

            // If the plot is still in the list (declined or not removed), it is reselected and the
            // refresh is skipped.
            if (this.CurrentItems.Contains(deletingPlot))
            {
                this.CurrentPlots.MoveCurrentTo(deletingPlot);
                return;
            }
            else if (nextCurrentPlot != null && nextCurrentPlot.IsVisibleInMaster)
            {
                // Otherwise the first main plot becomes current, but only if it is visible in
                // master.
                CurrentItems.MoveCurrentTo(nextCurrentPlot);
            }

            // CurrentPlots is rebuilt later, at Loaded priority, after the removal has been
            // processed.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                GetCurrentPlots();
            }), DispatcherPriority.Loaded, null);
        }

        #endregion
    }
}
