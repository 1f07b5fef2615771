/*
 * Runs the spreading-plan computation for the valid selected spreading units of one module. Run
 * first resets every working collection and requests advice. It then builds targets from the
 * units' map geometries, optionally loads SNAs, and loads exclusion causes for the farm group.
 * From these it computes exclusion zones and excluded areas, replaces the saved ones, computes
 * spreading surfaces and sends them to the spreading unit service. Run does not call
 * SetupSettings, so _settings keeps whatever it last held. Several steps use the farm of the first
 * valid selected view, and every service result is merged into Br when Br is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.IC.Core;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Map.Config.Sheet;

using Lanlavik.PV.Core.Advice;
using Lanlavik.PV.Core.Map.Sheet;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Core.Map.Config.ConfigMap;
using Lanlavik.PV.Core.Map.Spreading.Compute;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.Farm;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public class SpreadingPlanTool
    {
        /// <summary>
        /// Computation settings, filled by SetupSettings and read by IsSNATakenAccount, the cause
        /// setup and the exclusion zone computer.
        /// </summary>
        private readonly Compute.Settings _settings;
        /// <summary>
        /// Targets rebuilt on each Run from the valid selected views; the cause setup, SNA setup
        /// and computers all read this same list.
        /// </summary>
        private readonly List<SpreadingTarget> _spreadingTargets;
        private readonly Zones _zones;
        private readonly Causes _causes;
        private readonly Snas _snas;
        /// <summary>
        /// Output of the exclusion zone computation, read in turn by the excluded area computer,
        /// both savers and the surface computer.
        /// </summary>
        private readonly Results _results;
        /// <summary>
        /// Surfaces filled by SpreadingSurfaceComputer and converted at the end of Run into the
        /// values sent to the service.
        /// </summary>
        private readonly List<SpreadingTargetCalculatedSurfaces> _spes;

        /// <summary>
        /// Must be set before any member that reads SheetModule, MapEngine or the selection, since
        /// those dereference it directly.
        /// </summary>
        public InputSpreadingUnitModule SpreadingUnitModule { get; set; }
        private SheetManagerModule SheetModule
        {
            get { return SpreadingUnitModule.SheetModule; }
        }
        private MapEngineRef MapEngine
        {
            get { return SpreadingUnitModule.MapEngine.Content; }
        }

        /// <summary>
        /// Optional collector for service results; when it is null, those results are dropped.
        /// </summary>
        public BusinessResult Br { get; set; }

        public SpreadingPlanTool()
        {
            _settings = new Compute.Settings();
            _spreadingTargets = new List<SpreadingTarget>();
            _causes = new Causes();
            _snas = new Snas();
            _zones = new Zones();
            _results = new Results();
            _spes = new List<SpreadingTargetCalculatedSurfaces>();
        }

        /// <summary>
        /// Requires both the setting and SpeToolHelper's availability check, and is re-evaluated on
        /// each read during Run.
        /// </summary>
        public bool IsSNATakenAccount
        {
            get { return _settings.IsSNATakenAccount && SpeToolHelper.IsSubstractSnaAvailable(); }
        }

        /// <summary>
        /// The &amp;&amp; chain short-circuits, so a null module returns false before it is
        /// dereferenced. Otherwise it needs consultation mode, a non-empty selection, the main
        /// sheet active and at least one selected view passing IsValid.
        /// </summary>
        public static bool CanExecute(InputSpreadingUnitModule module)
        {
            return module != null
                   && module.IsConsultationMode
                   && module.CurrentItems.SelectedItems.Count != 0
                   && module.IsMainSheetActive
                   && SelectedViews(module).Any();
        }

        public void Run()
        {
            // Clearing everything first keeps a second Run from adding to the previous run's data.
            _snas.Clear();
            _results.Clear();
            _zones.Clear();
            _spes.Clear();
            _spreadingTargets.Clear();
            _causes.Clear();

            // Runs before the wait dialog opens; only its BusinessResult reaches Br.
            MakeAdvice();

            SpeToolHelper.EnsureSheetVisible(SpeToolHelper.GetExclusionCauseFarmGroupSheet(SheetModule));

            bool shouldSaveExclusionZones = ShouldSaveExclusionZones();

            // One step each for zones, excluded areas, saving excluded areas and surfaces, plus
            // one for SNA subtraction and one for saving zones when they apply; with both enabled
            // the count is 4 + 1 + 1 = 6, matching the Progress calls below.
            var progression = 4;
            if (IsSNATakenAccount)
                progression += 1;
            if (shouldSaveExclusionZones)
                progression += 1;

            using (var traceProgress = new Wait(progression, string.Empty, true))
            {
                // Targets are built first because the SNA setup and cause setup both read
                // _spreadingTargets.
                SetupSpreadingUnits();
                if (IsSNATakenAccount)
                {
                    SpeToolHelper.ResetSurfaces(_spreadingTargets);
                    SetupSnas();
                }
                SetupCauses();

                // Zones are computed into _results, and the excluded-area step then works on those
                // same results, so this order is required.
                Wait.Run(ExclusionZoneComputer.Compute(_spreadingTargets, _settings, _causes, _zones, _results),
                          ApplicationResources.Instance.GetString("Core.Map.Spreading.SpeToolMessage.ComputingExclusionZones"));
                traceProgress.Progress(1);

                Wait.Run(ExcludedAreaComputer.Compute(_results),
                          ApplicationResources.Instance.GetString("Core.Map.Spreading.SpeToolMessage.ComputingExcludedAreas"));
                traceProgress.Progress(1);

                if (shouldSaveExclusionZones)
                {
                    // Deleting the farm's existing zones before saving makes the save a
                    // replacement rather than an addition.
                    DeleteExclusionZones();
                    Wait.Run(SaveExclusionZones(), ApplicationResources.Instance.GetString("Core.Map.Spreading.SpeToolMessage.SavingExclusionZones"));
                    traceProgress.Progress(1);
                }

                // The selected units' old excluded areas are removed before the new ones are
                // saved, for the same reason.
                DeletePreviousExcludedAreas();
                Wait.Run(SaveExcludedSPAreas(), ApplicationResources.Instance.GetString("Core.Map.Spreading.SpeToolMessage.SavingExcludedAreas"));
                traceProgress.Progress(1);

                // The surface computer receives the handled surface kinds and the SNAs and fills
                // _spes.
                Wait.Run(SpreadingSurfaceComputer.Compute(_spreadingTargets, _results, _settings.HandledSurfaceKinds.ToList(), _snas, _spes), string.Empty);
                traceProgress.Progress(1);
                if (IsSNATakenAccount)
                {
                    // Subtraction runs after the surface computation, and CopySurface receives
                    // both the targets and _spes before _spes is converted below.
                    Wait.Run(SpeToolHelper.Substract(_spreadingTargets, _snas), string.Empty);
                    SpeToolHelper.CopySurface(_spreadingTargets, _spes);
                    traceProgress.Progress(1);
                }
                
                // Each computed surface is tagged with the Simulation origin and sent in one
                // update call.
                var surfaces = _spes.Select(item => SpeToolHelper.ToSpreadingTargetSurface(item, SpeCalculationOrigin.Simulation)).ToList();
                var tmpResult = ServiceProviderHelper<IInputSpreadingUnitService>.Instance.UpdateSpeSurface(surfaces);

                if (Br != null)
                    Br.Merge(tmpResult);
            }
        }

        /// <summary>
        /// Lazy iterator: the active sheet is always yielded first, and the excluded-area and
        /// exclusion-zone sheets follow only when FindSheet finds them, with lookups done at
        /// enumeration time.
        /// </summary>
        public IEnumerable<LookupSheet> GetSheetsRefresh()
        {
            yield return SheetModule.ActiveSheet.LookupSheet;
            var sheet = SheetModule.FindSheet(SheetBusinessKindKind.SheetExcludedSPArea);
            if (sheet != null)
                yield return sheet.LookupSheet;

            sheet = SheetModule.FindSheet(SheetBusinessKindKind.SheetExclusionSPZone);
            if (sheet != null)
                yield return sheet.LookupSheet;
        }

        public void SetupSettings()
        {
            // Object business kinds of the cause sheet are keyed by Id. The selectable SPE
            // settings are loaded for the first selected view's farm, and only the first returned
            // value is used. First throws when no valid view is selected.
            var objectBusinessKindMap = SpeToolHelper.GetLookupSheet(InstanceFor(LookupSheetDataProvider.Description), SheetBusinessKindKind.SheetCause)
                                        .SheetBusinessKind
                                        .ObjectBusinessKinds.ToDictionary(item => item.Id);
            var farm = InstanceFor(LookupFarmDataProvider.Description).GetEntity(SelectedViews().First().FarmId);
            var speSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadSpeSettings(new Guid[] { farm.Id }, SPESettingsKind.Selectable);

            _settings.Reset(speSettings.Value[0], InstanceFor(SpeKindDataProvider.Description).Content, objectBusinessKindMap);
        }

        private void SetupCauses()
        {
            // The filter is widened from the farm to its group: FarmGroupIds gets the farm's group
            // and FarmIds is cleared on the cloned filter.
            var filter = SpreadingUnitModule.DefaultFilter.Clone();
            var farmId = SelectedViews().First().FarmId;
            var farm = InstanceFor(LookupFarmDataProvider.Description).GetEntity(farmId);
            filter.FarmGroupIds = new List<Guid> { farm.FarmGroupId };
            filter.FarmIds = null;

            var setup = new CausesSetup(filter, _causes);

            setup.SpreadingTargets = _spreadingTargets;
            setup.Settings = _settings;
            // A sheet is attached only when both the sheet module and the cause sheet exist;
            // otherwise the setup runs without one.
            if (SheetModule != null)
            {
                var sheetView = SheetModule.FindSheet(SheetBusinessKindKind.SheetCause);
                if (sheetView != null)
                    setup.Sheet = SheetModule.MapEngine.Content.Map.Sheets.Get(sheetView.SheetId);
            }
            Progressable.Run(setup);
        }

        private void SetupSpreadingUnits()
        {
            // Each target's surface is the view's Surface.Value times this conversion factor; for
            // example, 2.5 with a factor of 10000 gives 25000.
            var converter = SpreadingUnitModule.SurfaceLookupUnit.Conversion;
            foreach(var su in SelectedViews())
            {
                var geometry = SpreadingUnitModule.MapEngine.Content.Map.ActiveSheet.Get(su.MapObjectId);
                // The geometry is looked up on the active sheet by MapObjectId, which IsValid
                // guarantees is not empty. A clone of it is passed instead of the map object's own
                // instance.
                _spreadingTargets.Add(new SpreadingTarget(su.Id, geometry.Geometry.Clone(), su.Surface.Value * converter, su.FarmId, geometry.Id, su.Ability));
            }
        }

        private void SetupSnas()
        {
            var setup = new SnasSetup();
            // SNA targets carry only each target's geometry and farm id.
            setup.SpreadingTargets = _spreadingTargets.Select(item => new SnasSetupSpreadingTarget(item.Geometry, item.FarmId)).ToList();
            setup.Sheet = MapEngine.Map.Sheets.Get(SheetModule.FindSheet(SheetBusinessKindKind.SheetSNA).SheetId);
            setup.HarvestYearId = SpreadingUnitModule.DefaultFilter.HarvestYearId;

            Progressable.Run(setup);

            // The SNAs found by the setup are transferred into _snas through ResetSnas.
            SpeToolHelper.ResetSnas(_snas, setup.Snas);
        }

        private void DeleteExclusionZones()
        {
            var exclusionZoneSPFilter = new ExclusionSPZoneFilter();
            exclusionZoneSPFilter.DefaultFilterSettings = new DefaultFilterSettings();
            // Delete based on farm id rather than field in order to have less to deal with
            exclusionZoneSPFilter.DefaultFilterSettings.FarmIds = SelectedViews().First().FarmId.Yield().ToList();
            // Clearing FarmGroupIds leaves the farm id as the only scope of the delete.
            exclusionZoneSPFilter.DefaultFilterSettings.FarmGroupIds = null;
            var localBr = ServiceProviderHelper<IInputExclusionSPZoneService>.Instance.Delete(exclusionZoneSPFilter);
            if(Br != null)
                Br.Merge(localBr);
        }

        /// <summary>
        /// Returns the saver without running it so that Wait.Run can track it; the saver shares Br.
        /// </summary>
        private Progressable SaveExclusionZones()
        {
            var sp = InstanceFor(LookupFarmDataProvider.Description).GetEntity(SelectedViews().First().FarmId);
            var lookupSheet = SpeToolHelper.GetLookupSheet(InstanceFor(LookupSheetDataProvider.Description), SheetBusinessKindKind.SheetExclusionSPZone);
            var objectBusinessKinds = lookupSheet.SheetBusinessKind.ObjectBusinessKinds.ToDictionary(item => item.ObjectKind);
            // Zones whose Id is Guid.Empty are left out of the save.
            var zones = _results.AllZones().Cast<Zone>().Where(item => item.Id != Guid.Empty).ToList();
            return new ExclusionSPZoneSaver(zones, lookupSheet.Id, sp.Id, objectBusinessKinds) { Br = Br };
        }

        private void DeletePreviousExcludedAreas()
        {
            // With no targets, no delete request is sent at all.
            if (_spreadingTargets.Count == 0)
                return;
            var filter = new ExcludedSPAreaFilter();
            filter.SpreadingUnitIds = _spreadingTargets.Select(item => item.Id).ToList();
            var localBr = ServiceProviderHelper<IInputExcludedSPAreaService>.Instance.Delete( filter);
            if(Br != null)
                Br.Merge(localBr);
        }

        private Progressable SaveExcludedSPAreas()
        {
            var lookupSheet = SpeToolHelper.GetLookupSheet(InstanceFor(LookupSheetDataProvider.Description), SheetBusinessKindKind.SheetExcludedSPArea);
            var objectBusinessKinds = lookupSheet.SheetBusinessKind.ObjectBusinessKinds.ToDictionary(item => item.ObjectKind);
            // Object business kinds are keyed by ObjectKind, and the saver reads the shared
            // _results.
            return new ExcludedSPAreaSaver(_results, lookupSheet.Id, objectBusinessKinds) { Br = Br };
        }

        /// <summary>
        /// Trace units and units without a map object are excluded from every selection-based step.
        /// </summary>
        private static bool IsValid(SpreadingUnitView su)
        {
            if (su.IsTrace)
                return false;
            if (su.MapObjectId == Guid.Empty)
                return false;
            return true;
        }

        public IEnumerable<SpreadingUnitView> SelectedViews()
        {
            return SelectedViews(SpreadingUnitModule);
        }

        private static IEnumerable<SpreadingUnitView> SelectedViews(InputSpreadingUnitModule module)
        {
            // Deferred Where, so the selection is filtered anew on each enumeration.
            return module.CurrentItems.SelectedItems.Where(IsValid);
        }

        private bool ShouldSaveExclusionZones()
        {
            // Exclusion zones are saved only when the module has an exclusion-zone sheet.
            var sheet = SheetModule.FindSheet(SheetBusinessKindKind.SheetExclusionSPZone);
            return sheet != null;
        }

        private T InstanceFor<T>(Lanlavik.ComponentModel.IObjectDescription<T> description) where T : class
        {
            return SpreadingUnitModule.InstanceFor(description);
        }

        private void MakeAdvice()
        {
            BusinessResult localBr;
            // The cloned default filter is narrowed to the first selected farm and asks for
            // ability-simulation advice at message-label level. The advices returned are
            // discarded, and only the BusinessResult is kept.
            var adviceFilter = new Lanlavik.PV.Common.Advice.AdviceFilter();
            adviceFilter.DefaultFilterSettings = SpreadingUnitModule.DefaultFilter.Clone();
            adviceFilter.DefaultFilterSettings.FarmIds = new List<Guid> { SelectedViews().First().FarmId };
            adviceFilter.AdviceInfoLevel = Lanlavik.PV.Common.Advice.AdviceInfoLevel.OnlyMessageLabel;
            adviceFilter.AdviceKind = Lanlavik.PV.Common.Advice.AdviceKind.AbilitySimulation;
            ServiceProviderHelper<IAdviceService>.Instance.GetAdvices(adviceFilter, out localBr);

            if (Br != null)
                Br.Merge(localBr);
        }
    }
}
