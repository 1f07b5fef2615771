/*
 * Builds, caches and resets the child map modules that a PVModule drives in map mode, such as
 * islets, plots, cadastral plots, planted grapes, fertilizing, soil analysis, spreading units,
 * exclusion zones and causes, and secondary and external objects. Each Get method creates its
 * child with InstanceFor only while the backing field is null. It then wires the child to this
 * module (ParentModule, IsModeMapAllowed, LookupModuleSheet, a filter, the ShowModale handler),
 * loads data, builds map object views, hooks secondary map events and refreshes the legend, and
 * later calls return the cached child. Where loading reports failure, the getter switches
 * SheetModule to the map category sheet and returns null. The Refresh methods detach a child's
 * handlers and map events and clear its field.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Map.Znt;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using Lanlavik.PV.Core.Parcels.Islet.ALRARIX;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject;
using Lanlavik.PV.Engine.Mileos;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Common.Map;
using IUIModule = Lanlavik.Windows.Data.Internal.IUIModule;
using Lanlavik.PV.Common.Map.Spreading;

namespace Lanlavik.PV.Core.UIEntityForm
{
    /// <summary>
    /// PVModule (Specified BusinessModule)
    /// </summary>
    public abstract partial class PVModule<TEntity, TEntityView> : UIListModule<TEntity, TEntityView>
        where TEntity : class
        where TEntityView : ViewBase<TEntity>
    {
        /// <summary>
        /// Réinitialisation du ZDHModule
        /// </summary>
        private void RefreshZDHModule()
        {
            // The handler is detached first, so a child that is about to be dropped can no longer
            // raise ShowModale into this module.
            _zdhModule.ShowModale -= CurrentModule_ShowModale;
            // Removes the child's secondary map event hookup while the reference is still held,
            // since the field is cleared at the end of this method.
            _zdhModule.RemoveSecondaryMapEvent();
            // Rebuilds the child's map object views through the same InitDicMapObjectView call
            // that the getters make during setup.
            _zdhModule.InitDicMapObjectView();
            // Clearing the field completes the reset. The field must be non-null on entry, because
            // each call above dereferences it and would throw NullReferenceException otherwise.
            _zdhModule = null;
        }

        /// <summary>
        /// Réinitialisation du SnaModule
        /// </summary>
        private void RefreshSnaModule()
        {
            // This applies the same teardown sequence as the ZDH reset to the Sna child, and it
            // likewise requires _snaModule to be set before the call.
            _snaModule.ShowModale -= CurrentModule_ShowModale;
            _snaModule.RemoveSecondaryMapEvent();
            _snaModule.InitDicMapObjectView();
            _snaModule = null;
        }


        /// <summary>
        /// Réinitialisation du PlantedGrapeModule
        /// </summary>
        private void RefreshPlantedGrapeModule()
        {
            // Planted grape children are wired to both modal events, so both handlers are removed
            // here. If ShowCutModale stayed attached, cut dialogs could still reach this module
            // from the dropped instance.
            _plantedGrapeModule.ShowModale -= CurrentModule_ShowModale;
            _plantedGrapeModule.ShowCutModale -= CurrentModule_ShowCutModale;
            _plantedGrapeModule.RemoveSecondaryMapEvent();
            _plantedGrapeModule.InitDicMapObjectView();
            // Once the field is null, the next GetPlantedGrapeModule call creates, loads and wires
            // a fresh instance.
            _plantedGrapeModule = null;
        }
        /// <summary>
        /// Réinitialisation du SpreadingUnitModule
        /// </summary>
        private void RefreshSpreadingUnitModule()
        {
            // Only ShowModale is removed here, which matches GetSpreadingUnitModule, because that
            // getter subscribes no cut handler.
            _spreadingUnitModule.ShowModale -= CurrentModule_ShowModale;
            _spreadingUnitModule.RemoveSecondaryMapEvent();
            _spreadingUnitModule.InitDicMapObjectView();
            // Once the field is null, GetSpreadingUnitModule builds a new child on its next call.
            _spreadingUnitModule = null;
        }
        /// <summary>
        /// Réinitialisation du PrintingZoneModule
        /// </summary>
        private void RefreshPrintingZoneModule()
        {
            // This applies the same teardown to the printing zone child, and _printingZoneModule
            // must be non-null on entry.
            _printingZoneModule.ShowModale -= CurrentModule_ShowModale;
            _printingZoneModule.RemoveSecondaryMapEvent();
            _printingZoneModule.InitDicMapObjectView();
            _printingZoneModule = null;
        }
        /// <summary>
        /// Module Parent pour l'accès des handlers
        /// </summary>
        protected override IHandlersRepository ParentHandlersRepository
        {
            get
            {
                // A module created by the getters below has ParentModule set, so it resolves
                // handlers from that parent. A module with no parent falls back to the base
                // repository.
                if (ParentModule != null)
                    return ParentModule;
                return base.ParentHandlersRepository;
            }
        }

        /// <summary>
        /// Récupération du Module Islet
        /// </summary>
        protected InputIsletModule IsletModule => _isletModule;

        #region Methodes privées

        /// <summary>
        /// Initialiser le InputIsletModule 
        /// </summary>
        /// <returns></returns>
        private InputIsletModule GetIsletModule()
        {
            // Creation is lazy, so every setup step below runs once per cached instance and later
            // calls go straight to the return.
            if (_isletModule == null)
            {
                // The child is built from its islet map description, and all of the wiring that
                // follows is done before LoadIsletModule runs.
                _isletModule = InstanceFor<InputIsletModule>(InputIsletModule.MapIsletDescription);
                // The islet filter comes from MapModeFilterModule and is assigned to the child's
                // field directly.
                _isletModule._businessFilterModule = MapModeFilterModule.IsletFilterModule;
                _isletModule.ParentModule = this;
                _isletModule.IsModeMapAllowed = true;
                _isletModule.LookupModuleSheet = LookupActiveSheet;
                // Both modal events are subscribed before the load. If loading fails, the cached
                // child therefore still carries these handlers.
                _isletModule.ShowModale += CurrentModule_ShowModale;
                _isletModule.ShowCutModale += CurrentModule_ShowCutModale;

                // On a failed load the field keeps the instance, so this call returns null but a
                // later call returns that same instance without running LoadIsletModule again.
                if (!LoadIsletModule())
                {
                    // Sends the UI back to the map category sheet before failure is reported with
                    // null.
                    SheetModule.SetActiveSheet(MapCategorySheetView.SheetId);
                    return null;
                }

                // Post-load steps run in a fixed order: build the map object views, turn off
                // Filtered on the current items, hook secondary map events, and refresh the legend
                // last.
                _isletModule.InitDicMapObjectView();
                _isletModule.CurrentItems.Filtered = false;
                _isletModule.InitializeSecondaryMapEvent();
                _isletModule.RefreshLegend();
            }
            return _isletModule;
        }

        /// <summary>
        /// This follows the same pattern as GetIsletModule for the ALRARIX islet child, cached in
        /// _rPGisletModule. It subscribes only ShowModale, with no cut handler.
        /// </summary>
        private InputALRARIXIsletModule GetALRARIXIsletModule()
        {
            if (_rPGisletModule == null)
            {
                _rPGisletModule = InstanceFor<InputALRARIXIsletModule>(InputALRARIXIsletModule.MapALRARIXDescription);
                _rPGisletModule._businessFilterModule = MapModeFilterModule.ALRARIXIsletFilterModule;
                _rPGisletModule.ParentModule = this;
                _rPGisletModule.IsModeMapAllowed = true;
                _rPGisletModule.LookupModuleSheet = LookupActiveSheet;
                _rPGisletModule.ShowModale += CurrentModule_ShowModale;

                // As with islets, a failed load leaves _rPGisletModule set and returns null after
                // switching to the map category sheet.
                if (!LoadALRARIXIsletModule())
                {
                    SheetModule.SetActiveSheet(MapCategorySheetView.SheetId);
                    return null;
                }

                _rPGisletModule.InitDicMapObjectView();
                _rPGisletModule.CurrentItems.Filtered = false;
                _rPGisletModule.InitializeSecondaryMapEvent();
                _rPGisletModule.RefreshLegend();
            }
            return _rPGisletModule;
        }

        /// <summary>
        /// Soil analysis has no failure path: LoadData runs at the SoilAnalysis info level, and
        /// setup always continues to the views and legend.
        /// </summary>
        private IMapModule GetSoilAnalysisModule()
        {
            if (_soilAnalysisModule == null)
            {
                _soilAnalysisModule = InstanceFor<InputSoilAnalysisModule>(InputSoilAnalysisModule.MapDescription);
                // This child takes its filter through the BusinessFilterModule property instead of
                // assigning the field.
                _soilAnalysisModule.BusinessFilterModule = MapModeFilterModule.SoilAnalysisFilterModule;
                _soilAnalysisModule.ParentModule = this;
                _soilAnalysisModule.IsModeMapAllowed = true;
                _soilAnalysisModule.LookupModuleSheet = LookupActiveSheet;
                _soilAnalysisModule.ShowModale += CurrentModule_ShowModale;
                _soilAnalysisModule.LoadData(SoilAnalysisInfoLevels.SoilAnalysis);

                _soilAnalysisModule.InitDicMapObjectView();
                _soilAnalysisModule.CurrentItems.Filtered = false;
                _soilAnalysisModule.InitializeSecondaryMapEvent();
                _soilAnalysisModule.RefreshLegend();
            }
            return _soilAnalysisModule;
        }

        /// <summary>
        /// Secondary objects take their filtering from this module's DefaultFilter instead of an
        /// entry in MapModeFilterModule.
        /// </summary>
        private IMapModule GetSecondaryObjectModule()
        {
            if (_secondaryObjectModule == null)
            {
                _secondaryObjectModule = InstanceFor<InputSecondaryObjectModule>(InputSecondaryObjectModule.MapDescription);
                _secondaryObjectModule.ParentModule = this;
                _secondaryObjectModule.IsModeMapAllowed = true;
                _secondaryObjectModule.LookupModuleSheet = LookupActiveSheet;
                _secondaryObjectModule.ShowModale += CurrentModule_ShowModale;
                // The filter defaults and the active sheet's RightLinkLevel are all assigned
                // before LoadData, so they are in place when the data loads.
                _secondaryObjectModule.SecondaryObjectFilter.DefaultFilterSettings = DefaultFilter;
                _secondaryObjectModule.DefaultFilter = DefaultFilter;
                _secondaryObjectModule.SecondaryObjectFilter.SheetRightLinkLevel = LookupActiveSheet.RightLinkLevel;
                _secondaryObjectModule.LoadData();

                // Unlike most getters here, this one leaves CurrentItems.Filtered untouched.
                _secondaryObjectModule.InitDicMapObjectView();
                _secondaryObjectModule.InitializeSecondaryMapEvent();
                _secondaryObjectModule.RefreshLegend();
            }
            return _secondaryObjectModule;
        }

        /// <summary>
        /// External objects get the lightest setup: only the wiring and the secondary map event
        /// hookup, with no data load, no map object views and no legend refresh.
        /// </summary>
        private IMapModule GetExternalObjectModule()
        {
            if (_externalObjectModule == null)
            {
                _externalObjectModule = InstanceFor<ExternalObjectModule>(ExternalObjectModule.Description);
                _externalObjectModule.ParentModule = this;
                _externalObjectModule.IsModeMapAllowed = true;
                _externalObjectModule.LookupModuleSheet = LookupActiveSheet;
                _externalObjectModule.ShowModale += CurrentModule_ShowModale;
                // DefaultFilter is the only filtering given to this child; no business filter
                // module is assigned.
                _externalObjectModule.DefaultFilter = DefaultFilter;
                _externalObjectModule.InitializeSecondaryMapEvent();
            }
            return _externalObjectModule;
        }

        /// <summary>
        /// Initialiser le InputPlantedGrapeModule 
        /// </summary>
        /// <returns></returns>
        private InputPlantedGrapeModule GetPlantedGrapeModule()
        {
            // This getter subscribes its modal handlers only after LoadPlantedGrapeModule
            // succeeds, so an instance cached after a failed load has no handlers attached.
            if (_plantedGrapeModule == null)
            {
                _plantedGrapeModule = InstanceFor<InputPlantedGrapeModule>(InputPlantedGrapeModule.MapDescription);
                _plantedGrapeModule.ParentModule = this;
                _plantedGrapeModule.IsModeMapAllowed = true;
                _plantedGrapeModule.LookupModuleSheet = LookupActiveSheet;
                // On failure the field stays set, so later calls return the unloaded instance
                // rather than retrying the load.
                if (!LoadPlantedGrapeModule())
                {
                    SheetModule.SetActiveSheet(MapCategorySheetView.SheetId);
                    return null;
                }
                // Both the cut and plain modal events are subscribed, and
                // RefreshPlantedGrapeModule removes both.
                _plantedGrapeModule.ShowCutModale += CurrentModule_ShowCutModale;
                _plantedGrapeModule.ShowModale += CurrentModule_ShowModale;
				// Filtered is not reset for this child, unlike the islet and plot children.
				_plantedGrapeModule.InitDicMapObjectView();
				_plantedGrapeModule.InitializeSecondaryMapEvent();
				_plantedGrapeModule.RefreshLegend();
            }
            return _plantedGrapeModule;
        }

        /// <summary>
        /// Initialiser le InputSpreadingUnitModule
        /// </summary>
        private IMapModule GetSpreadingUnitModule()
        {
            // The spreading unit child gets its filter from MapModeFilterModule and subscribes
            // ShowModale before the load. A failed load still leaves the field set.
            if (_spreadingUnitModule == null)
            {
                _spreadingUnitModule = InstanceFor<InputSpreadingUnitModule>(InputSpreadingUnitModule.MapDescription);
                _spreadingUnitModule._businessFilterModule = MapModeFilterModule.SpreadingUnitFilterModule;
                _spreadingUnitModule.ParentModule = this;
                _spreadingUnitModule.IsModeMapAllowed = true;
                _spreadingUnitModule.LookupModuleSheet = LookupActiveSheet;
                _spreadingUnitModule.ShowModale += CurrentModule_ShowModale;
                if (!LoadSpreadingUnitModule())
                {
                    SheetModule.SetActiveSheet(MapCategorySheetView.SheetId);
                    return null;
                }
				// Filtered is cleared here before the views are built, which is the reverse of the
				// islet order.
				_spreadingUnitModule.CurrentItems.Filtered = false;
				_spreadingUnitModule.InitDicMapObjectView();
				_spreadingUnitModule.InitializeSecondaryMapEvent();
				_spreadingUnitModule.RefreshLegend();
            }
            return _spreadingUnitModule;
        }

        /// <summary>
        /// Initialiser le InputExcludedSpAreaModule
        /// </summary>
        /// <returns></returns>
        private IMapModule GetExcludedSPAreaModule()
        {
            // LoadData gives no success result for this child, so there is no fallback to the map
            // category sheet.
            if (_excludedSPAreaModule == null)
            {
                _excludedSPAreaModule = InstanceFor<InputExcludedSPAreaModule>(InputExcludedSPAreaModule.MapDescription);
                _excludedSPAreaModule.ParentModule = this;
                _excludedSPAreaModule.IsModeMapAllowed = true;
                _excludedSPAreaModule.LookupModuleSheet = LookupActiveSheet;
                _excludedSPAreaModule.ShowModale += CurrentModule_ShowModale;
                _excludedSPAreaModule.BusinessFilterModule = MapModeFilterModule.ExcludedSPAreaFilterModule;
                _excludedSPAreaModule.LoadData();

                // CurrentItems.Filtered is left as it is for this child.
                _excludedSPAreaModule.InitDicMapObjectView();
            	_excludedSPAreaModule.InitializeSecondaryMapEvent();
				_excludedSPAreaModule.RefreshLegend();
            }
            return _excludedSPAreaModule;
        }

        /// <summary>
        /// Initialiser le InputExclusionSPZone
        /// </summary>
        /// <returns></returns>
        private InputExclusionSPZoneModule GetExclusionSPZoneModule()
        {
            // The same load-and-wire sequence runs for exclusion SP zones, and the concrete
            // InputExclusionSPZoneModule type is returned instead of IMapModule.
            if (_exclusionSPZoneModule == null)
            {
                _exclusionSPZoneModule = InstanceFor<InputExclusionSPZoneModule>(InputExclusionSPZoneModule.Description);
                _exclusionSPZoneModule.ParentModule = this;
                _exclusionSPZoneModule.IsModeMapAllowed = true;
                _exclusionSPZoneModule.LookupModuleSheet = LookupActiveSheet;
                _exclusionSPZoneModule.ShowModale += CurrentModule_ShowModale;
                _exclusionSPZoneModule.BusinessFilterModule = MapModeFilterModule.ExclusionSPZoneBusinessFilterModule;
                _exclusionSPZoneModule.LoadData();

                _exclusionSPZoneModule.InitDicMapObjectView();
				// Filtered is cleared after the views are built, in the same order as the islet
				// getter.
				_exclusionSPZoneModule.CurrentItems.Filtered = false;
				_exclusionSPZoneModule.InitializeSecondaryMapEvent();
				_exclusionSPZoneModule.RefreshLegend();
            }
            return _exclusionSPZoneModule;
        }

        /// <summary>
        /// ZNT excluded areas follow the unconditional LoadData pattern, with their filter taken
        /// from MapModeFilterModule.ExcludedZntArea.
        /// </summary>
        private IMapModule GetExcludedZntAreaModule()
        {
            if (_excludedZntAreaModule == null)
            {
                _excludedZntAreaModule = InstanceFor<InputExcludedZntAreaModule>(InputExcludedZntAreaModule.MapDescription);
                _excludedZntAreaModule.ParentModule = this;
                _excludedZntAreaModule.IsModeMapAllowed = true;
                _excludedZntAreaModule.LookupModuleSheet = LookupActiveSheet;
                _excludedZntAreaModule.ShowModale += CurrentModule_ShowModale;
                _excludedZntAreaModule.BusinessFilterModule = MapModeFilterModule.ExcludedZntArea;
                _excludedZntAreaModule.LoadData();

                _excludedZntAreaModule.InitDicMapObjectView();
                _excludedZntAreaModule.InitializeSecondaryMapEvent();
                _excludedZntAreaModule.RefreshLegend();
            }
            return _excludedZntAreaModule;
        }

        /// <summary>
        /// Initialiser le InputExclusionZntZone
        /// </summary>
        /// <returns></returns>
        private IMapModule GetExclusionZntZoneModule()
        {
            // ZNT exclusion zones are built the same way as ZNT excluded areas, differing only in
            // description and filter.
            if (_exclusionZntZoneModule == null)
            {
                // Znt
                _exclusionZntZoneModule = InstanceFor<InputExclusionZntZoneModule>(InputExclusionZntZoneModule.MapDescription);
                _exclusionZntZoneModule.ParentModule = this;
                _exclusionZntZoneModule.IsModeMapAllowed = true;
                _exclusionZntZoneModule.LookupModuleSheet = LookupActiveSheet;
                _exclusionZntZoneModule.ShowModale += CurrentModule_ShowModale;
                _exclusionZntZoneModule.BusinessFilterModule = MapModeFilterModule.ExclusionZntZone;
                _exclusionZntZoneModule.LoadData();

                _exclusionZntZoneModule.InitDicMapObjectView();
                _exclusionZntZoneModule.InitializeSecondaryMapEvent();
                _exclusionZntZoneModule.RefreshLegend();
            }
            return _exclusionZntZoneModule;
        }

        /// <summary>
        /// Renvoi de l'instance du InputPlotModule 
        /// </summary>
        /// <returns></returns>
        private InputPlotModule GetPlotModule()
        {
            // When the current module is itself an InputPlotModule, it serves as the plot layer.
            // No child is created, and _plotModule is neither read nor changed on this path.
            if (this is InputPlotModule)
            {
                return this as InputPlotModule;
            }
            if (_plotModule == null)
            {
                _plotModule = InstanceFor<InputPlotModule>(InputPlotModule.MapDescription);
                _plotModule._businessFilterModule = MapModeFilterModule.PlotFilterModule;
                _plotModule.ParentModule = this;
                _plotModule.IsModeMapAllowed = true;
                _plotModule.LookupModuleSheet = LookupActiveSheet;
                // The plot child also gets a Mileos UI helper built from the IMileosManagerService
                // instance resolved through this module, and it is set before the load.
                _plotModule.InitializeMileosUIHelper(this.InstanceOf<IMileosManagerService>());

                // A failed load returns null after switching sheets, and the field keeps the
                // instance, which has no modal handlers yet.
                if (!LoadPlotModule())
                {
                    SheetModule.SetActiveSheet(MapCategorySheetView.SheetId);
                    return null;
                }
                // The modal handlers are subscribed only after a successful load, in the same way
                // as the planted grape child.
                _plotModule.ShowCutModale += CurrentModule_ShowCutModale;
                _plotModule.ShowModale += CurrentModule_ShowModale;

                _plotModule.InitDicMapObjectView();

                // If the child is still in edit mode once its views are built, the edit is ended
                // before the items are unfiltered and refreshed.
                if (_plotModule.IsEditing)
                    _plotModule.EndEdit();

                _plotModule.CurrentItems.Filtered = false;
                _plotModule.InitializeSecondaryMapEvent();

                // The item list is refreshed after Filtered is cleared and secondary events are
                // hooked, and the legend refresh comes last.
                _plotModule.CurrentItems.Refresh();
                _plotModule.RefreshLegend();
            }
            return _plotModule;
        }

        /// <summary>
        /// Renvoi de l'instance du InputFertiModule 
        /// </summary>
        /// <returns></returns>
        private InputFertiModule GetFertiModule()
        {
            // This follows the same sequence as GetPlotModule, but without a Mileos helper and
            // without a cut modal handler.
            if (_fertiModule == null)
            {
                _fertiModule = InstanceFor<InputFertiModule>(InputFertiModule.MapDescription);
                _fertiModule._businessFilterModule = MapModeFilterModule.FertiPlotFilterModule;
                _fertiModule.ParentModule = this;
                _fertiModule.IsModeMapAllowed = true;
                _fertiModule.LookupModuleSheet = LookupActiveSheet;

                if (!LoadFertiModule())
                {
                    SheetModule.SetActiveSheet(MapCategorySheetView.SheetId);
                    return null;
                }

                // ShowModale is subscribed only after LoadFertiModule succeeds.
                _fertiModule.ShowModale += CurrentModule_ShowModale;

                _fertiModule.InitDicMapObjectView();

                if (_fertiModule.IsEditing)
                    _fertiModule.EndEdit();

                _fertiModule.CurrentItems.Filtered = false;
                _fertiModule.InitializeSecondaryMapEvent();

                _fertiModule.CurrentItems.Refresh();
                _fertiModule.RefreshLegend();
            }
            return _fertiModule;
        }

        /// <summary>
        /// Renvoi de l'instance du InputCadastralPlotModule 
        /// </summary>
        /// <returns></returns>
        private InputCadastralPlotModule GetCadastralPlotModule()
        {
            // Cadastral plots subscribe ShowModale before their load, which is done by
            // LoadCadastralePlotModule, and they take the fallback sheet on failure.
            if (_cadastralPlotModule == null)
            {
                _cadastralPlotModule = InstanceFor<InputCadastralPlotModule>(InputCadastralPlotModule.MapDescription);
                _cadastralPlotModule._businessFilterModule = MapModeFilterModule.CadastralPlotFilterModule;
                _cadastralPlotModule.ParentModule = this;
                _cadastralPlotModule.IsModeMapAllowed = true;
                _cadastralPlotModule.LookupModuleSheet = LookupActiveSheet;
                _cadastralPlotModule.ShowModale += CurrentModule_ShowModale;

                if (!LoadCadastralePlotModule())
                {
                    SheetModule.SetActiveSheet(MapCategorySheetView.SheetId);
                    return null;
                }

                // The post-load order is the same as for islets: views, Filtered off, secondary
                // events, legend.
                _cadastralPlotModule.InitDicMapObjectView();
                _cadastralPlotModule.CurrentItems.Filtered = false;
                _cadastralPlotModule.InitializeSecondaryMapEvent();
                _cadastralPlotModule.RefreshLegend();
            }
            return _cadastralPlotModule;
        }

        /// <summary>
        /// Initialiser le InputExclusionCause
        /// </summary>
        /// <returns></returns>
        private InputExclusionCauseModule GetExclusionCauseModule()
        {
            // Exclusion causes take their filter settings from DefaultFilter through their own
            // Filter object, like secondary objects, rather than from MapModeFilterModule.
            if (_exclusionCauseModule == null)
            {
                _exclusionCauseModule = InstanceFor<InputExclusionCauseModule>(InputExclusionCauseModule.Description);
                _exclusionCauseModule.ParentModule = this;
                _exclusionCauseModule.IsModeMapAllowed = true;
                _exclusionCauseModule.LookupModuleSheet = LookupActiveSheet;
                _exclusionCauseModule.ShowModale += CurrentModule_ShowModale;
                _exclusionCauseModule.Filter.DefaultFilterSettings = DefaultFilter;
                _exclusionCauseModule.DefaultFilter = DefaultFilter;
                // LoadData runs after both DefaultFilter assignments, and it gives no result to
                // test.
                _exclusionCauseModule.LoadData();

                _exclusionCauseModule.InitDicMapObjectView();
				_exclusionCauseModule.CurrentItems.Filtered = false;
				_exclusionCauseModule.InitializeSecondaryMapEvent();
				_exclusionCauseModule.RefreshLegend();
			}
            return _exclusionCauseModule;
        }

        /// <summary>
        /// Initialiser le InputExclusionZone
        /// </summary>
        /// <returns></returns>
        private InputExclusionZoneModule GetExclusionZoneModule()
        {
            // Exclusion zones get their filter from MapModeFilterModule and load their data
            // unconditionally.
            if (_exclusionZoneModule == null)
            {
                _exclusionZoneModule = InstanceFor<InputExclusionZoneModule>(InputExclusionZoneModule.Description);
                _exclusionZoneModule.ParentModule = this;
                _exclusionZoneModule.IsModeMapAllowed = true;
                _exclusionZoneModule.LookupModuleSheet = LookupActiveSheet;
                _exclusionZoneModule.ShowModale += CurrentModule_ShowModale;
                _exclusionZoneModule.BusinessFilterModule = MapModeFilterModule.ExclusionZoneBusinessFilterModule;
                _exclusionZoneModule.LoadData();

                _exclusionZoneModule.InitDicMapObjectView();
				_exclusionZoneModule.CurrentItems.Filtered = false;
                _exclusionZoneModule.InitializeSecondaryMapEvent();
                _exclusionZoneModule.RefreshLegend();
            }
            return _exclusionZoneModule;
        }


		/// <summary>
		/// Renvoi instance du InputExcludedAreaModule
		/// </summary>
		/// <returns></returns>
		private InputExcludedAreaModule GetExcludedAreaModule()
		{
			// Excluded areas follow the same unconditional load sequence, and the concrete
			// InputExcludedAreaModule is returned to callers.
			if (_excludedAreaModule == null)
			{
				_excludedAreaModule = InstanceFor<InputExcludedAreaModule>(InputExcludedAreaModule.Description);
				_excludedAreaModule.ParentModule = this;
				_excludedAreaModule.IsModeMapAllowed = true;
				_excludedAreaModule.LookupModuleSheet = LookupActiveSheet;
				_excludedAreaModule.ShowModale += CurrentModule_ShowModale;
				_excludedAreaModule.BusinessFilterModule = MapModeFilterModule.ExcludedAreaFilterModule;
				_excludedAreaModule.LoadData();

				_excludedAreaModule.InitDicMapObjectView();
				// Filtered is cleared after the views exist and before the secondary map events
				// and legend are set up.
				_excludedAreaModule.CurrentItems.Filtered = false;
				_excludedAreaModule.InitializeSecondaryMapEvent();
				_excludedAreaModule.RefreshLegend();
			}
			return _excludedAreaModule;
		}

		#endregion
	}
}
