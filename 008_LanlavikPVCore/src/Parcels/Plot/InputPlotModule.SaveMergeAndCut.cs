/*
 * Persists the results of the plot editor's move, merge and cut map operations through the input
 * plot service, then completes the save by refreshing local views, sheets and diagnostics. Each
 * save method gathers the map geometries of the affected plots and drops cached actions that may
 * refer to deleted plots. It then calls the service, merges the returned BusinessResult into the
 * caller's result and hands back the service's PlotChange list. BeforeSaveCut prepares the cut
 * plots (PAC numbers, coordinates, traceability) ahead of SaveCut. Manager_AfterSaveExecuted
 * applies the stored _changesToApplyAfterSave, sends a pending SFTP report, schedules dispatcher
 * reloads, resets the spreading-surface and planting state, and restores the current selection.
 * The data provider properties are created lazily and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Projections;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.SRS;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// assolement saisie parcelle
    /// </summary>
    public partial class InputPlotModule : PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, Lanlavik.PV.Core.Action.IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, InputPlot.PlotView>
    {
        #region Abstract implementation

        /// <summary>
        /// Called when save [move].
        /// </summary>
        private void SaveMove(Lanlavik.Data.BusinessResult br)
        {
            // Converts each modified map object id into the id of its view, which is what the
            // service transforms.
            var ids = ModifiedMapObjectIds.Select(id => GetIMapObjectView(id).Id).ToList();            
            // LastTransformations must hold at least one entry; only the second element of the
            // first transformation is sent, so every moved object receives that same
            // transformation.
            var tr = MoveTool.LastTransformations;
            Lanlavik.Data.BusinessResult b = ServiceProviderHelper<IInputPlotService>.Instance.TransformGeometries(ids, tr[0].Item2);
            // Folds the service result into the caller's result so its errors reach the save
            // pipeline.
            br.Merge(b);

            // Moved plots are reported as modified with no deleted ids, and only when a sender
            // exists.
            if (SpotifarmSender != null)
            {
                var modifiedPlots = GetModifiedMapObjects().Select(item => ((PlotView)GetIMapObjectView(item.Id)).Entity).ToList();
                NotifySpotifarmModifiedPlots(br, modifiedPlots, Array.Empty<Guid>());
            }
        }

        /// <summary>
        /// Merges plots on the service side and returns the PlotChange list it produced, or an
        /// empty list when the call fails or returns no value.
        /// </summary>
        private List<PlotChange> SaveMerge(Lanlavik.Data.BusinessResult businessResult, PlotCollection addedPlots, PlotCollection modifiedPlots, HashSet<Guid> deletedPlotIds)
        {
            var addedMapObjects = GetPVMapObject(addedPlots);

            List<PlotChange> changesToApply = new List<PlotChange>();

            // Drops the cached actions of plots being deleted; ToList snapshots the matches before
            // the entities are changed.
            foreach (var item in CurrentItems.Where(item => deletedPlotIds.Contains(item.Id)).ToList())
            {
                item.Entity.Actions = null;
            }

            // Added plots are split by id: the entry carrying CUT_MERGE_INTERMEDIAIRE_ID is passed
            // apart from the real new plots, and the deleted entities and _mapObjectToDelete are
            // sent as id sets, so duplicate ids collapse.
            var br = ServiceProviderHelper<IInputPlotService>.Instance.MergePlots(
                new PlotCollection(addedPlots.Where(plot => plot.Id != CUT_MERGE_INTERMEDIAIRE_ID)),
                new PlotCollection(addedPlots.Where(plot => plot.Id == CUT_MERGE_INTERMEDIAIRE_ID)),
                modifiedPlots,
                addedMapObjects,
                ActiveSheetId,
                new HashSet<Guid>(DeletedEntities.Select(p => p.Id)),
                new HashSet<Guid>(_mapObjectToDelete));

            businessResult.Merge(br);

            if (br.IsSuccess && br.Value != null)
            {
                changesToApply = br.Value;
            }

            // Runs whatever the service returned; only top-level deleted entities (no Parent) are
            // reported as removed.
            NotifySpotifarmModifiedPlots(businessResult, addedPlots,
                DeletedEntities.Where(p => p.Parent == null).Select(p => p.Id));

            // Adjusts the count by the net change, e.g. merging three plots into one with three
            // deleted entities gives 1 - 3 = -2.
            UnfilteredPlotsCount += addedPlots.Count - DeletedEntities.Count;

            // Reloads data only for a non-trace current item and only when the whole result
            // carries no error.
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.IsTrace == false && businessResult.AllErrors().IsNullOrEmpty())
            {
                // Actions are reloaded only if they were already loaded; those nulled above for
                // deleted plots are not reloaded here.
                if (CurrentItems.CurrentItem.Entity.Actions != null)
                {
                    LoadActionData(new HashSet<Guid> { CurrentItems.CurrentItem.Id }, businessResult, true);
                }

                // Planted grapes are only flagged for a later refresh, not reloaded now.
                if (CurrentItems.CurrentItem.Entity.PlantedGrapes != null)
                {
                    CurrentItems.CurrentItem.NeedRefreshPlantedGrapes = true;
                }
            }

            return changesToApply;
        }

        /// <summary>
        /// Called from Manager_AfterSaveExecuted once a merge save has finished.
        /// </summary>
        private void AfterSaveMerge()
        {
            IsMerging = false;
        }

        /// <summary>
        /// Converti la collection de plot en collection de PVMapObject
        /// </summary>
        /// <param name="plots">Collection de Plot</param>
        /// <returns></returns>
        private List<PVMapObject> GetPVMapObject(IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> plots)
        {
            // Returns an empty list when there is no map engine; plots without a MapObjectId are
            // skipped and geometries are read from the current category sheet.
            List<PVMapObject> mapObjects = new List<PVMapObject>();
            if (MapEngine != null)
            {
                foreach (Lanlavik.PV.Common.Parcels.Plot.Plot plot in plots)
                {
                    if (plot.MapObjectId.IsNullOrEmpty() == false)
                    {
                        var geometry = ToolManager.IO.GetGeometry(MapCategorySheetView.SheetId, plot.MapObjectId);
                        PVMapObject mapObject = geometry.GeoObjectToPVMapObject();
                        if (mapObject != null)
                        {
                            // Sert à ne pas ajouter deux fois la même parcelle, cela arrive quand on ne dessine pas de carte associée.
                            if (!mapObjects.Select(item => item.Id).Contains(mapObject.Id))
                            {
                                mapObjects.Add(mapObject);
                            }
                        }
                    }
                }
            }
            return mapObjects;
        }

        private void BeforeSaveCut()
        {
            if (CuttingView.PlotPAC?.PACNumber.HasValue == true)
            {
                // The plot with the largest surface keeps the original PAC number, e.g. surfaces
                // 2.5 and 1.0 leave the 2.5 plot unchanged; ties go to the earlier plot, and an
                // empty CutViews would make First throw.
                var masterPlotId = CutViews.OrderByDescending(p => p.PlotSurfaces.Surface).First().Id;

                foreach (var plot in CutViews)
                {
                    if (plot.PlotPAC != null)
                    {
                        // Every cut plot's PAC enters edit mode, the master included, even when
                        // its number stays.
                        plot.PlotPAC.BeginEdit();

                        if (!masterPlotId.IsEqual(plot.Id))
                        {
                            if (CuttingView.PlotDescription?.IsletId.HasValue == true)

                            {
                                // Recomputed for each plot, so numbers generated for earlier plots
                                // in this loop count as existing and are not issued twice.
                                var existingPacNumbers = CutViews.Select(pv => pv.PlotPAC?.PACNumber).ToList();
                                plot.GeneratePlotPACNumber(plot.PlotDescription.IsletId.Value, existingPacNumbers);
                            }
                            else
                            {
                                // Without an islet on the cut plot no new number can be generated,
                                // so secondary plots lose theirs.
                                plot.PlotPAC.PACNumber = null;
                            }
                        }
                    }
                }
            }

            // Coordinates and traceability are reset after the PAC pass, on the same CutViews.
            InitPlotMileosCoordinates();
            InitTracabilityValidationCutPlots();
        }

        private void InitPlotMileosCoordinates()
        {
            // Only Mileos-enabled plots with a geometry and neither coordinate set get
            // coordinates; plots with partial coordinates are left as is.
            foreach (var pv in CutViews)
            {
                if (!pv.IsOADMileosEnabled())
                    continue;
                if (pv.PlotDescription.Latitude == null && pv.PlotDescription.Longitude == null && pv.HasGeometry)
                {
                    // Without a PVMapEngine the sheet id passed is Guid.Empty.
                    var geoObject = UIMapHelper.GetGeometry(pv.MapObjectId, PVMapEngine == null ? Guid.Empty : MapCategorySheetView.SheetId, PVMapEngine);
                    if (geoObject != null)
                    {
                        var pointFinder = new InteriorPointFinder();
                        // The interior point of the geometry is projected from its own SRS to
                        // EPSG:4326; X becomes longitude and Y latitude.
                        using (var trc = new TransformationCache())
                        {
                            geoObject.Geometry.Accept(pointFinder);
                            var p = trc.Get(geoObject.Geometry.SrsId, "EPSG:4326").Forward(pointFinder.Result);
                            // Edit mode must be opened before the description fields are set so
                            // the change is tracked for the save.
                            pv.PlotDescription.BeginEdit();
                            pv.PlotDescription.Longitude = (decimal)p.X;
                            pv.PlotDescription.Latitude = (decimal)p.Y;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initialise les plots decoupés pour que leur validation du tracabilité soit fausse
        /// et que l'utilisateur soit obligé de valider le passeport
        /// </summary>
        private void InitTracabilityValidationCutPlots()
        {
            foreach (var plotView in CutViews)
            {
                // Each cut plot must have its passport validated again by the user.
                ResetTracabilityValidation(plotView);
            }
        }

        private static void ResetTracabilityValidation(PlotView plotView)
        {
            // Plots without a traceability record are left untouched.
            if (plotView.TracabilityValidation != null)
            {
                plotView.TracabilityValidation.BeginEdit();
                plotView.TracabilityValidation.IsValid = false;
                plotView.TracabilityValidation.ValidationDate = null;
                plotView.TracabilityValidation.UserId = null;
            }
        }

        /// <summary>
        /// Cuts one plot into the added plots on the service side and returns the resulting
        /// PlotChange list, empty on failure.
        /// </summary>
        private List<PlotChange> SaveCut(Lanlavik.Data.BusinessResult businessResult, PlotCollection addedPlots, PlotCollection modifiedPlots, HashSet<Guid> deletedPlotIds)
        {
            // Geometries of both modified and added plots are sent; Union removes repeated plots.
            var addedMapObjects = GetPVMapObject(modifiedPlots.Union(addedPlots));

            var changesToApply = new List<PlotChange>();

            // Plots that survive the cut but whose cached actions reference a deleted plot through
            // an ActionPlot lose those cached actions.
            var actionsToDelete = CurrentItems.Where(item => item.Entity.Actions != null && !deletedPlotIds.Contains(item.Id));
            var filteredActionsToDelete = actionsToDelete?.Where(plotView => plotView.Entity.Actions.Any(action => action.ActionPlots.Any(actionPlot => deletedPlotIds.Contains(actionPlot.PlotId))))?.ToList();
            if (filteredActionsToDelete != null && filteredActionsToDelete.Any())
                foreach (var item in filteredActionsToDelete)
                {
                    item.Entity.Actions = null;
                }
            // The plot being split is taken from the first added plot's ParentPlotId, otherwise
            // from the first deleted entity; this needs at least one of them.
            var splitedPlotId = addedPlots.Any() && addedPlots.First().PlotDescription.ParentPlotId.HasValue
                    ? addedPlots.First().PlotDescription.ParentPlotId.Value
                    : DeletedEntities.First().Id;

            var br = ServiceProviderHelper<IInputPlotService>.Instance.CutPlots(
                splitedPlotId, _cuttedSecondaryPlots,
                addedPlots, addedMapObjects, ActiveSheetId);

            businessResult.Merge(br);

            if (br.IsSuccess && br.Value != null)
            {
                changesToApply = br.Value;
            }

            // The split plot is reported as removed and the new pieces as added.
            NotifySpotifarmModifiedPlots(businessResult, addedPlots, new[] { splitedPlotId });

            // One plot is replaced by the added ones, e.g. a cut into three plots adds 3 - 1 = 2.
            UnfilteredPlotsCount += addedPlots.Count - 1;

            if (CurrentItems.CurrentItem != null && !CurrentItems.CurrentItem.IsTrace)
            {
                if (businessResult.AllErrors() == null || !businessResult.AllErrors().Any())
                {
                    // Unlike a merge, actions and planted grapes are reloaded for all new plots,
                    // not only the current one.
                    LoadActionData(new HashSet<Guid>(addedPlots.Select(plot => plot.Id)), businessResult, true);
                    LoadPlantedGrapeData(new HashSet<Guid>(addedPlots.Select(plot => plot.Id)), businessResult);
                }
            }

            return changesToApply;
        }

        /// <summary>
        /// Called when save executed.
        /// </summary>
        private void Manager_AfterSaveExecuted(object sender, ExecutedEventArgs e)
        {
            //Met à jour les actions de la CurrentPlot (précédemment envoyée par ref)
            foreach (var view in CurrentItems.Where(item => item.IsActionsNeedRefresh))
            {
                // The flag is cleared first so each view is refreshed once per save.
                view.IsActionsNeedRefresh = false;

                if (view.Actions != null && view.Actions.CurrentItem != null)
                {
                    // The current action id is kept so the selection can be restored after the
                    // actions are reset on the updated entity.
                    Guid currentActionId = view.Actions.CurrentItem.Id;
                    (view.UpdatedEntity as Lanlavik.PV.Common.Parcels.Plot.Plot).Actions = null;
                    if (currentActionId.IsNullOrEmpty() == false && view.Actions != null)
                    {
                        Lanlavik.PV.Core.Action.InputAction.ActionView actionView =
                            view.Actions.FirstOrDefault(item => item.Id == currentActionId);
                        if (actionView != null)
                        {
                            // The selection is restored only if an action with the same id is
                            // still present.
                            view.Actions.MoveCurrentTo(actionView);
                        }
                    }
                }
            }

            // A pending SFTP report is sent using the conversion of the plot's surface unit.
            if (SftpPlot != null)
            {
                var lookupUnitDataProvider = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                var unit = lookupUnitDataProvider.GetEntity(SftpPlot.PlotSurfaces.SurfaceUnitId);
                if (!SendReportBySftpManager.Execute(DefaultFilter, SftpPlot.Entity, unit.Conversion, ((IObjectProviderOwner)this).Context))
                {
                    // If sending fails, traceability is marked invalid and
                    // Manager.SaveExecutedDefault is called with that change.
                    SftpPlot.TracabilityValidation.BeginEdit();
                    SftpPlot.TracabilityValidation.IsValid = false;
                    Manager.SaveExecutedDefault(sender);
                }
            }

            // Changes must be applied before the list is cleared further down.
            ApplyChanges(_changesToApplyAfterSave);

            ShowExcludedAreaDeleteWarning();

            // The reload runs later on the dispatcher at Render priority; with a map engine only
            // the plot sheet is refreshed, and the id set is cleared right after scheduling.
            if (_idsToReload.IsNotNullOrEmpty())
            {
                List<LookupSheet> sheets = new List<LookupSheet>();
                if (PVMapEngine != null)
                {
                    sheets.Add(SheetModule.FindSheet(SheetBusinessKindKind.Plot)!.LookupSheet);
                }

                Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
                {
                    RefreshData(null, sheets, true);
                }), DispatcherPriority.Render);

                _idsToReload.Clear();
            }

            // The warning and the sheet refresh read the spreading-surface and planting flags, so
            // both must run before the Reset calls below.
            RefreshSheetsAfterSave();

            _speSpreadingSurface.Reset();
            _zntSpreadingSurface.Reset();
            PlantingPlotOperations.Reset();

            _changesToApplyAfterSave.Clear();

            LoadObjectiveYieldCalculatorCommand.Refresh();

            // Outside map mode an item is reselected if none is current: the previous one when
            // still present, otherwise the first.
            if (!IsMapMode && CurrentItems.CurrentItem == null && CurrentItems.Count > 0)
            {
                if (OldCurrentItem != null && CurrentItems.Contains(OldCurrentItem))
                {
                    CurrentItems.MoveCurrentTo(OldCurrentItem);
                }
                else
                {
                    CurrentItems.MoveCurrentToFirst();
                }
            }

            if (IsMerging)
            {
                AfterSaveMerge();
            }

            // The diagnosis is run again after the save only when the plot-rotation flag is
            // active.
            if (CurrentDiagnosis.HasFlag(DiagnosisKind.PlotRotationH00132))
            {
                RunDiagnosis(DiagnosisContext.Save, CurrentDiagnosis);
            }

            // Without a running stopwatch the method returns here, leaving _savePlotsTep and
            // SftpPlot as they are.
            if (_stopwatch == null)
            {
                return;
            }

            _stopwatch.Stop();
            // Elapsed save time is sent in seconds along with _savePlotsTep.
            Trace.TrackMetric("Assolement_Enregistrer_Parcelle", _stopwatch.Elapsed.TotalSeconds, _savePlotsTep);
            
            _savePlotsTep = null;
            _stopwatch = null;
            SftpPlot = null;
        }

        /// <summary>
        /// Shows the warning only with a map engine and when either spreading surface reports a
        /// deleted excluded area.
        /// </summary>
        private void ShowExcludedAreaDeleteWarning()
        {
            if (MapEngine != null)
            {
                // S'il y a des ouvrages qui ont été supprimés, on affiche un message à l'utilisateur
                if (_speSpreadingSurface.UpdatedExcludedAreaWarning || _zntSpreadingSurface.UpdatedExcludedAreaWarning)
                {
                    DialogBox.ShowMessage("Core.Parcels.Plot.InputPlotForm.ExcludedAreaDeleted");
                }
            }
        }

        /// <summary>
        /// Collects the SPE, ZNT and planted-grape sheets whose data changed and refreshes them
        /// later on the dispatcher; sheets that are not found are skipped.
        /// </summary>
        private void RefreshSheetsAfterSave()
        {
            if (MapEngine != null)
            {
                // Sheets
                List<LookupSheet> sheetsToRefresh = new List<LookupSheet>();
                if (_speSpreadingSurface.RefreshExcludedAreas)
                {
                    var sheet = SheetModule.FindSheet(SheetBusinessKindKind.PennaSpreaDetails); // Zone d'épendage SPE
                    if (sheet != null)
                    {
                        sheetsToRefresh.Add(sheet.LookupSheet);
                    }
                }
                if (_zntSpreadingSurface.RefreshExcludedAreas)
                {
                    var sheet = SheetModule.FindSheet(SheetBusinessKindKind.ZntDetail); // ZNT
                    if (sheet != null)
                    {
                        sheetsToRefresh.Add(sheet.LookupSheet);
                    }
                }

                if (PlantingPlotOperations.RefreshPlantedGrape)
                {
                    var sheet = SheetModule.FindSheet(SheetBusinessKindKind.PlantedGrape);
                    if (sheet != null)
                    {
                        sheetsToRefresh.Add(sheet.LookupSheet);
                    }
                }

                // No refresh is queued when no sheet was collected.
                if (sheetsToRefresh.Count > 0)
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
                    {
                        RefreshData(null, sheetsToRefresh);
                    }));
                }
            }
        }
        #endregion Abstract implementation

        #region Dataproviders

        /// <summary>
        /// Created on first access and then reused for the module's lifetime.
        /// </summary>
        public AvailableLookupHarvestYearDataProvider AvailableLookupHarvestYearDataProvider
        {
            get
            {
                if (_availableLookupHarvestYearDataProvider == null)
                {
                    _availableLookupHarvestYearDataProvider = InstanceFor<AvailableLookupHarvestYearDataProvider>(AvailableLookupHarvestYearDataProvider.ContextDescription);
                }

                return _availableLookupHarvestYearDataProvider;
            }
        }

        public CityDataProvider CityDataProvider
        {
            // Same lazy pattern: the provider is created on first access and then cached.
            get { return _cityDataProvider ?? (_cityDataProvider = InstanceFor<CityDataProvider>(CityDataProvider.Description)); }
        }

        public LookupSrsDataProvider LookupSrsDataProvider
        {
            // Same lazy pattern for the SRS lookup provider.
            get { return _lookupSrsDataProvider ?? (_lookupSrsDataProvider = InstanceFor<LookupSrsDataProvider>(LookupSrsDataProvider.Description)); }
        }

        #endregion Dataproviders
    }
}
