/*
 * Recomputes the excluded spreading areas and the spreading surfaces for the chosen farms, plots
 * and harvest year from their map geometries, then stores them through the platform services. Run
 * clears the working collections and loads plots and excluded areas into memory, and SNAs too when
 * asked. It then dispatches zones onto plots, computes excluded areas, deletes the previously
 * stored records, saves the new ones and saves the computed plot surfaces. The private fields are
 * working state that these steps fill and read in turn. SheetModule and Br may stay null;
 * SpeKinds, ObjectBusinessKinds and ObjectProvider are read unguarded.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Collections.RTrees;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Advice;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Core.Map.Config.ConfigMap;
using Lanlavik.PV.Core.Map.Sheet;
using Lanlavik.PV.Core.Map.Spreading.Compute;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.ServiceModel;

using SurfaceKind = Lanlavik.PV.Core.Map.Spreading.Compute.SurfaceKind;

namespace Lanlavik.PV.Core.Map.Spreading
{
	public class UpdatePlotSpeTool
	{
		/// <summary>
		/// Rebuilt from SpeKinds at each Run and keyed by SPE kind id; MakeZones looks up each
		/// area's kind here.
		/// </summary>
		private Dictionary<System.Guid, SurfaceKind> _surfaceKinds;
		private readonly List<SpreadingTarget> _plots;
		/// <summary>
		/// Excluded areas indexed by the bounding rectangle of their geometry, refilled as a whole
		/// by MakeZones.
		/// </summary>
		private readonly RTree<ExcludedAreaAsZone> _zones;
		private readonly Snas _snas;
		private readonly Results _results;
		private readonly List<SpreadingTargetCalculatedSurfaces> _spes;
		/// <summary>
		/// Partage POUR ID le type DE l'objet métier dans le fond de plan du type de l'objet métier (ObjectKind)
		/// </summary>
		public IReadOnlyDictionary<System.Guid, ObjectBusinessKind> ObjectBusinessKinds { get; set; }
		/// <summary>
		/// POUR ID du type de zone d'épandage le type éprandage
		/// </summary>
		public IReadOnlyDictionary<System.Guid, SPEKind> SpeKinds { get; set; }
		/// <summary>
		/// Fournisseur d'objet (pas le conteneur)
		/// </summary>
		public IObjectProvider ObjectProvider { get; set; }
		/// <summary>
		/// Identifiant des exploitations
		/// </summary>
		public List<System.Guid> FarmIds { get; set; }
		/// <summary>
		/// Identifiant de campagne
		/// </summary>
		public System.Guid HarvestYearId { get; set; }
		/// <summary>
		/// Identifiant des parcelles souhaitées
		/// </summary>
		public List<System.Guid> PlotIds { get; set; }
		/// <summary>
		/// Indique s'il faut calculer prendre en compte les SNA
		/// </summary>
		public bool HandleSna { get; set; }
		/// <summary>
		/// Module de fond de plan
		/// </summary>
		public SheetManagerModule SheetModule { get; set; }
		/// <summary>
		/// Résultat métier qui cumule les résultats des enregistrements
		/// </summary>
		public BusinessResult Br { get; set; }
		/// <summary>
		/// Instancie un nouvel octool
		/// </summary>
		public UpdatePlotSpeTool()
		{
			_plots = new List<SpreadingTarget>();
			_zones = new RTree<ExcludedAreaAsZone>();
			_snas = new Snas();
			_results = new Results();
			_spes = new List<SpreadingTargetCalculatedSurfaces>();
		}
		/// <summary>
		/// Indique si toutes les exploitations ont un conseil clôturé
		/// </summary>
		public static bool AllAdvicesClosed(List<System.Guid> farmIds)
		{
			var filter = new AdviceFilter();
			filter.DefaultFilterSettings = new DefaultFilterSettings();
			filter.DefaultFilterSettings.FarmGroupIds = null;
			filter.DefaultFilterSettings.FarmIds = farmIds;
			filter.DefaultFilterSettings.HarvestYearId = System.Guid.Empty;
			filter.AdviceKind = AdviceKind.Spreading;
			filter.AdviceCloseState = AdviceCloseStates.Closed;
			// The cast assumes the service returns a List.
			var advices = (List<Lanlavik.PV.Common.Advice.Advice>)ServiceProviderHelper<IAdviceService>.Instance.LoadAdvices(filter).Value;
			// Each farm needs a closed advice of its own, so advices of one farm cannot stand in for another.
			return farmIds.All(farmId => advices.Any(advice => advice.FarmId == farmId));
		}
		/// <summary>
		/// Déclenche le calcul
		/// </summary>
		public void Run()
		{
			// Clearing first stops a second Run on the same instance from adding to the plots,
			// zones and results left by the first.
			Reset();
			var msequ = new MakeProgressSequence();
			// Runs at once rather than as a step, because the SpreadingSurfaceComputer line reads
			// _surfaceKinds.Values while the sequence is being built; duplicate SPEKindIds make
			// ToDictionary throw.
			SetupSurfaceKinds();
			msequ.Add(SetupPlots(), 100);
			msequ.Add(SetupZones(), 100);
			if (HandleSna)
			{
				// With SNAs handled, plot surfaces are reset before the SNAs load, and after the
				// surface computation the SNAs are subtracted and the plots copied into _spes.
				msequ.Add(() => SpeToolHelper.ResetSurfaces(_plots), 0);
				msequ.Add(SetupSnas(), 100);
			}
			// _plots and _zones are passed here while still empty after Reset; MakePlots and
			// MakeZones fill them when their steps finish.
			msequ.Add(ZoneDispatcher.Compute(_plots, _zones, _results), 5);
			msequ.Add(ExcludedAreaComputer.Compute(_results), 100);
			// Stored exclusion zones of the farms and excluded areas of the loaded plots are
			// deleted before the saver writes the new excluded areas.
			msequ.Add(() => DeleteExclusionZones(), 100);
			msequ.Add(() => DeletePreviousExcludedAreas(), 100);
			// SaveExcludedAreas is called now, while the sequence is built, so the excluded-area
			// sheet and ObjectProvider are read before any step runs; only the saver's own work is
			// deferred.
			msequ.Add(SaveExcludedAreas(), 100);
			msequ.Add(SpreadingSurfaceComputer.Compute(_plots, _results, _surfaceKinds.Values.ToList(), _snas, _spes), 100);
			if (HandleSna)
			{
				msequ.Add(SpeToolHelper.Substract(_plots, _snas), 5);
				msequ.Add(() => SpeToolHelper.CopySurface(_plots, _spes), 0);
			}
			msequ.Add(SaveSpe(), 100);
			Wait.Run(msequ.Flush(), ApplicationResources.Instance.GetString("Core.Map.Spreading.UpdatePlotSpeToolMessage.Computing"));
		}
		/// <summary>
		/// Retourne les fonds de plan à rafraichir
		/// </summary>
		public IEnumerable<LookupSheet> GetSheetsRefresh()
		{
			// Lazy iterator: nothing is looked up until enumeration. Without a sheet module it
			// yields nothing; otherwise it yields up to three sheets in a fixed order and skips
			// any kind that has no configured sheet.
			if (SheetModule == null)
			{
				yield break;
			}
			var configSheet = SheetModule.FindSheet(SheetBusinessKindKind.ExcludedAreasForSpreading);
			if (configSheet != null)
			{
				yield return configSheet.LookupSheet;
			}
			configSheet = SheetModule.FindSheet(SheetBusinessKindKind.SpreadingTargetKind);
			if (configSheet != null)
			{
				yield return configSheet.LookupSheet;
			}
			configSheet = SheetModule.FindSheet(SheetBusinessKindKind.Plot);
			if (configSheet != null)
			{
				yield return configSheet.LookupSheet;
			}
		}
		private void Reset()
		{
			_plots.Clear();
			_zones.Clear();
			_snas.Clear();
			_results.Clear();
			_spes.Clear();
		}
		/// <summary>
		/// Each SPE kind becomes a SurfaceKind holding its id, its kind as an int, and the
		/// exclusion-zone and excluded-area object kinds derived from it, with exclusion zones
		/// taken for SPESettingsKind.Without.
		/// </summary>
		private void SetupSurfaceKinds() => _surfaceKinds = SpeKinds.Values.Select(item =>
		{
			return new SurfaceKind(item.SPEKindId, (int)item.Kind, SpeToolHelper.GetExclusionZoneObjectKind(item.Kind, SPESettingsKind.Without), SpeToolHelper.GetExcludedAreaObjectKind(item.Kind));
		}).ToDictionary(item => item.Id);
		private Progressable SetupPlots()
		{
			var filter = new DefaultFilterSettings
			{
				FarmGroupIds = null,
				FarmIds = FarmIds,
				HarvestYearId = HarvestYearId,
			};
			// The plot map sheet is attached only when a sheet module exists and has a plot sheet.
			var loader = new PlotsSetup(filter, PlotIds);
			if (SheetModule != null)
			{
				var proj = SheetModule.FindSheet(SheetBusinessKindKind.Plot);
				if (proj != null)
				{
					loader.Sheet = SheetModule.MapEngine.Content.Map.Sheets.Get(proj.SheetId);
				}
			}
			// MakePlots is chained after the loader, so loader.Plots is read only after loading.
			return loader.Then(() => MakePlots(loader.Plots));
		}
		private void MakePlots(List<PlotMapObject> plots)
		{
			foreach (var item in plots)
			{
				// Every target starts as SpreadingAbilities.Limited. The geometry is rebuilt from
				// the map object's WKB in its own SRS, and the plot's recorded surface is kept.
				_plots.Add(new SpreadingTarget(item.Plot.Id, IC.Core.Geometries.GeometryBase.FromWKB(item.MapObject.Wkb, item.MapObject.SrsId), item.Plot.PlotSurfaces.Surface, item.Plot.PlotDescription.FarmId, item.MapObject.Id, SpreadingAbilities.Limited));
			}
		}
		private Progressable SetupZones()
		{
			var loader = new ExcludedSPAreaLoader
			{
				FarmIds = FarmIds,
			};
			if (SheetModule != null)
			{
				var proj = SheetModule.FindSheet(SheetBusinessKindKind.ExcludedSPArea);
				if (proj != null)
				{
					loader.Sheet = SheetModule.MapEngine.Content.Map.Sheets.Get(proj.SheetId);
				}
			}
			return loader.Then(() => MakeZones(loader.Areas));
		}
		private void MakeZones(List<ExcludedSPAreaMapObject> areas)
		{
			var zones = new List<ExcludedAreaAsZone>();
			foreach (var item in areas)
			{
				// Throws if an area's SPE kind is missing from SpeKinds, or if a cause's object
				// kind is missing from ObjectBusinessKinds.
				var zone = new ExcludedAreaAsZone(item.ExcludedSPArea.Id,
					item.ExcludedSPArea.FarmId,
					IC.Core.Geometries.GeometryBase.FromWKB(
					 item.MapObject.Wkb,
					 item.MapObject.SrsId),
					 _surfaceKinds[item.ExcludedSPArea.SPEKindId],
					item.ExcludedSPArea.ExclusionCauses
					.Select(item2 => new CauseDistance(ObjectBusinessKinds[item2.ObjectKindId], item2.Distance)).ToList(),
					item.ExcludedSPArea.BadAbility);
				zones.Add(zone);
			}
			// The index is reset with one item per zone, keyed by the geometry's bounding
			// rectangle.
			_zones.Reset(zones.Select(item => new RTree<ExcludedAreaAsZone>.Item(item.Geometry.Bounding.Rect, item)));
		}
		private Progressable SetupSnas()
		{
			var loader = new SnasSetup();
			if (SheetModule != null)
			{
				var proj = SheetModule.FindSheet(SheetBusinessKindKind.SnaKind);
				if (proj != null)
				{
					loader.Sheet = SheetModule.MapEngine.Content.Map.Sheets.Get(proj.SheetId);
				}
			}
			loader.HarvestYearId = HarvestYearId;
			var msequ = new MakeProgressSequence();
			// Wrapped in a lambda so that _plots is read when the step runs, not when the sequence
			// is built, when it is still empty.
			msequ.Add(() => loader.SpreadingTargets = _plots.Select(item => new SnasSetupSpreadingTarget(item.Geometry, item.FarmId)).ToList(), 0);
			msequ.Add(loader, 1);
			// Hands the loaded SNAs to the shared _snas that the surface computation and the
			// subtraction use.
			msequ.Add(() => SpeToolHelper.ResetSnas(_snas, loader.Snas), 0);
			return msequ.Flush();
		}
		private void DeleteExclusionZones()
		{
			var filter = new ExclusionZoneFilter();
			filter.DefaultFilterSettings = new DefaultFilterSettings();
			filter.DefaultFilterSettings.FarmIds = FarmIds;
			filter.DefaultFilterSettings.FarmGroupIds = null;
			// The filter is by farm, not by plot, so exclusion zones of every plot of these farms
			// are deleted.
			var br = ServiceProviderHelper<IInputExclusionZoneService>.Instance.Delete(filter);
			// Service results are kept only when a Br was supplied; otherwise they are dropped.
			if (Br != null)
			{
				Br.Merge(br);
			}
		}
		private void DeletePreviousExcludedAreas()
		{
			// When no plot was loaded there is nothing to delete and no service call is made.
			if (_plots.Count == 0)
			{
				return;
			}
			var filter = new ExcludedAreaFilter();
			filter.PlotIds = new HashSet<System.Guid>(_plots.Select(item => item.Id));
			var br = ServiceProviderHelper<IInputExcludedAreaService>.Instance.Delete(filter);
			if (Br != null)
			{
				Br.Merge(br);
			}
		}
		private Progressable SaveExcludedAreas()
		{
			var sheet = SpeToolHelper.GetLookupSheet(ObjectProvider.InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description), SheetBusinessKindKind.ExcludedAreasForSpreading);
			// Maps each object kind of the sheet's business kind to its entry; a kind listed twice
			// makes ToDictionary throw.
			var obkKindToObkType = sheet.SheetBusinessKind.ObjectBusinessKinds.ToDictionary(item => item.ObjectKind);
			return new ExcludedAreaSaver(_results, sheet.Id, obkKindToObkType)
			{
				Br = Br
			};
		}
		private Progressable SaveSpe()
		{
			// The lambda reads _spes only after the computation has filled it, converts each entry
			// to plot surfaces and groups them by 100, so 250 entries give calls of 100, 100 and
			// 50.
			return Progressable.ForEach(() => _spes.Select(item => SpeToolHelper.ToPlotSurfaces(item, SpeCalculationOrigin.Calculation)).Batch(100).ToList(), SaveSpe);
		}
		private void SaveSpe(IEnumerable<System.Tuple<System.Guid, PlotSurfaces>> surfaces)
		{
			// Each batch is one UpdateSurfaces call, and its result is merged into Br like the
			// deletions.
			var br = ServiceProviderHelper<IInputPlotService>.Instance.UpdateSurfaces(surfaces.ToList());
			if (Br != null)
			{
				Br.Merge(br);
			}
		}
	}
}
