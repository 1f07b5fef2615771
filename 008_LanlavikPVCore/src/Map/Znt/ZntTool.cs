/*
 * Computes ZNT spreading surfaces for the plots of one farm and harvest year, then stores those
 * surfaces along with exclusion zones and excluded areas. Callers set the properties and call Run.
 * Run clears the shared working collections and builds one progress sequence: load settings,
 * plots, causes and optionally SNAs; compute exclusion zones, excluded areas and surfaces; then
 * delete old stored data and save new data. Many steps are created while the sequence is being
 * built but read collections that earlier steps fill only when the sequence runs, so the order of
 * steps carries the data flow. CanExecute and SelectedPlots check whether an input-plot module
 * offers plots the tool accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Core.Map.Sheet;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Spreading.Compute;
using Lanlavik.PV.Core.Map.Znt.Compute;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using ConfigMapCategorySheetView = Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategorySheetView;

using SurfaceKind = Lanlavik.PV.Core.Map.Spreading.Compute.SurfaceKind;

namespace Lanlavik.PV.Core.Map.Znt
{
    using Settings = Lanlavik.PV.Core.Map.Spreading.Compute.Settings;

    public class ZntTool
    {
        #region Fields
        /// <summary>
        /// Rebuilt by SetupSettings when the sequence runs; the cause loader and the exclusion
        /// computation hold this same instance from build time.
        /// </summary>
        private readonly Settings _settings;
        /// <summary>
        /// Filled by MakePlots after the plot loader finishes; every later step reads it, so it
        /// stays empty while Run is still building the sequence.
        /// </summary>
        private readonly List<SpreadingTarget> _plots;
        private readonly Causes _causes;
        private readonly Snas _snas;
        private readonly Zones _zones;
        private readonly Results _results;
        /// <summary>
        /// Filled during the surface computation (and by CopySurface when SNAs are handled);
        /// SaveZnts turns each entry into a plot surface update.
        /// </summary>
        private readonly List<SpreadingTargetCalculatedSurfaces> _calculatedSurfaces;
        #endregion

        #region Properties
        public Guid FarmId { get; set; }
        public Guid HarvestYearId { get; set; }
        public List<Guid> PlotIds { get; set; }
        /// <summary>
        /// When true, Run adds the SNA load, surface reset, subtraction and copy steps, and
        /// MakePlotSurface flags the saved surfaces as computed with SNAs.
        /// </summary>
        public bool HandleSna { get; set; }
        public SheetManagerModule SheetModule { get; set; }
        public IReadOnlyDictionary<Guid, ZNTKind> ZntKinds { get; set; }
        public IObjectProvider ObjectProvider { get; set; }
        /// <summary>
        /// Optional; when set, results of the delete calls and the savers are merged into it; when
        /// null, those results are dropped.
        /// </summary>
        public BusinessResult Br { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// All working collections are created once and reused; Run clears them instead of
        /// replacing them, because steps keep references to these instances.
        /// </summary>
        public ZntTool()
        {
            _settings = new Settings();
            _plots = new List<SpreadingTarget>();
            _causes = new Causes();
            _snas = new Snas();
            _zones = new Zones();
            _results = new Results();
            _calculatedSurfaces = new List<SpreadingTargetCalculatedSurfaces>();
        }
        #endregion

        /// <summary>
        /// True only for a non-null module in consultation mode with a non-empty selection, whose
        /// active sheet is either absent or zonal, and when at least one selected plot passes
        /// IsValidPlot.
        /// </summary>
        public static bool CanExecute(InputPlotModule module)
        {
            if (module != null && module.IsConsultationMode && module.CurrentItems.SelectedItems.Count != 0)
            {
                if (module.LookupActiveSheet == null ||
                    (module.LookupActiveSheet != null && module.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Zonal))
                {
                    return SelectedPlots(module).Any();
                }
            }
            return false;
        }

        public static IEnumerable<PlotView> SelectedPlots(InputPlotModule module)
        {
            // Evaluated lazily, so the result reflects the selection at the time it is enumerated.
            return module.CurrentItems.SelectedItems.Where(IsValidPlot);
        }

        /// <summary>
        /// Rejects trace plots and plots with no map object, then accepts only plots of the Culture
        /// or Zd kind.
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

            return plot.PlotCrop.PVPlotKind == PVPlotKinds.Culture || plot.PlotCrop.PVPlotKind == PVPlotKinds.Zd;
        }

        #region Main method
        public void Run()
        {
            // Clears data left by an earlier run so plots, zones and results do not accumulate.
            Reset();
            // Decided once, before the sequence exists, so the exclusion-zone delete and save
            // steps depend on SheetModule as it is when Run is called.
            bool shouldSaveExclusionZones = ShouldSaveExclusionZones();

            MakeProgressSequence seq = new MakeProgressSequence();
            seq.Add(() => SetupSettings());
            // SetupPlots, SetupCauses and the computers below are called right now to build their
            // steps, but they read the shared collections only when their steps execute.
            seq.Add(SetupPlots(), 10);
            seq.Add(SetupCauses(), 10);
            if (HandleSna)
            {
                seq.Add(SetupSnas(), 10);
            }

            if (HandleSna)
            {
                // Placed after the SNAs are loaded and before the exclusion computation, so
                // surfaces start from a reset state when SNAs are handled.
                seq.Add(() => SpeToolHelper.ResetSurfaces(_plots));
            }

            // Needs plots, settings and causes filled by the earlier steps; writes zones and
            // results that the excluded-area and surface steps read.
            seq.Add(ExclusionZoneComputer.Compute(_plots, _settings, _causes, _zones, _results), 100);
            seq.Add(ExcludedAreaComputer.Compute(_results), 100);
            seq.Add(ComputeZnt(), 100);

            if (HandleSna)
            {
                // SNAs are subtracted only after the ZNT surfaces exist; the copy then moves the
                // adjusted plot surfaces into _calculatedSurfaces for saving.
                seq.Add(SpeToolHelper.Substract(_plots, _snas), 100);
                seq.Add(() => SpeToolHelper.CopySurface(_plots, _calculatedSurfaces));
            }

            if (shouldSaveExclusionZones)
            {
                // Existing zones for the farm and year are deleted before the new ones are saved,
                // so stored zones are replaced rather than added to.
                seq.Add(() => DeleteExclusionZones());
                seq.Add(SaveExclusionZones(), 100);
            }
            
            // Deletion is limited to the plots processed in this run, and it runs before
            // SaveExcludedAreas writes the new areas.
            seq.Add(() => DeletePreviousExcludedAreas());
            seq.Add(SaveExcludedAreas(), 100);

            // Runs last because it needs _calculatedSurfaces complete.
            seq.Add(SaveZnts(), 10);

            // Flush turns the queued steps into one Progressable, which Spreading.Wait.Run
            // executes under a localized progress message.
            Spreading.Wait.Run(seq.Flush(), ApplicationResources.Instance.GetString("Core.Map.Znt.ZntTool.Computing"));
        }

        /// <summary>
        /// Lazy iterator: yields nothing without SheetModule, otherwise yields each of the
        /// excluded-area, exclusion-zone and zonal sheets that exist, in that order.
        /// </summary>
        public IEnumerable<LookupSheet> GetSheetsRefresh()
        {
            if (SheetModule == null)
            {
                yield break;
            }

            ConfigMapCategorySheetView v = SheetModule.FindSheet(SheetBusinessKindKind.ExcludedZntArea);
            if (v != null)
            {
                yield return v.LookupSheet;
            }

            v = SheetModule.FindSheet(SheetBusinessKindKind.ExclusionZntZone);
            if (v != null)
            {
                yield return v.LookupSheet;
            }

            v = SheetModule.FindSheet(SheetBusinessKindKind.Zonal);
            if (v != null)
            {
                yield return v.LookupSheet;
            }
        }

        private void Reset()
        {
            _plots.Clear();
            _causes.Clear();
            _snas.Clear();
            _zones.Clear();
            _results.Clear();
            _calculatedSurfaces.Clear();
        }

        private void SetupSettings()
        {
            // Object business kinds of the collective plot-or-crop sheet are keyed by Id;
            // ToDictionary throws if two kinds share an Id.
            var zntSheet = SpeToolHelper.GetLookupSheet(ObjectProvider.InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description), SheetBusinessKindKind.CollectivePlotOrCrop);
            Dictionary<Guid, ObjectBusinessKind> kinds = zntSheet.SheetBusinessKind.ObjectBusinessKinds.ToDictionary(item => item.Id);
            _settings.Reset(ZntKinds, kinds);
        }

        private Progressable SetupPlots()
        {
            // Plots are restricted to this farm and harvest year, and to PlotIds.
            DefaultFilterSettings f = MakeDefaultFilter();
            PlotsSetup loader = new PlotsSetup(f, PlotIds);
            if (SheetModule != null)
            {
                ConfigMapCategorySheetView s = SheetModule.FindSheet(SheetBusinessKindKind.Zonal);
                if (s != null)
                {
                    // The zonal sheet is given to the loader only when SheetModule is set and
                    // contains one.
                    loader.Sheet = SheetModule.MapEngine.Content.Map.Sheets.Get(s.SheetId);
                }
            }
            // MakePlots runs once the loader has finished, converting its plots into _plots.
            return loader.Then(() => MakePlots(loader.Plots));
        }

        private void MakePlots(List<PlotMapObject> plots)
        {
            foreach (PlotMapObject item in plots)
            {
                // Each plot becomes a spreadable target with geometry decoded from the map
                // object's WKB in its SRS, plus the plot's surface, farm and map object ids.
                _plots.Add(new SpreadingTarget(
                               item.Plot.Id,
                               IC.Core.Geometries.GeometryBase.FromWKB(item.MapObject.Wkb, item.MapObject.SrsId),
                               item.Plot.PlotSurfaces.Surface,
                               item.Plot.PlotDescription.FarmId,
                               item.MapObject.Id,
                               SpreadingAbilities.Spreadable));
            }
        }

        private Progressable SetupCauses()
        {
            DefaultFilterSettings f = MakeDefaultFilter();
            // The farm is looked up while Run builds the sequence, not when the step executes.
            var farm = ObjectProvider.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(FarmId);
            // Adds the farm group to a filter that otherwise carries only this farm;
            // MakeDefaultFilter returns a new instance, so this change affects no other filter.
            f.FarmGroupIds = new List<Guid>() { farm.FarmGroupId };

            CausesSetup c = new CausesSetup(f, _causes);
            // Passes list and settings references that are still empty here and are filled by
            // earlier steps before this loader runs.
            c.SpreadingTargets = _plots;
            c.Settings = _settings;
            if (SheetModule != null)
            {
                ConfigMapCategorySheetView s = SheetModule.FindSheet(SheetBusinessKindKind.CollectivePlotOrCrop);
                if (s != null)
                {
                    c.Sheet = SheetModule.MapEngine.Content.Map.Sheets.Get(s.SheetId);
                }
            }
            return c;
        }

        private Progressable SetupSnas()
        {
            SnasSetup loader = new SnasSetup();
            loader.HarvestYearId = HarvestYearId;
            if (SheetModule != null)
            {
                ConfigMapCategorySheetView s = SheetModule.FindSheet(SheetBusinessKindKind.Sna);
                if (s != null)
                {
                    loader.Sheet = SheetModule.MapEngine.Content.Map.Sheets.Get(s.SheetId);
                }
            }

            MakeProgressSequence seq = new MakeProgressSequence();
            seq.Add(() =>
            {
                // The projection is deferred into a step because _plots is still empty when
                // SetupSnas is called.
                loader.SpreadingTargets = _plots
                    .Select(item => new SnasSetupSpreadingTarget(item.Geometry, item.FarmId))
                    .ToList();
            });
            seq.Add(loader, 100);
            // Copies the loaded SNAs into the shared _snas collection that the subtraction step
            // reads.
            seq.Add(() => SpeToolHelper.ResetSnas(_snas, loader.Snas));
            return seq.Flush();
        }

        private Progressable ComputeZnt()
        {
            // The list is handed to the computer empty and filled by the first step, because
            // _settings holds its handled kinds only after SetupSettings has run.
            List<SurfaceKind> surfKinds = new List<SurfaceKind>();

            MakeProgressSequence seq = new MakeProgressSequence();
            seq.Add(() => surfKinds.AddRange(_settings.HandledSurfaceKinds.ToList()));
            seq.Add(SpreadingSurfaceComputer.Compute(_plots, _results, surfKinds, _snas, _calculatedSurfaces), 100);
            return seq.Flush();
        }

        private void DeleteExclusionZones()
        {
            ExclusionZntZoneFilter f = new ExclusionZntZoneFilter();
            f.DefaultFilterSettings = MakeDefaultFilter();
            // Deletes every stored exclusion zone matching this farm and harvest year.
            var res = ServiceProviderHelper<IInputExclusionZntZoneService>.Instance.Delete(f);
            if (Br != null)
            {
                Br.Merge(res);
            }
        }

        private Progressable SaveExclusionZones()
        {
            var zntSheet = SpeToolHelper.GetLookupSheet(ObjectProvider.InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description), SheetBusinessKindKind.ExclusionZntZone);
            // Kinds are keyed by ObjectKind for the saver; duplicate object kinds on the sheet
            // make ToDictionary throw.
            Dictionary<ObjectKind, ObjectBusinessKind> kinds = zntSheet.SheetBusinessKind.ObjectBusinessKinds.ToDictionary(item => item.ObjectKind);
            List<Zone> zones = new List<Zone>();

            MakeProgressSequence seq = new MakeProgressSequence();
            // Zones are collected when the step runs, after the exclusion computation has filled
            // _results.
            seq.Add(() => zones.AddRange(_results.AllZones().Cast<Zone>()));
            seq.Add(new ExclusionZntZoneSaver(zones, FarmId, kinds) { Br = Br }, 100);
            return seq.Flush();
        }

        private void DeletePreviousExcludedAreas()
        {
            // With no plots there is nothing to target, so no delete call is made.
            if (_plots.Count == 0)
            {
                return;
            }

            ExcludedZntAreaFilter f = new ExcludedZntAreaFilter();
            f.DefaultFilterSettings = MakeDefaultFilter();
            f.PlotIds = _plots.Select(item => item.Id).ToList();

            var res = ServiceProviderHelper<IInputExcludedZntAreaService>.Instance.Delete(f);
            if (Br != null)
            {
                Br.Merge(res);
            }
        }

        private Progressable SaveExcludedAreas()
        {
            var zntSheet = SpeToolHelper.GetLookupSheet(ObjectProvider.InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description), SheetBusinessKindKind.ExcludedZntArea);
            // The sheet lookup happens at build time; the saver reads _results only when it runs.
            Dictionary<ObjectKind, ObjectBusinessKind> kinds = zntSheet.SheetBusinessKind.ObjectBusinessKinds.ToDictionary(item => item.ObjectKind);
            return new ExcludedZntAreaSaver(_results, kinds) { Br = Br };
        }

        /// <summary>
        /// Builds the surface update for one target, with no SPE surfaces and one calculated ZNT
        /// entry per surface kind. For example, a target whose Surface is null and that has two
        /// kinds gives Surface -1 and two entries.
        /// </summary>
        private Tuple<Guid, PlotSurfaces> MakePlotSurface(SpreadingTargetCalculatedSurfaces src)
        {
            var res = Tuple.Create(src.SpreadingTarget.Id, new PlotSurfaces());
            res.Item2.PlotSPESpreadingSurfaces = null;
            res.Item2.PlotZNTSpreadingSurfaces = new PlotZNTSpreadingSurfaceCollection();
            res.Item2.Surface = src.Surface ?? -1.0M;
            res.Item2.ZNTComputedWithSnas = HandleSna;
            foreach (var i in src.SurfaceKinds)
            {
                PlotZNTSpreadingSurface item = new PlotZNTSpreadingSurface();
                item.SpreadingSurface = i.SpreadingSurface;
                item.ZNTKindId = i.SurfaceKind.Id;
                item.IsCalculated = true;
                res.Item2.PlotZNTSpreadingSurfaces.Add(item);
            }
            return res;
        }

        private Progressable SaveZnts()
        {
            // The batches are built when the step runs, and each group produced by Batch(100) goes
            // to one UpdateSurfaces call.
            return Progressable.ForEach(
                () => _calculatedSurfaces.Select(MakePlotSurface).Batch(100).ToList(),
                item => ServiceProviderHelper<IInputPlotService>.Instance.UpdateSurfaces(item.ToList()));
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Returns a new filter on every call, so callers such as SetupCauses can change it without
        /// affecting the others.
        /// </summary>
        private DefaultFilterSettings MakeDefaultFilter()
        {
            return new DefaultFilterSettings()
            {
                FarmGroupIds = null,
                FarmIds = new List<Guid>() { FarmId },
                HarvestYearId = HarvestYearId,
            };
        }

        private bool ShouldSaveExclusionZones()
        {
            // Exclusion zones are deleted and saved only when SheetModule exists and holds an
            // exclusion-zone sheet.
            return SheetModule != null && SheetModule.FindSheet(SheetBusinessKindKind.ExclusionZntZone) != null;
        }
        #endregion
    }
}
