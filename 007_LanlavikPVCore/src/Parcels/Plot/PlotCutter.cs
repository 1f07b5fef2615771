/*
 * Cuts one plot into the plots listed in NewPlots and moves everything attached to it onto them.
 * It first loads the cut plot, plus its linked cycle plots when it is not secondary, together with
 * its actions, other credit costs and ferti plots. Inside a new transaction scope it then writes
 * the new plots and rebuilds history, delivery notes, guidances, planted grapes, intra-plot data,
 * orders, ferti plots, actions and credit costs, and finally deletes the cut plot. Every helper
 * shares _connect, _cuttedPlots and BusinessResult, and any violation stops the commit. After the
 * commit, the ferti plots are calculated and saved and the fertilizing actions are updated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Collections;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Core.Operations.BoundingBoxes;
using Lanlavik.IC.Core.Representation;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Support;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Economic.OtherCreditCost;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Core.Guidance;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Wanaka;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// The caller sets the properties and then calls Execute once. The connection that Execute
	/// opens is released when the inner using block ends, and also by Dispose.
	/// </summary>
	public sealed class PlotCutter : IDisposable
	{
		/// <summary>
		/// Key of the plot being cut. LoadCuttedPlot loads it first, so it sits at index 0 of
		/// _cuttedPlots.
		/// </summary>
		public Guid CuttedPlotId { get; set; }

		/// <summary>
		/// Maps each cut secondary plot id to the ids of the new plots taken from it. It is read
		/// through its indexer and its Keys in several places, so it must be non-null and hold a
		/// key for every secondary plot in _cuttedPlots.
		/// </summary>
		public Dictionary<Guid, List<Guid>> CuttedSecondaryPlotIds { get; set; }

		/// <summary>
		/// Plots that replace the cut plot. Their PlotCrop.PVPlotKindId decides which cut plot each
		/// one inherits from.
		/// </summary>
		public IReadOnlyCollection<Common.Parcels.Plot.Plot> NewPlots { get; set; }

		/// <summary>
		/// Map objects of the new plots, matched by MapObjectId. ToDictionary over this collection
		/// throws if two entries share an Id.
		/// </summary>
		public IReadOnlyCollection<PVMapObject> NewMapObjects { get; set; }

		public Guid SheetId { get; set; }

		/// <summary>
		/// Must be set before Execute. It gathers every violation, and any violation left after the
		/// transactional steps prevents scope.Complete.
		/// </summary>
		public BusinessResult BusinessResult { get; set; }

		/// <summary>
		/// Optional change tracking. Every write to it is skipped when it is null.
		/// </summary>
		public PlotChanges Changes { get; set; }

		public FunctionManager Functions { get; set; }

		/// <summary>
		/// Ids of new plots that did not receive a ferti plot with a crop. CutFertiPlots replaces
		/// this set and DeletePlotInFertiAction reads it, so CutFertiPlots must run before
		/// UpdateCuttedActions.
		/// </summary>
		HashSet<Guid> _plotIdsWithoutCompleteFertiPlot = new HashSet<Guid>();

		/// <summary>
		/// Assigned inside Execute and used by every database step in the transaction. It is
		/// disposed when that using block ends.
		/// </summary>
		Connect _connect;

		/// <summary>
		/// The cut plot at index 0, followed by any linked cycle plots.
		/// </summary>
		PlotCollection _cuttedPlots;

		ActionCollection _cuttedActions;

		bool _disposed;

		FertiPlotCollection _fertiPlots;

		/// <summary>
		/// Standard dispose pattern. SuppressFinalize skips the finalizer once cleanup has run.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~PlotCutter()
		{
			Dispose(false);
		}

		/// <summary>
		/// Idempotent. When called from the finalizer (disposing false), the connection is left
		/// alone because it may already have been finalized.
		/// </summary>
		void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			if (disposing && _connect != null)
			{
				_connect.Dispose();
				_connect = null;
			}

			_disposed = true;
		}

		/// <summary>
		/// Runs the whole cut. Loads happen outside the transaction, all writes happen in one
		/// RequiresNew scope, and the ferti steps run after that scope closes.
		/// </summary>
		public void Execute()
		{
			LoadFertiPlots();

			_cuttedPlots = LoadCuttedPlot();
			// When the cut plot cannot be found, a not-exist error is added only if the load did
			// not already report one.
			if (_cuttedPlots.Any() == false)
			{
				if (BusinessResult.HasViolations() == false)
					BusinessResult.Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");

				return;
			}

			_cuttedActions = LoadCuttedActions();

			// Loaded before the scope opens. The result is null if loading left the result
			// unsuccessful.
			var otherCreditCosts = LoadCuttedOtherCreditCost();

			var isActionCalculNeeded = false;
			FertiPlotCollection newFertiPlots = null;

			// RequiresNew gives these writes a transaction of their own. Everything rolls back
			// unless scope.Complete is reached.
			using (var scope = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
			{
				using (var connect = _connect = new Connect())
				{
					try
					{
						_connect.Open();

						// Crop dates, crop cycle and traceability are set on the in-memory new
						// plots before AddCuttedPlot, so the new plots are saved with these
						// values.
						SetTracabilityCloseInfo();

						SetCropDates();

						SetCropCycle();

						// The new plots and their map objects must exist before the later steps
						// insert rows that refer to them.
						AddCuttedPlot();

						UpdateCuttedHistory();

						UpdateCuttedFertilizerDeliveryNotes();

						CutGuidances();

						// Planted grapes of the cut plot are split first. CreateNewPlantedGrapes
						// then adds grapes for new mixed plots, but only when the cut plot was not
						// mixed itself.
						CutPlantedGrapes();

						CreateNewPlantedGrapes();

						CutIntraPlot();

						BusinessResult.Merge(WanakaOrderDalService.UpdateCuttedOrderPlots(CuttedPlotId, new List<Common.Parcels.Plot.Plot>(NewPlots), _connect));

						// This must run before UpdateCuttedActions because it fills
						// _plotIdsWithoutCompleteFertiPlot, which the action update reads.
						newFertiPlots = CutFertiPlots();

						isActionCalculNeeded = UpdateCuttedActions();

						BusinessResult.Merge(UpdateCuttedOtherCreditCost(otherCreditCosts));

						// Returning here leaves the scope uncompleted, so every write so far rolls
						// back and the connection is disposed.
						if (BusinessResult.HasViolations())
							return;

						// An earlier step may have closed the shared connection, so it is reopened
						// before the delete.
						if (_connect.CurrentConnection.State != ConnectionState.Open)
							_connect.Open();

						// The cut plot is deleted last, after all its dependants have been moved
						// to the new plots.
						PlotDalService.DeletePlots(new PlotFilter(), new HashSet<Guid> {CuttedPlotId}, DeleteKinds.Cut, _connect, BusinessResult);
					}
					catch (SqlException e)
					{
						// The handler turns the SQL error into violations, which in turn keeps the
						// scope from completing.
						new SqlDataExceptionHandlerPlot().Analyze(e, BusinessResult);
					}
				}

				if (BusinessResult.HasViolations() == false)
					scope.Complete();
			}

			// This runs after the commit. newFertiPlots is still null if an SqlException came
			// before CutFertiPlots, and IsNotNullOrEmpty accepts that.
			if (newFertiPlots.IsNotNullOrEmpty())
				SaveFertiPlotsCutted(newFertiPlots);

			if (isActionCalculNeeded && BusinessResult.HasViolations() == false)
			{
				// Flag combination. Posted alone, or Posted|Calculated when ferti plots were
				// produced.
				ActionStatuses actionStatus = ActionStatuses.Posted;
				if (newFertiPlots.IsNotNullOrEmpty())
					actionStatus |= ActionStatuses.Calculated;

				BusinessResult result;
				var plots = new PlotCollection();
				foreach (var plot in NewPlots)
					plots.Add(plot);

				new FertiService().UpdateFertilizingActions(plots, newFertiPlots, actionStatus, out result);

				BusinessResult.Merge(result);
			}
		}

		/// <summary>
		/// Gives each new plot derived from a cut plot its own clone of that plot's
		/// TracabilityClose. A null value stays null.
		/// </summary>
		void SetTracabilityCloseInfo()
		{
			foreach (var cuttedPlot in _cuttedPlots)
			{
				foreach (var newPlot in GetNewPlots(cuttedPlot))
				{
					newPlot.TracabilityClose = cuttedPlot.TracabilityClose?.Clone();
				}
			}
		}

		/// <summary>
		/// Each new plot gets its own clone of the source crop cycle with EndDate cleared, so the
		/// cycle stays open on the new plots. Changes records the same instance.
		/// </summary>
		void SetCropCycle()
		{
			foreach (var cuttedPlot in _cuttedPlots)
			{
				foreach (var newPlot in GetNewPlots(cuttedPlot))
				{
					var cropCycle = cuttedPlot.CropCycle?.Clone();
					if(cropCycle != null)
						cropCycle.EndDate = null;

					newPlot.CropCycle = cropCycle;

					if (Changes != null)
						Changes.Get(newPlot.Id).CropCycle = cropCycle;
				}
			}
		}

		/// <summary>
		/// CropDatesUpdater returns only the plots whose crop it changed. Only those are recorded
		/// in Changes.
		/// </summary>
		void SetCropDates()
		{
			var modifiedPlot = new CropDatesUpdater(_connect, BusinessResult) { Functions = Functions }.Execute(NewPlots);
			if (Changes != null)
			{
				foreach (var plot in modifiedPlot)
				{
					Changes.Get(plot.Id).Crop = plot.PlotCrop;
				}
			}
		}

		/// <summary>
		/// Hands the intra-plot split to the service and merges its violations.
		/// </summary>
		private void CutIntraPlot()
		{
			BusinessResult.Merge(IntraPlotService.CutAndMergeIntraPlot(new List<Guid> { CuttedPlotId }, new HashSet<Guid>(NewPlots.Select(plot => plot.Id)), _connect));
		}

		/// <summary>
		/// When the cut plot is not mixed, it has no planted grapes to split, so each new mixed
		/// plot gets grapes built from its own map object. A missing map object leaves mapObject
		/// null, because TryGetValue yields the default value.
		/// </summary>
		void CreateNewPlantedGrapes()
		{
			if (_cuttedPlots[0].PlotCrop.AttachmentKind == AttachmentKind.Mixed)
				return;

			var plots = NewPlots.Where(plot => plot.PlotCrop.AttachmentKind == AttachmentKind.Mixed).ToList();
			if (plots.Count == 0)
				return;

			var newMapObjectsIdx = NewMapObjects.ToDictionary(mapObject => mapObject.Id);

			PlotDalService.AddPlantedGrapes(plots.Select(plot =>
			{
				newMapObjectsIdx.TryGetValue(plot.MapObjectId, out var mapObject);
				return new PlotMapObject(plot, mapObject);
			}), _connect, BusinessResult);

			if (Changes != null)
			{
				foreach (var plot in plots)
				{
					Changes.Get(plot.Id).PlantedGrapesChanged = true;
				}
			}
		}

		/// <summary>
		/// Loads the planted grapes of all cut plots with RespectThreshold turned off, and copies
		/// them onto the new plots. It uses geometry when the cut plot has a map object and surface
		/// ratios when it does not.
		/// </summary>
		void CutPlantedGrapes()
		{
			var filter = new PlantedGrapeFilter();
			filter.PlotIds = new HashSet<Guid>(_cuttedPlots.Select(item => item.Id));
			filter.RespectThreshold = false;

			var service = new PlantedGrapeDalService
			{
				Br = BusinessResult,
				Connect = _connect
			};
			var plantedGrapes = new List<PlantedGrapeMapObject>();
			service.LoadNoSync(filter, plantedGrapes);
			// When there is nothing to split, or the load failed, nothing is added.
			if (BusinessResult.HasViolations() || plantedGrapes.Count == 0)
				return;

			var cutPlantedGrapes = _cuttedPlots[0].MapObjectId != Guid.Empty
				? GetCutPlantedGrapesWithGeometry(plantedGrapes)
				: GetCutPlantedGrapesWithoutGeometry(plantedGrapes);

			service.Add(cutPlantedGrapes);

			if (Changes != null)
			{
				foreach (var cutPlantedGrape in cutPlantedGrapes)
				{
					Changes.Get(cutPlantedGrape.PlantedGrape.PlotId).PlantedGrapesChanged = true;
				}
			}
		}

		/// <summary>
		/// Every new mixed plot gets one copy of every old grape, scaled by the new plot's share of
		/// the cut plot's surface. For example, a new plot of 2.5 ha cut from 10 ha gives
		/// coefProrata 0.25, so a 4 ha grape becomes 1 ha. A cut-plot surface of zero makes the
		/// decimal division throw.
		/// </summary>
		List<PlantedGrapeMapObject> GetCutPlantedGrapesWithoutGeometry(List<PlantedGrapeMapObject> oldPlantedGrapes)
		{
			var list = new List<PlantedGrapeMapObject>();

			// The business kind of the first old grape is applied to every copy.
			var objectBusinessKindId = oldPlantedGrapes[0].PlantedGrape.ObjectBusinessKindId;
			foreach (var newPlot in NewPlots)
			{
				if (newPlot.PlotCrop.AttachmentKind != AttachmentKind.Mixed)
					continue;

				foreach (var oldPlantedGrape in oldPlantedGrapes)
				{
					var newPlantedGrapeMapObject = new PlantedGrapeMapObject();

					var coefProrata = (double)(newPlot.PlotSurfaces.Surface / _cuttedPlots.First(item => item.Id == CuttedPlotId).PlotSurfaces.Surface);
					newPlantedGrapeMapObject.PlantedGrape = GetCutPlantedGrape(oldPlantedGrape.PlantedGrape, coefProrata);
					newPlantedGrapeMapObject.PlantedGrape.ObjectBusinessKindId = objectBusinessKindId;
					newPlantedGrapeMapObject.PlantedGrape.PlotId = newPlot.Id;

					list.Add(newPlantedGrapeMapObject);
				}
			}

			return list;
		}

		/// <summary>
		/// Builds one overlay of the new plot geometries and the old grape geometries. Indices
		/// 0..NewPlots.Count-1 hold the new plots and NewPlots.Count+i holds old grape i. Every new
		/// plot must have its map object in NewMapObjects, otherwise the indexer throws.
		/// </summary>
		List<PlantedGrapeMapObject> GetCutPlantedGrapesWithGeometry(List<PlantedGrapeMapObject> oldPlantedGrapes)
		{
			var newMapObjectsIdx = NewMapObjects.ToDictionary(mapObject => mapObject.Id);

			var hasSameGeom = false;
			// Special case of one cut plot with one grape whose geometry strictly equals the
			// plot's. The grape then simply takes each new plot's geometry, and the overlay is
			// skipped.
			if (_cuttedPlots.Count == 1 && oldPlantedGrapes.Count == 1)
			{
				var oldPlantedGrapeGeom = GeometryBase.FromWKB(oldPlantedGrapes[0].MapObject.Wkb, oldPlantedGrapes[0].MapObject.SrsId);

				var plotMapObject = MapObjectDalService.LoadMapObjects(_cuttedPlots[0].MapObjectId.Yield().ToList(), Guid.Empty, _connect, BusinessResult, MapObjectTables.All).FirstOrDefault();
				hasSameGeom = plotMapObject != null && GeometryEquals.Strict(GeometryBase.FromWKB(plotMapObject.Wkb, plotMapObject.SrsId), oldPlantedGrapeGeom);
			}

			var geometries = new List<GeometryBase>();
			foreach (var newPlot in NewPlots)
			{
				var mapObject = newMapObjectsIdx[newPlot.MapObjectId];
				geometries.Add(GeometryBase.FromWKB(mapObject.Wkb, mapObject.SrsId));
			}

			foreach (var oldPlantedGrape in oldPlantedGrapes)
			{
				geometries.Add(GeometryBase.FromWKB(oldPlantedGrape.MapObject.Wkb, oldPlantedGrape.MapObject.SrsId));
			}

			using (var transformationCache = new TransformationCache())
			{
				// Bounding boxes are computed in EPSG:3857, which is Web Mercator.
				var bbComputer = new GeoBoundingSrsComputer(transformationCache, "EPSG:3857");
				var cpg = new SweepLineCpg();
				if (hasSameGeom == false)
				{
					// Snaps and nodes all geometries with tolerance 0.01 so shared edges line up
					// before the overlay is prepared. The overlay is only prepared when it will be
					// queried.
					SnapAndNode.Run(geometries, 0.01);
					cpg.Geometries = geometries;
					cpg.Prepare();
				}

				var plantedGrapes = GetCutPlantedGrapesForNewPlots(oldPlantedGrapes, hasSameGeom, geometries, bbComputer, cpg);
				return plantedGrapes;
			}
		}

		/// <summary>
		/// newPlotIndex advances for every new plot, including skipped non-mixed ones, so it always
		/// matches that plot's position in geometries. For example, with 3 new plots and 2 grapes,
		/// grape 1 sits at index 4.
		/// </summary>
		List<PlantedGrapeMapObject> GetCutPlantedGrapesForNewPlots(List<PlantedGrapeMapObject> oldPlantedGrapes, bool copyGeometryFromPlot, List<GeometryBase> geometries, GeoBoundingSrsComputer bbComputer, SweepLineCpg cpg)
		{
			var newPlantedGrapeMapObjects = new List<PlantedGrapeMapObject>();

			var objectBusinessKindId = oldPlantedGrapes[0].PlantedGrape.ObjectBusinessKindId;
			var newPlotIndex = 0;
			foreach (var newPlot in NewPlots)
			{
				if (newPlot.PlotCrop.AttachmentKind != AttachmentKind.Mixed)
				{
					newPlotIndex++;
					continue;
				}

				for (var iOldPlantedGrape = 0; iOldPlantedGrape < oldPlantedGrapes.Count; iOldPlantedGrape++)
				{
					var oldPlantedGrape = oldPlantedGrapes[iOldPlantedGrape];

					// Same-geometry case. Only one old grape exists here, and it takes the new
					// plot's whole geometry.
					if (copyGeometryFromPlot)
					{
						var geometry = geometries[newPlotIndex];

						var newPlantedGrapeMapObject = GetNewPlantedGrape(objectBusinessKindId, bbComputer, newPlot, oldPlantedGrape, geometry);
						newPlantedGrapeMapObjects.Add(newPlantedGrapeMapObject);
					}
					else
					{
						// Keeps the faces covered by both this new plot and this old grape, and
						// only the polygons among them. Each polygon becomes a separate planted
						// grape.
						var intersections = cpg
							.Extract(ts => ts.Contains(newPlotIndex) && ts.Contains(NewPlots.Count + iOldPlantedGrape))
							.AsCollectionables()
							.Where(item => item is Polygon)
							.Cast<Polygon>()
							.ToList();

						// The grape does not overlap this new plot, so it contributes nothing to
						// it.
						if (intersections.Count == 0)
							continue;

						foreach (var intersection in intersections)
						{
							var newPlantedGrapeMapObject = GetNewPlantedGrape(objectBusinessKindId, bbComputer, newPlot, oldPlantedGrape, intersection);
							newPlantedGrapeMapObjects.Add(newPlantedGrapeMapObject);
						}
					}
				}

				newPlotIndex++;
			}

			return newPlantedGrapeMapObjects;
		}

		/// <summary>
		/// Builds a map object with a fresh id for the piece and scales the old grape by area. For
		/// example, a 300 m² piece of a 1200 m² grape gives a ratio of 0.25. PlanSurface is set to
		/// the piece's geometric area, and the sheet is taken from the old grape.
		/// </summary>
		static PlantedGrapeMapObject GetNewPlantedGrape(Guid objectBusinessKindId, GeoBoundingSrsComputer bbComputer, Common.Parcels.Plot.Plot newPlot, PlantedGrapeMapObject oldPlantedGrape, GeometryBase newPlantedGrapeGeo)
		{
			var newPlantedGrapeMapObject = new PlantedGrapeMapObject();

			var mapObject = new PVMapObject
			{
				Id = Guid.NewGuid(),
				Wkb = newPlantedGrapeGeo.ToWKB(),
				SrsId = newPlantedGrapeGeo.SrsId,
				Area = newPlantedGrapeGeo.Area(),
				Bounding = bbComputer.Compute(newPlantedGrapeGeo, null),
				SheetId = oldPlantedGrape.MapObject.SheetId,
				ObjectBusinessKindId = objectBusinessKindId
			};

			var coefProrata = mapObject.Area / oldPlantedGrape.MapObject.Area;
			newPlantedGrapeMapObject.PlantedGrape = GetCutPlantedGrape(oldPlantedGrape.PlantedGrape, coefProrata);
			newPlantedGrapeMapObject.PlantedGrape.PlanSurface = (decimal)mapObject.Area;
			newPlantedGrapeMapObject.PlantedGrape.MapObjectId = mapObject.Id;
			newPlantedGrapeMapObject.MapObject = mapObject;
			newPlantedGrapeMapObject.PlantedGrape.ObjectBusinessKindId = objectBusinessKindId;
			newPlantedGrapeMapObject.PlantedGrape.PlotId = newPlot.Id;
			return newPlantedGrapeMapObject;
		}

		/// <summary>
		/// Clones the grape with a new id and scales its Surface. Vine feet counts are rescaled
		/// from the new-to-old surface ratio: a surface going from 2 to 0.5 with 1000 real feet
		/// gives 250. If either surface is not positive, the cloned counts stay as they were.
		/// </summary>
		static Common.Parcels.Plot.PlantedGrape GetCutPlantedGrape(Common.Parcels.Plot.PlantedGrape plantedGrape, double coefProrata)
		{
			var newPlantedGrape = plantedGrape.Clone();

			newPlantedGrape.Id = Guid.NewGuid();
			newPlantedGrape.Surface *= (decimal)coefProrata;

			if (newPlantedGrape.Surface > decimal.Zero && plantedGrape.Surface > decimal.Zero)
			{
				if (plantedGrape.RealVineFeetNumber != null)
					newPlantedGrape.RealVineFeetNumber = (int)System.Math.Round((newPlantedGrape.Surface / plantedGrape.Surface) * plantedGrape.RealVineFeetNumber ?? 0);
			}

			if (newPlantedGrape.Surface > decimal.Zero && plantedGrape.Surface > decimal.Zero)
			{
				// Dead feet are rescaled only when the old count is positive. A null or zero count
				// stays as cloned.
				if ((plantedGrape.DeadVineFeetNumber ?? -1) > 0)
					newPlantedGrape.DeadVineFeetNumber = (int)System.Math.Round((newPlantedGrape.Surface / plantedGrape.Surface) * plantedGrape.DeadVineFeetNumber ?? 0);
			}

			return newPlantedGrape;
		}

		/// <summary>
		/// Creates reference lines, then action guidances, then free guidances, stopping at the
		/// first violation. Action guidances are re-pointed through a map from each new plot's
		/// SupportId to its plot id. Dictionary.Add throws if two new plots share a SupportId.
		/// </summary>
		void CutGuidances()
		{
			PlotDalService.CreateReferenceLines(_cuttedPlots, NewPlots, _connect, BusinessResult);
			if (BusinessResult.HasViolations())
				return;

			var supportsIdsAssociations = new Dictionary<Guid, Guid>();
			foreach (var plot in NewPlots)
				supportsIdsAssociations.Add(plot.PlotDescription.SupportId, plot.Id);

			PlotDalService.CreateGuidances(_cuttedActions, supportsIdsAssociations, _connect, BusinessResult);
			if (BusinessResult.HasViolations())
				return;

			PlotDalService.CreateFreeGuidances(_cuttedPlots, NewPlots.Select(item => item.Id).ToList(), _connect, BusinessResult);
		}

		/// <summary>
		/// Plots whose PreviousPlotId pointed at a cut plot are re-pointed to the largest new plot
		/// of the same kind. For a secondary cut plot, only the new plots mapped to it count. For
		/// example, new main plots of 3 ha and 5 ha give the 5 ha plot, and the first one wins a
		/// tie. With no candidate, PreviousPlotId becomes null.
		/// </summary>
		void UpdateCuttedHistory()
		{
			if (_cuttedPlots.Any() == false)
				return;

			const string query = @"  UPDATE PV.Plot
                                            SET PV.Plot.PreviousPlotId = @NewPlotId
                                            WHERE PV.Plot.PreviousPlotId = @CuttedPlotId
                                            AND PV.Plot.DomainId = @DomainId;";

			foreach (var plot in _cuttedPlots)
			{
				var tempPlots = NewPlots.Where(newPlot => newPlot.PlotCrop.PVPlotKindId == plot.PlotCrop.PVPlotKindId && (plot.PlotCrop.PVPlotKindId != (int)KindId.SecondaryPlot || (CuttedSecondaryPlotIds.ContainsKey(plot.Id) && CuttedSecondaryPlotIds[plot.Id].Contains(newPlot.Id))));
				var plusLargePlot = tempPlots.IsNotNullOrEmpty() ? tempPlots.First(newPlot => newPlot.PlotSurfaces.Surface == tempPlots.Max(tempPlot => tempPlot.PlotSurfaces.Surface)) : null;

				using (var command = _connect.CreateSqlCommand(query))
				{
					command.Parameters.Clear();
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NewPlotId", plusLargePlot?.Id));
					command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CuttedPlotId", plot.Id));
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Replaces the cut plot's fertilizer spreadings with one per new plot, scaled by surface
		/// share. For example, 4 ha of 10 ha gives 0.4, so 500 becomes 200. Every new plot is
		/// included whatever its kind. The session commits its work only when the whole result is
		/// still successful.
		/// </summary>
		void UpdateCuttedFertilizerDeliveryNotes()
		{
			var fertilizerDeliveryNoteSpreadings = new FertilizerDeliveryNoteSpreadingCollection();

			if (NewPlots.Any() == false)
				return;

			using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, BusinessResult))
			{
				var filter = new FertilizerDeliveryNoteFilter
				{
					PlotIds = new List<Guid> { CuttedPlotId }
				};
				var result = FertilizerDeliveryNoteDalService.LoadFertilizerDeliveryNoteSpreadings(filter, null, dataAccessSession.Connection);
				BusinessResult.Merge(result);
				if (BusinessResult.HasViolations())
					return;

				// The old spreadings are deleted before the scaled copies are added.
				BusinessResult.Merge(FertilizerDeliveryNoteDalService.DeleteFertilizerDeliveryNoteSpreadings(null, new List<Guid>(result.Value.Select(x => x.Id)), dataAccessSession.Connection));
				foreach (var spreading in result.Value)
				{
					foreach (var plot in NewPlots)
					{
						var ratio = plot.PlotSurfaces.Surface / _cuttedPlots.Find(x => x.Id.IsEqual(CuttedPlotId)).PlotSurfaces.Surface;

						var fertilizerDeliveryNoteSpreading = new FertilizerDeliveryNoteSpreading
						{
							CropId = plot.PlotCrop.CropId,
							Date = spreading.Date,
							FertilizerDeliveryNoteId = spreading.FertilizerDeliveryNoteId,
							Id = Guid.NewGuid(),
							PlotId = plot.Id,
							PlotName = plot.PlotDescription.Name,
							Quantity = spreading.Quantity * ratio,
							SPEKindId = spreading.SPEKindId,
							WorkedSurface = spreading.WorkedSurface * ratio,
							ZNTKindId = spreading.ZNTKindId
						};

						fertilizerDeliveryNoteSpreadings.Add(fertilizerDeliveryNoteSpreading);
					}
				}

				BusinessResult.Merge(FertilizerDeliveryNoteDalService.AddFertilizerDeliveryNoteSpreadings(fertilizerDeliveryNoteSpreadings, dataAccessSession.Connection));

				if (BusinessResult.IsSuccess)
					dataAccessSession.Complete();
			}
		}

		/// <summary>
		/// Loads only the ReceiptAndCropOrder credit costs of all cut plots. It passes no
		/// connection and is called before the scope opens. It returns null when the accumulated
		/// result is not successful, including failures from earlier steps.
		/// </summary>
		OtherCreditCostCollection LoadCuttedOtherCreditCost()
		{
			var filter = new OtherCreditCostFilter();
			filter.OtherCreditCostCategoryKind = OtherCreditCostCategoryKind.ReceiptAndCropOrder;
			filter.PlotIds = _cuttedPlots.Select(plot => plot.Id).ToList();
			filter.DefaultFilterSettings = null;

			var result = OtherCreditCostDalService.LoadOtherCreditCosts(null, LoadingLevel.Full, filter, null);

			BusinessResult.Merge(result);

			OtherCreditCostCollection otherCreditCosts = null;
			if (BusinessResult.IsSuccess)
				otherCreditCosts = result.Value;

			return otherCreditCosts;
		}

		/// <summary>
		/// With no credit costs it returns an empty result, so nothing is merged.
		/// </summary>
		BusinessResult UpdateCuttedOtherCreditCost(OtherCreditCostCollection otherCreditCosts)
		{
			if (otherCreditCosts.IsNullOrEmpty())
				return new BusinessResult();

			foreach (var otherCreditCost in otherCreditCosts)
			{
				CompleteOtherCreditCost(otherCreditCost);
			}

			return OtherCreditCostDalService.UpdateOtherCreditCosts(otherCreditCosts, _connect);
		}

		/// <summary>
		/// For each cut plot that has a support entry, a scaled entry per matching new plot is
		/// inserted at the old entry's index, and then the old entries are removed. The new entries
		/// therefore take the old one's place, but in reverse order. For example, a 6 ha support
		/// split into new plots of 2 and 4 ha gives 2 and 4.
		/// </summary>
		void CompleteOtherCreditCost(Common.Economic.OtherCreditCost.OtherCreditCost otherCreditCost)
		{
			foreach (var originPlot in _cuttedPlots)
			{
				var oldSupport = otherCreditCost.OtherCreditCostSupports.FirstOrDefault(support => support.PlotId == originPlot.Id);
				if (oldSupport == null)
					continue;

				var index = otherCreditCost.OtherCreditCostSupports.IndexOf(oldSupport);

				decimal totalSurface;
				// A secondary plot cut together with a non-secondary plot is split over the new
				// plots mapped to it. A single mapped plot takes the full surface.
				if (originPlot.PlotCrop.PVPlotKindId == (int)KindId.SecondaryPlot && _cuttedPlots.Any(plot => plot.PlotCrop.PVPlotKindId != (int)KindId.SecondaryPlot))
				{
					totalSurface = GetTotalSurfaceForSecondary(originPlot);

					foreach (var newPlot in NewPlots.Where(plot => CuttedSecondaryPlotIds[originPlot.Id].Contains(plot.Id)))
					{
						decimal ratio;
						if (NewPlots.Count(item => CuttedSecondaryPlotIds[originPlot.Id].Contains(item.Id)) == 1)
							ratio = decimal.One;
						else
							ratio = newPlot.PlotSurfaces.Surface / totalSurface;

						otherCreditCost.OtherCreditCostSupports.Insert(index, new OtherCreditCostSupport
						{
							PlotId = newPlot.Id,
							Surface = oldSupport.Surface * ratio
						});
					}
				}
				else
				{
					totalSurface = GetTotalSurface(originPlot);
					foreach (var newPlot in NewPlots.Where(plot => plot.PlotCrop.PVPlotKindId == originPlot.PlotCrop.PVPlotKindId))
					{
						otherCreditCost.OtherCreditCostSupports.Insert(index, new OtherCreditCostSupport
						{
							PlotId = newPlot.Id,
							Surface = oldSupport.Surface * newPlot.PlotSurfaces.Surface / totalSurface
						});
					}
				}

				otherCreditCost.OtherCreditCostSupports.RemoveAll(otherCreditCostSupport => otherCreditCostSupport.PlotId == originPlot.Id);
			}
		}

		/// <summary>
		/// Returns false only when there are no actions. Otherwise it returns true even if the
		/// update added violations. Calculation is turned off here because Execute requests it
		/// later through FertiService.
		/// </summary>
		bool UpdateCuttedActions()
		{
			if (_cuttedActions.IsNullOrEmpty())
				return false;

			foreach (var action in _cuttedActions)
			{
				CompleteAction(action);
			}

			// These are the same info levels that LoadCuttedActions loads, so every part that is
			// edited gets written back.
			var actionInfoLevels = ActionInfoLevels.Post
								   | ActionInfoLevels.PlotAction
								   | ActionInfoLevels.Equipment
								   | ActionInfoLevels.Thirds
								   | ActionInfoLevels.SupplyProduct
								   | ActionInfoLevels.Harvest
								   | ActionInfoLevels.OperationWorker;
			var actionFilter = new ActionFilter { FilterInfoLevels = FilterInfoLevels.None, IsCalcActionsDisabled = true };
			new ActionDalService().UpdateActions(_cuttedActions, actionInfoLevels, actionFilter, _connect, BusinessResult, false);

			return true;
		}

		/// <summary>
		/// Each cut plot used by the action gets scaled copies of its plot, equipment, third,
		/// supply and harvest entries for each derived new plot. The originals are then removed.
		/// The copies must be inserted before the removal, because every Complete* method finds its
		/// source entry by the cut plot's SupportId.
		/// </summary>
		void CompleteAction(Common.Action.Action action)
		{
			foreach (var originPlot in _cuttedPlots)
			{
				if (action.ActionPlots.FirstOrDefault(actionPlot => Equals(actionPlot.SupportId, originPlot.PlotDescription.SupportId)) == null)
					continue;

				decimal totalSurface;
				if (originPlot.PlotCrop.PVPlotKindId == (int)KindId.SecondaryPlot && _cuttedPlots.Any(plot => plot.PlotCrop.PVPlotKindId != (int)KindId.SecondaryPlot))
				{
					totalSurface = GetTotalSurfaceForSecondary(originPlot);

					foreach (var newPlot in NewPlots.Where(item => CuttedSecondaryPlotIds[originPlot.Id].Contains(item.Id)))
					{
						decimal ratio;
						if (NewPlots.Count(item => CuttedSecondaryPlotIds[originPlot.Id].Contains(item.Id)) == 1)
							ratio = decimal.One;
						else
							ratio = newPlot.PlotSurfaces.Surface / totalSurface;

						CompleteActionPlots(action, originPlot, newPlot, ratio);

						CompleteActionEquipments(action, originPlot, newPlot, ratio);

						CompleteActionSupportThird(action, originPlot, newPlot, ratio);

						CompleteActionSupply(action, originPlot, newPlot, ratio);

						CompleteActionSupportHarvest(action, originPlot, ratio, newPlot);
					}
				}
				else
				{
					totalSurface = GetTotalSurface(originPlot);
					foreach (var newPlot in NewPlots.Where(item => item.PlotCrop.PVPlotKindId == originPlot.PlotCrop.PVPlotKindId))
					{
						var ratio = newPlot.PlotSurfaces.Surface / totalSurface;

						CompleteActionPlots(action, originPlot, newPlot, ratio);

						CompleteActionEquipments(action, originPlot, newPlot, ratio);

						CompleteActionSupportThird(action, originPlot, newPlot, ratio);

						CompleteActionSupply(action, originPlot, newPlot, ratio);

						CompleteActionSupportHarvest(action, originPlot, ratio, newPlot);
					}
				}

				DeletePlotInAction(action, originPlot);
				// Runs once per cut plot. Repeated calls find nothing left to remove.
				DeletePlotInFertiAction(action);
			}
		}

		/// <summary>
		/// For actions whose status is exactly Calculated, removes the new plots that got no
		/// complete ferti plot.
		/// </summary>
		void DeletePlotInFertiAction(Common.Action.Action action)
		{
			if (action.ActionDescription.ActionStatusId != (int)ActionStatuses.Calculated)
				return;

			foreach (var newPlot in NewPlots.Where(item => _plotIdsWithoutCompleteFertiPlot.Contains(item.Id)))
				DeletePlotInAction(action, newPlot);
		}

		/// <summary>
		/// Removes every entry whose SupportId matches the plot, from the action plots and from
		/// every equipment, third, supply and harvest list.
		/// </summary>
		static void DeletePlotInAction(Common.Action.Action action, Common.Parcels.Plot.Plot plotToDelete)
		{
			action.ActionPlots.RemoveAll(actionPlot => Equals(actionPlot.SupportId, plotToDelete.PlotDescription.SupportId));

			foreach (var actionEquipment in action.ActionEquipments)
			{
				actionEquipment.ActionSupportProdFacts.RemoveAll(actionSupportProdFact => Equals(actionSupportProdFact.SupportId, plotToDelete.PlotDescription.SupportId));
			}

			foreach (var actionThird in action.ActionThirds)
			{
				actionThird.ActionSupportProdFacts.RemoveAll(actionSupportProdFact => Equals(actionSupportProdFact.SupportId, plotToDelete.PlotDescription.SupportId));
			}

			foreach (var actionSupply in action.ActionSupplies)
			{
				actionSupply.ActionSupportProdFacts.RemoveAll(actionSupportProdFact => Equals(actionSupportProdFact.SupportId, plotToDelete.PlotDescription.SupportId));
			}

			foreach (var actionHarvest in action.ActionHarvests)
			{
				actionHarvest.ActionSupportProdFacts.RemoveAll(actionSupportProdFact => Equals(actionSupportProdFact.SupportId, plotToDelete.PlotDescription.SupportId));
			}
		}

		/// <summary>
		/// Secondary plots cut along with a main plot map to their listed new plots. Every other
		/// plot maps to the new plots of the same kind.
		/// </summary>
		IEnumerable<Common.Parcels.Plot.Plot> GetNewPlots(Common.Parcels.Plot.Plot sourcePlot)
		{
			var isWritingCutForSecondaryPlot = sourcePlot.PlotCrop.PVPlotKindId == (int)KindId.SecondaryPlot && _cuttedPlots[0].PlotCrop.PVPlotKindId != (int)KindId.SecondaryPlot;
			var newPlots = isWritingCutForSecondaryPlot ? NewPlots.Where(newPlot => CuttedSecondaryPlotIds[sourcePlot.Id].Contains(newPlot.Id)) : NewPlots.Where(newPlot => newPlot.PlotCrop.PVPlotKindId == sourcePlot.PlotCrop.PVPlotKindId);
			return newPlots;
		}

		/// <summary>
		/// The denominator for splits by kind. A zero sum makes the decimal division that uses it
		/// throw.
		/// </summary>
		decimal GetTotalSurface(Common.Parcels.Plot.Plot originPlot)
		{
			return NewPlots.Where(newPlot => newPlot.PlotCrop.PVPlotKindId == originPlot.PlotCrop.PVPlotKindId)
						   .Select(newPlot => newPlot.PlotSurfaces.Surface)
						   .Sum();
		}

		decimal GetTotalSurfaceForSecondary(Common.Parcels.Plot.Plot originPlot)
		{
			return NewPlots.Where(newPlot => CuttedSecondaryPlotIds[originPlot.Id].Contains(newPlot.Id))
						   .Select(newPlot => newPlot.PlotSurfaces.Surface)
						   .Sum();
		}

		/// <summary>
		/// For each harvest holding the cut plot, deep-copies its movements, scales their
		/// quantities, and gives each one a new id. Characteristic values are re-linked to that new
		/// id. The copy is inserted before the original.
		/// </summary>
		static void CompleteActionSupportHarvest(Common.Action.Action action, Common.Parcels.Plot.Plot originPlot, decimal ratio, Common.Parcels.Plot.Plot newPlot)
		{
			if (action.ActionHarvests == null || action.ActionHarvests.Any() == false)
				return;

			foreach (var actionHarvest in action.ActionHarvests)
			{
				if (actionHarvest.ActionSupportProdFacts == null || actionHarvest.ActionSupportProdFacts.Any() == false)
					continue;

				var actionSupportHarvest = actionHarvest.ActionSupportProdFacts.FirstOrDefault(actionSupportHarvest1 => actionSupportHarvest1.SupportId == originPlot.PlotDescription.SupportId);
				if (actionSupportHarvest == null)
					continue;

				var index = actionHarvest.ActionSupportProdFacts.IndexOf(actionSupportHarvest);

				var harvestMovements = actionSupportHarvest.HarvestMovements.DeepCopy();

				foreach (var movement in harvestMovements)
				{
					movement.SupportId = newPlot.PlotDescription.SupportId;
					movement.Quantity = movement.Quantity * ratio;
					movement.Id = Guid.NewGuid();
					if (movement.CharacteristicValues != null && movement.CharacteristicValues.Any())
					{
						movement.CharacteristicValues.ForEach(i => { i.MovementId = movement.Id; });
					}
				}

				actionHarvest.ActionSupportProdFacts.Insert(index, new ActionSupportHarvest
				{
					ProdFactId = actionSupportHarvest.ProdFactId,
					SupportId = newPlot.PlotDescription.SupportId,
					UnitId = actionSupportHarvest.UnitId,
					HarvestMovements = harvestMovements
				});
			}
		}

		/// <summary>
		/// Quantities are scaled and rounded to 7 decimals. Fertilizer equivalence coefficients and
		/// contents for every fertilizer element are copied unchanged, because they do not depend
		/// on surface.
		/// </summary>
		static void CompleteActionSupply(Common.Action.Action action, Common.Parcels.Plot.Plot originPlot, Common.Parcels.Plot.Plot newPlot, decimal ratio)
		{
			if (action.ActionSupplies == null || action.ActionSupplies.Any() == false)
				return;

			var fertilizerEquivalenceCoeffs = FertilizingHelper.GetAllFertiElements();

			foreach (var actionSupply in action.ActionSupplies)
			{
				if (actionSupply.ActionSupportProdFacts == null || actionSupply.ActionSupportProdFacts.Any() == false)
					continue;

				var actionSupportProdFact = actionSupply.ActionSupportProdFacts.FirstOrDefault(item => item.SupportId == originPlot.PlotDescription.SupportId);
				if (actionSupportProdFact == null)
					continue;

				var index = actionSupply.ActionSupportProdFacts.IndexOf(actionSupportProdFact);

				var newActionSupportProdFact = new ActionSupportSupply
				{
					ProdFactId = actionSupportProdFact.ProdFactId,
					SupportId = newPlot.PlotDescription.SupportId,
					Quantity = Math.Round(default(Math.RoundKind), actionSupportProdFact.Quantity * ratio, 7),
					PostTreatmentQuantity = Math.Round(default(Math.RoundKind), actionSupportProdFact.PostTreatmentQuantity * ratio, 7)
				};

				foreach (var fertilizerEquivalenceCoeff in fertilizerEquivalenceCoeffs)
				{
					ActionRule.SetFertilizerEquivalenceCoeff(fertilizerEquivalenceCoeff, newActionSupportProdFact, ActionRule.GetFertilizerEquivalenceCoeff(fertilizerEquivalenceCoeff, actionSupportProdFact));
					ActionRule.SetFertilizerContent(fertilizerEquivalenceCoeff, newActionSupportProdFact, ActionRule.GetFertilizerContent(fertilizerEquivalenceCoeff, actionSupportProdFact));
				}

				actionSupply.ActionSupportProdFacts.Insert(index, newActionSupportProdFact);
			}
		}

		/// <summary>
		/// Scales each equipment quantity for the new plot's support and inserts it ahead of the
		/// original.
		/// </summary>
		static void CompleteActionEquipments(Common.Action.Action action, Common.Parcels.Plot.Plot originPlot, Common.Parcels.Plot.Plot newPlot, decimal ratio)
		{
			if (action.ActionEquipments == null || action.ActionEquipments.Any() == false)
				return;

			foreach (var actionEquipment in action.ActionEquipments)
			{
				if (actionEquipment.ActionSupportProdFacts == null || actionEquipment.ActionSupportProdFacts.Any() == false)
					continue;

				var actionSupportProdFact = actionEquipment.ActionSupportProdFacts.FirstOrDefault(item => item.SupportId == originPlot.PlotDescription.SupportId);
				if (actionSupportProdFact == null)
					continue;

				var index = actionEquipment.ActionSupportProdFacts.IndexOf(actionSupportProdFact);
				actionEquipment.ActionSupportProdFacts.Insert(index, new ActionSupportEquipment
				{
					ProdFactId = actionSupportProdFact.ProdFactId,
					SupportId = newPlot.PlotDescription.SupportId,
					Quantity = actionSupportProdFact.Quantity * ratio
				});
			}
		}

		/// <summary>
		/// The copied action plot gets a fresh ActionSupportId and the new plot's id, its worked
		/// surface is scaled, and its guidance and stage fields are kept.
		/// </summary>
		static void CompleteActionPlots(Common.Action.Action action, Common.Parcels.Plot.Plot originPlot, Common.Parcels.Plot.Plot newPlot, decimal ratio)
		{
			var actionPlot = action.ActionPlots.FirstOrDefault(item => item.SupportId == originPlot.PlotDescription.SupportId);
			if (actionPlot == null)
				return;

			var index = action.ActionPlots.IndexOf(actionPlot);
			action.ActionPlots.Insert(index, new ActionPlot
			{
				SupportId = newPlot.PlotDescription.SupportId,
				ActionId = action.Id,
				WorkedSurface = actionPlot.WorkedSurface * ratio,
				GrowthStageId = actionPlot.GrowthStageId,
				SPEKindId = actionPlot.SPEKindId,
				ZNTKindId = actionPlot.ZNTKindId,
				Comment = actionPlot.Comment,
				GuidanceId = actionPlot.GuidanceId,
				PhenologicalStageId = actionPlot.PhenologicalStageId,
				PlotId = newPlot.Id,
				ActionSupportId = Guid.NewGuid()
			});
		}

		/// <summary>
		/// Scales both Quantity and PieceWorkQuantity of each third.
		/// </summary>
		static void CompleteActionSupportThird(Common.Action.Action action, Common.Parcels.Plot.Plot originPlot, Common.Parcels.Plot.Plot newPlot, decimal ratio)
		{
			if (action.ActionThirds == null || action.ActionThirds.Any() == false)
				return;

			foreach (var actionThird in action.ActionThirds)
			{
				if (actionThird.ActionSupportProdFacts == null || actionThird.ActionSupportProdFacts.Any() == false)
					continue;

				var actionSupportProdFact = actionThird.ActionSupportProdFacts.FirstOrDefault(actionSupportThird => actionSupportThird.SupportId == originPlot.PlotDescription.SupportId);
				if (actionSupportProdFact == null)
					continue;

				var index = actionThird.ActionSupportProdFacts.IndexOf(actionSupportProdFact);
				actionThird.ActionSupportProdFacts.Insert(index, new ActionSupportThird
				{
					ProdFactId = actionSupportProdFact.ProdFactId,
					SupportId = newPlot.PlotDescription.SupportId,
					Quantity = actionSupportProdFact.Quantity * ratio,
					PieceWorkQuantity = actionSupportProdFact.PieceWorkQuantity * ratio
				});
			}
		}

		/// <summary>
		/// Writes the new plots and map objects without unit conversion. Planted grapes are turned
		/// off here because CutPlantedGrapes and CreateNewPlantedGrapes build them.
		/// </summary>
		void AddCuttedPlot()
		{
			new PlotAdder(_connect, BusinessResult)
			{
				SheetId = SheetId,
				ConvMode = UnitConversionMode.None,
				Changes = Changes,
				GeneratePlantedGrapes = false
			}.Execute(NewPlots, NewMapObjects);
		}

		/// <summary>
		/// Loads hidden actions as well, so that every action on the cut plots is moved.
		/// </summary>
		ActionCollection LoadCuttedActions()
		{
			var actionInfoLevels = ActionInfoLevels.Post
								   | ActionInfoLevels.PlotAction
								   | ActionInfoLevels.Equipment
								   | ActionInfoLevels.Thirds
								   | ActionInfoLevels.SupplyProduct
								   | ActionInfoLevels.Harvest
								   | ActionInfoLevels.OperationWorker;
			var actionFilter = new ActionFilter { PlotIds = _cuttedPlots.Select(plot => plot.Id).ToList(), LoadOnlyVisibleActions = false };

			var actionDalService = new ActionDalService();
			var result = actionDalService.LoadActionsWithDependencies(null, LoadingLevel.Full, actionInfoLevels, actionFilter, null, BusinessResult);

			return result;
		}

		/// <summary>
		/// Loads the cut plot partially, with support and alert info. When it is not secondary, the
		/// linked cycle plots are appended after it, which keeps it at index 0.
		/// </summary>
		PlotCollection LoadCuttedPlot()
		{
			var plotDalService = new PlotDalService();
			var plotFilter = new PlotFilter
			{
				LoadingLevel = LoadingLevel.Partial,
				Ids = new HashSet<Guid> { CuttedPlotId }
			};
			var plotInfoLevels = PlotInfoLevels.Support | PlotInfoLevels.Alert;
			var plots = new PlotDalService().LoadPlots(plotFilter, plotInfoLevels, BusinessResult);

			if (plots.Any(plot => plot.PlotCrop.PVPlotKindId != (int)KindId.SecondaryPlot))
			{
				var automaticStockPlot = plotDalService.LoadCyclePlotsLinked(new HashSet<Guid> { CuttedPlotId }, plotInfoLevels, BusinessResult);
				if (automaticStockPlot.IsNullOrEmpty() == false)
					plots.AddRange(automaticStockPlot);
			}

			return plots;
		}

		/// <summary>
		/// Loads the ferti plots of the cut plot and of every listed secondary plot before any
		/// write is made.
		/// </summary>
		void LoadFertiPlots()
		{
			var plotsId = new List<Guid>(CuttedSecondaryPlotIds.Keys);
			plotsId.Add(CuttedPlotId);
			var filter = new FertiPlotFilter()
			{
				IsFertiPlotCreating = false,
				LoadingLevel = LoadingLevel.Partial,
				PlotIds = new HashSet<Guid>(plotsId),
				FertiPlotInfoLevels = FertiPlotInfoLevels.All
			};
			_fertiPlots = FertiDalService.LoadFertiPlots(filter, BusinessResult);
		}

		/// <summary>
		/// Returns an empty collection when an error violation exists or the load produced no ferti
		/// plots.
		/// </summary>
		FertiPlotCollection CutFertiPlots()
		{
			FertiPlotCollection newFertiPlots = new FertiPlotCollection();
			if (BusinessResult.HasViolations(BusinessViolationLevel.Error))
				return newFertiPlots;

			if (BusinessResult.IsSuccess && _fertiPlots.IsNotNullOrEmpty())
				newFertiPlots = CutFertiPlots(_fertiPlots, NewPlots, CuttedPlotId, CuttedSecondaryPlotIds, BusinessResult);

			return newFertiPlots;
		}

		/// <summary>
		/// Runs after the commit with IgnoreViolation. Its violations are merged but cannot roll
		/// back the cut.
		/// </summary>
		void SaveFertiPlotsCutted(FertiPlotCollection newFertiPlots)
		{
			if (BusinessResult.IsSuccess && newFertiPlots.IsNotNullOrEmpty())
			{
				new FertiService().CalcAndSave(newFertiPlots, ServiceLevel.IgnoreViolation, out var result);
				BusinessResult.Merge(result);
			}
		}

		/// <summary>
		/// Main new plots whose crop matches the cut plot's ferti plot get a copy of it. Each
		/// secondary plot is checked with CheckCuttedPlot, and its new plots with a matching crop
		/// get copies of its ferti plot. Every new plot id that did not get a copy with a non-null
		/// crop ends up in _plotIdsWithoutCompleteFertiPlot.
		/// </summary>
		FertiPlotCollection CutFertiPlots(IReadOnlyCollection<FertiPlot> fertiPlots, IReadOnlyCollection<Common.Parcels.Plot.Plot> newPlots, Guid cuttedPlotId, Dictionary<Guid, List<Guid>> cuttedSecondaryPlotIds, BusinessResult businessResult)
		{
			List<Guid> actualplots = newPlots.Select(plot => plot.Id).ToList();
			FertiPlotCollection fertiPlotCollection = new FertiPlotCollection();
			
			foreach (var plot in newPlots)
			{
				if (plot.PlotCrop.PVPlotKindId == (int)KindId.MainPlot)
				{
					var originalFertiPlot = fertiPlots.FirstOrDefault(item => item.FertiPlotDescription.PlotId == cuttedPlotId);

					if (originalFertiPlot != null)
					{
						if (originalFertiPlot.FertiPlotDescription.CropId == plot.PlotCrop.CropId)
						{
							FertiPlot fertiPlotByPlot = GenerateFertiPlot(originalFertiPlot, plot, businessResult);
							fertiPlotCollection.Add(fertiPlotByPlot);
							if (originalFertiPlot.FertiPlotDescription.CropId != null)
								actualplots.Remove(plot.Id);
						}
					}
				}
			}

			foreach (var secondaryPlotId in cuttedSecondaryPlotIds.Keys)
			{
				PlotRuleService.CheckCuttedPlot(secondaryPlotId, newPlots.Where(newPlot => cuttedSecondaryPlotIds[secondaryPlotId].Contains(newPlot.Id)).ToList(), _connect, businessResult);
				// A failed check stops the loop. New plots from later secondary plots then stay in
				// the incomplete set.
				if (!businessResult.IsSuccess)
					break;

				var originalFertiPlot = fertiPlots.FirstOrDefault(item => item.FertiPlotDescription.PlotId == secondaryPlotId);

				if (originalFertiPlot != null)
				{
					cuttedSecondaryPlotIds.TryGetValue(secondaryPlotId, out var newSecondaryPlotIds);

					foreach (var newSecondaryPlotId in newSecondaryPlotIds)
					{
						var newSecondaryPlot = newPlots.FirstOrDefault(x => x.Id == newSecondaryPlotId);
						if (newSecondaryPlot != null)
						{
							if (originalFertiPlot.FertiPlotDescription.CropId == newSecondaryPlot.PlotCrop.CropId)
							{
								FertiPlot fertiPlotByPlot = GenerateFertiPlot(originalFertiPlot, newPlots.First(item => item.Id == newSecondaryPlotId), businessResult);
								fertiPlotCollection.Add(fertiPlotByPlot);
								if (originalFertiPlot.FertiPlotDescription.CropId != null)
									actualplots.Remove(newSecondaryPlotId);
							}
						}
					}
				}
			}

			HashSet<Guid> plotCutWithoutCrop = new HashSet<Guid>();

			foreach (var plot in actualplots)
			{
				plotCutWithoutCrop.Add(plot);
			}
			_plotIdsWithoutCompleteFertiPlot = plotCutWithoutCrop;
			return fertiPlotCollection;
		}

		/// <summary>
		/// Builds the cut copy. When the source has an OAD code, a new code is fetched for its
		/// harvest year and the current third through the shared connection.
		/// </summary>
		FertiPlot GenerateFertiPlot(FertiPlot fertiPlot, Common.Parcels.Plot.Plot newPlot, BusinessResult businessResult)
		{
			FertiPlot cutFertiPlot = FertilizingRule.GenerateFertiPlotFromCuttedPlot(fertiPlot, newPlot);

			if (cutFertiPlot.OADDescription != null && !string.IsNullOrEmpty(cutFertiPlot.OADDescription.OADCode))
			{
				cutFertiPlot.OADDescription.OADCode = OADDalService.GetCode(fertiPlot.FertiPlotDescription.HarvestYearId, PVContextService.GetCurrentThird(null, businessResult), _connect);
			}

			return cutFertiPlot;
		}
	}
}
