/*
 * Runs the spreading-zone calculation for the plots selected in an input plot module and stores
 * its outputs through services. Run clears every working collection, builds spreading targets from
 * valid selected plots, optionally loads SNAs, and loads exclusion causes. It then computes
 * exclusion zones, excluded areas and per-plot spreading surfaces in that order, with each step
 * feeding the shared results and lists held in fields. Exclusion zones are saved only when their
 * sheet is loaded, while excluded areas and calculated surfaces are deleted and rewritten on each
 * run. SetupSettings must fill the shared settings before Run, since Run reads them but never
 * loads them, and service results are merged into Br when it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common.Linq;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Sheet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Data;
using Lanlavik.PV.Core.Map.Spreading.Compute;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Encapsulation class for logic of SPE tool (Spreading zone)
    /// </summary>
    public class SpeTool
    {


        /// <summary>
        /// Filled by SetupSettings and read by IsSNATakenAccount, by cause setup and by every
        /// computer; Run does not reset it.
        /// </summary>
        private readonly Compute.Settings _settings;
        /// <summary>
        /// Spreading targets built from the selected plots; cleared and rebuilt at the start of
        /// each Run, then read by the SNA, cause and computation steps.
        /// </summary>
        private readonly List<SpreadingTarget> _plots;
        private readonly Zones _zones;
        private readonly Causes _causes;
        private readonly Snas _snas;
        /// <summary>
        /// Shared output of ExclusionZoneComputer, read afterwards by ExcludedAreaComputer, both
        /// savers and SpreadingSurfaceComputer.
        /// </summary>
        private readonly Results _results;
        /// <summary>
        /// Per-plot calculated surfaces produced by SpreadingSurfaceComputer, completed by
        /// CopySurface when SNAs count, then sent to UpdateSurfaces.
        /// </summary>
        private readonly List<SpreadingTargetCalculatedSurfaces> _spes;

        public InputPlotModule PlotModule { get; set; }

        /// <summary>
        /// Reads through PlotModule, so PlotModule must be set before any step that touches sheets.
        /// </summary>
        private SheetManagerModule SheetModule
        {
            get { return PlotModule.SheetModule; }
        }

        /// <summary>
        /// Needs both the loaded setting and SpeToolHelper's availability check; it is evaluated
        /// again at each use in Run.
        /// </summary>
        public bool IsSNATakenAccount
        {
            get
            {
                return this._settings.IsSNATakenAccount && SpeToolHelper.IsSubstractSnaAvailable();
            }
        }

        public BusinessResult Br { get; set; }

        public SpeTool()
        {
            this._settings = new Compute.Settings();

            this._plots = new List<SpreadingTarget>();
            this._causes = new Causes();
            this._snas = new Snas();

            this._zones = new Zones();
            this._results = new Results();
            this._spes = new List<SpreadingTargetCalculatedSurfaces>();
        }

        /// <summary>
        /// True only for a module in consultation mode with a non-empty selection, with no active
        /// sheet or an active Objects sheet, and with at least one selected plot passing
        /// IsValidPlot; a null module gives false.
        /// </summary>
        public static bool CanExecute(InputPlotModule module)
        {
            if (module != null && module.IsConsultationMode &&
                module.CurrentItems.SelectedItems.Count != 0)
            {
                if (module.LookupActiveSheet == null || (module.LookupActiveSheet != null && module.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Objects))
                {
                    return SelectedPlots(module).Any();
                }
            }
            return false;
        }

        public void Run()
        {
            /* --- Initialization --- */
            this._snas.Clear();
            this._results.Clear();
            this._zones.Clear();
            this._spes.Clear();
            this._plots.Clear();
            this._causes.Clear();

            SpeToolHelper.EnsureSheetVisible(SpeToolHelper.GetExclusionCauseFarmGroupSheet(this.SheetModule));

            // Read once so that the progress count below and the save branch agree.
            bool shouldSaveExclusionZones = ShouldSaveExclusionZones();

            // Four progress steps always run: exclusion zones, excluded areas, saving excluded
            // areas and spreading surfaces. For example, with the exclusion-zone sheet loaded and
            // SNAs taken into account, wait is 4 + 1 + 1 = 6, matching six Progress(1) calls.
            int wait = 4;
            if (shouldSaveExclusionZones)
            {
                wait++;
            }
            if (this.IsSNATakenAccount)
            {
                wait++;
            }

            using (Wait w = new Wait(wait, string.Empty, true))
            {
                /* --- Setup memory structure --- */
                this.SetupPlots();

                // SetupPlots must run first, because both SNA setup and cause setup read _plots.
                if (this.IsSNATakenAccount)
                {
                    // Reset plot surfaces before snas computation since plot surface is necessary for it
                    SpeToolHelper.ResetSurfaces(this._plots);

                    this.SetupSnas();
                }

                // The cause setup receives the plots and settings already in place from the
                // earlier steps.
                this.SetupCauses();


                /* --- Computation --- */
                Wait.Run(ExclusionZoneComputer.Compute(this._plots, this._settings, this._causes, this._zones, this._results), ApplicationResources.Instance.GetString("Core.Map.Spreading.SpeToolMessage.ComputingExclusionZones"));
                w.Progress(1);
                /* ExcludedAreas = ExclusionZones - Snas */
                Wait.Run(ExcludedAreaComputer.Compute(this._results), ApplicationResources.Instance.GetString("Core.Map.Spreading.SpeToolMessage.ComputingExcludedAreas"));
                w.Progress(1);

                /* --- Save exclusion zones --- */
                if (shouldSaveExclusionZones)
                {
                    // Zones already stored for the plots' farm are deleted before the new set is
                    // saved, so a previous run's zones are not kept alongside.
                    DeleteExclusionZones();
                    Wait.Run(SaveExclusionZones(), ApplicationResources.Instance.GetString("Core.Map.Spreading.SpeToolMessage.SavingExclusionZones"));
                    w.Progress(1);
                }

                /* --- Save excluded areas --- */
                DeletePreviousExcludedAreas();
                // Excluded areas of the current plots were deleted just before, so each run
                // replaces them rather than adding to them.
                Wait.Run(SaveExcludedAreas(), ApplicationResources.Instance.GetString("Core.Map.Spreading.SpeToolMessage.SavingExcludedAreas"));
                w.Progress(1);

                // Fills _spes from _plots, _results and _snas after both saves have been handed to
                // Wait.Run.
                Wait.Run(SpreadingSurfaceComputer.Compute(this._plots, this._results, this._settings.HandledSurfaceKinds.ToList(), this._snas, this._spes), string.Empty);
                w.Progress(1);

                /* --- Compute SPE-SNA (if isSNATakenAccount is True) ---*/
                if (this.IsSNATakenAccount)
                {
                    // Runs after SpreadingSurfaceComputer, so that computation sees the plots
                    // before this SNA subtraction.
                    Wait.Run(SpeToolHelper.Substract(this._plots, this._snas), string.Empty);

                    /* --- Compare surfaces : fill empty surfaces in _spes with new _plots.Surface  ---*/
                    SpeToolHelper.CopySurface(this._plots, this._spes);

                    w.Progress(1);
                }

                /* --- Save calculated surfaces --- */
                List<Tuple<Guid, PlotSurfaces>> surfaces = this._spes.Select((item) => SpeToolHelper.ToPlotSurfaces(item, SpeCalculationOrigin.Spe)).ToList();
                // All calculated surfaces go in a single UpdateSurfaces call, tagged with the Spe
                // origin; when Br is null the result is dropped.
                BusinessResult saveBr = ServiceProviderHelper<IInputPlotService>.Instance.UpdateSurfaces(surfaces);
                if (Br != null)
                {
                    Br.Merge(saveBr);
                }
            }
        }

        /* --- REFRESH map --- */
        public IEnumerable<LookupSheet> GetSheetsRefresh()
        {
            // Lazy iterator: the active sheet comes first, then the Spreading and ExclusionZones
            // sheets only when they are loaded; nothing is read until enumeration.
            yield return this.SheetModule.ActiveSheet.LookupSheet;

            var excludedAreas = SheetModule.FindSheet(SheetBusinessKindKind.Spreading);
            if (excludedAreas != null)
            {
                yield return excludedAreas.LookupSheet;
            }

            var exclusionZones = SheetModule.FindSheet(SheetBusinessKindKind.ExclusionZones);
            if (exclusionZones != null)
            {
                yield return exclusionZones.LookupSheet;
            }
        }

        /*
         * --- PRIVATE PART ---
         */


        #region steps

        private void DeleteExclusionZones()
        {
            /* --- Delete those which overlap plot farm --- */
            LookupFarm farm = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(SelectedPlots().First().PlotDescription.FarmId);

            // The farm above comes from the first valid selected plot, and First throws if there
            // is none; the filter limits deletion to that one farm, with farm groups cleared.
            ExclusionZoneFilter filter = new ExclusionZoneFilter();
            filter.DefaultFilterSettings = new DefaultFilterSettings();
            filter.DefaultFilterSettings.FarmIds = farm.Id.Yield().ToList();
            filter.DefaultFilterSettings.FarmGroupIds = null;

            var delBr = ServiceProviderHelper<IInputExclusionZoneService>.Instance.Delete(filter);
            if (Br != null)
            {
                Br.Merge(delBr);
            }
        }

        /// <summary>
        /// Builds, without running it, the saver for every zone in _results, aimed at the
        /// ExclusionZones sheet and the first plot's farm; Run hands it to Wait.Run.
        /// </summary>
        private Progressable SaveExclusionZones()
        {
            /* --- Retrieve plot farm  --- */
            LookupFarm farm = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(SelectedPlots().First().PlotDescription.FarmId);


            LookupSheet sheet = SpeToolHelper.GetLookupSheet(InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description), SheetBusinessKindKind.ExclusionZones);
            // Keyed by ObjectKind, so two object business kinds with the same kind on the sheet
            // make ToDictionary throw.
            Dictionary<ObjectKind, ObjectBusinessKind> objectBusinessKindsByObjectKind = sheet.SheetBusinessKind.ObjectBusinessKinds.ToDictionary((item) => item.ObjectKind);

            return new ZonesSaver(this._results.AllZones().Cast<Zone>().ToList(), sheet.Id, farm.Id, objectBusinessKindsByObjectKind) { Br = this.Br };
        }

        private void DeletePreviousExcludedAreas()
        {
            // With no plots there are no ids to filter on, so no delete is sent.
            if (this._plots.Count == 0)
            {
                return;
            }

            /* --- Deleted ExcludedAreas --- */
            ExcludedAreaFilter filter = new ExcludedAreaFilter();
            // Deletion covers exactly the excluded areas of the current targets.
            filter.PlotIds = new HashSet<Guid>(this._plots.Select((item) => item.Id));

            var delBr = ServiceProviderHelper<IInputExcludedAreaService>.Instance.Delete(filter);
            if (Br != null)
            {
                Br.Merge(delBr);
            }
        }

        private Progressable SaveExcludedAreas()
        {
            /* --- Save ExcludedAreas --- */
            LookupSheet sheet = SpeToolHelper.GetLookupSheet(InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description), SheetBusinessKindKind.Spreading);
            Dictionary<ObjectKind, ObjectBusinessKind> objectBusinessKindsByObjectKind = sheet.SheetBusinessKind.ObjectBusinessKinds.ToDictionary((item) => item.ObjectKind);

            // The saver reads the shared _results directly and reports into the same Br.
            return new ExcludedAreaSaver(this._results, sheet.Id, objectBusinessKindsByObjectKind) { Br = this.Br };
        }

        /// <summary>
        /// Loads plot-kind SPE settings for the farm of the first valid selected plot into the
        /// shared settings, with ExclusionCauses object kinds keyed by id; Run never calls this, so
        /// callers must call it first.
        /// </summary>
        public void SetupSettings()
        {
            Dictionary<Guid, ObjectBusinessKind> objectBusinessKindsById = SpeToolHelper.GetLookupSheet(InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description), SheetBusinessKindKind.ExclusionCauses).SheetBusinessKind.ObjectBusinessKinds.ToDictionary((item) => item.Id);

            LookupFarm farm = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(SelectedPlots().First().PlotDescription.FarmId);

            var speBr = ServiceProviderHelper<ISettingsService>.Instance.LoadSpeSettings(new Guid[] { farm.Id }, SPESettingsKind.Plot);
            // Only the first loaded settings entry is used.
            this._settings.Reset(speBr.Value.First(), InstanceFor<SpeKindDataProvider>(SpeKindDataProvider.Description).Content, objectBusinessKindsById);
        }

        private void SetupCauses()
        {
            /* --- Ensure dataset for causes is loaded --- */
            var filter = PlotModule.DefaultFilter.Clone();
            // Causes are gathered for the whole farm group of the first plot's farm, which is why
            // FarmIds is cleared below.
            Guid plotFarmId = SelectedPlots().First().PlotDescription.FarmId;
            LookupFarm farm = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(plotFarmId);

            filter.FarmGroupIds = new List<Guid>() { farm.FarmGroupId };
            filter.FarmIds = null;

            CausesSetup c = new CausesSetup(filter, this._causes);
            c.SpreadingTargets = this._plots;
            c.Settings = this._settings;

            // The exclusion-cause sheet is attached only when it is loaded; otherwise CausesSetup
            // runs without a sheet.
            if (SheetModule != null)
            {
                var sheetView = SheetModule.FindSheet(SheetBusinessKindKind.ExclusionCauses);
                if (sheetView != null)
                {
                    c.Sheet = SheetModule.MapEngine.Content.Map.Sheets.Get(sheetView.SheetId);
                }
            }

            // The setup fills _causes, the collection it was built with, before the computation
            // steps read it.
            Progressable.Run(c);
        }

        private void SetupPlots()
        {
            // Every target gets the UsedAsReference ability.
            var spreadingAbilties = SpreadingAbilities.UsedAsReference;

            /* --- Get plots.
             * We only need plot id, geometry, surface and farm id.
             */
            decimal conversion = PlotModule.SurfaceLookupUnit.Conversion;
            // Surfaces are multiplied by the lookup unit's conversion, for example 2.5 × 10000 =
            // 25000. Geometry is looked up in the active sheet by MapObjectId, which IsValidPlot
            // guarantees is not empty.
            foreach (var plot in SelectedPlots())
            {
                GeometryRef geoRef = PlotModule.MapEngine.Content.Map.ActiveSheet.Get(plot.MapObjectId);
                var spreadingTarget = new SpreadingTarget(plot.Id, geoRef.Geometry.Clone(), plot.PlotSurfaces.Surface.Value * conversion /* Normalize */, plot.PlotDescription.FarmId, geoRef.Id, spreadingAbilties);
                this._plots.Add(spreadingTarget);
            }
        }

        private void SetupSnas()
        {
            SnasSetup snasSetup = new SnasSetup();
            // Each SNA target carries only geometry and farm id, in the same order as _plots.
            snasSetup.SpreadingTargets = this._plots.Select(item => new SnasSetupSpreadingTarget(item.Geometry, item.FarmId)).ToList();
            // With no Sns sheet loaded, no SNAs are set up.
            var snaSheetView = this.SheetModule.FindSheet(SheetBusinessKindKind.Sns);
            if (snaSheetView == null)
            {
                return;
            }
            snasSetup.Sheet = this.PlotModule.MapEngine.Content.Map.Sheets.Get(snaSheetView.SheetId);
            // The SNA lookup is limited to the module's current harvest year.
            snasSetup.HarvestYearId = this.PlotModule.DefaultFilter.HarvestYearId;

            // After it runs, _snas is refilled from the SNAs this setup found.
            Progressable.Run(snasSetup);

            /* --- Reset Snas --- */
            SpeToolHelper.ResetSnas(this._snas, snasSetup.Snas);
        }

        #endregion

        #region helpers

        /// <summary>
        /// Returns plot view of selected plots from current item list
        /// </summary>
        /// <returns></returns>
        public IEnumerable<PlotView> SelectedPlots()
        {
            // Deferred query: the selection is read and filtered again each time the result is
            // enumerated.
            return SelectedPlots(this.PlotModule);
        }

        /// <summary>
        /// Shared by CanExecute and by every instance step.
        /// </summary>
        public static IEnumerable<PlotView> SelectedPlots(InputPlotModule module)
        {
            IEnumerable<PlotView> items = module.CurrentItems.SelectedItems.Where(IsValidPlot);
            return items;
        }

        /// <summary>
        /// Rejects traces and plots without a map object; of the rest, only Rowcrop and Orchard
        /// plots are kept.
        /// </summary>
        private static bool IsValidPlot(PlotView plot)
        {
            if (plot.IsTrace)
            {
                return false;
            }

            if (plot.MapObjectId == Guid.Empty)
            {
                return false;
            }
            if (plot.PlotCrop.PVPlotKind == PVPlotKinds.Rowcrop || plot.PlotCrop.PVPlotKind == PVPlotKinds.Orchard)
            {
                return true;
            }

            return false;
        }

        private bool ShouldSaveExclusionZones()
        {
            // Exclusion zones are saved only when their sheet is loaded in the sheet module.
            return this.SheetModule.FindSheet(SheetBusinessKindKind.ExclusionZones) != null;
        }

        /// <summary>
        /// Query an instance from object factory
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="description">Object description</param>
        /// <returns>Queried object</returns>
        private T InstanceFor<T>(Lanlavik.ComponentModel.IObjectDescription<T> description) where T : class
        {
            return PlotModule.InstanceFor(description);
        }
        #endregion
    }
}
