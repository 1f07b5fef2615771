/*
 * Loads fertilization plot records from SQL Server into FertiPlots collections in three ways. Load
 * reads plots for a filter, including plots that have no fertilization record yet.
 * GetAddedUpdatedSync reads fertilization records for incremental sync, and GetDeletedSync reads
 * only record ids. Each way runs one main query built as text with optional clauses and
 * table-valued parameters, turns each row into a FertiPlot, then runs follow-up queries keyed by
 * the loaded ids to fill list data, remains, results, previous inputs, actions and specifications.
 * Errors are merged into one shared BusinessResult, many steps return early once IsSuccess is
 * false, and SqlException is handed to SqlDataExceptionHandlerFertiPlot rather than rethrown.
 */
using Lanlavik.Data;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Engine.Fertilizing;

using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Guid = System.Guid;

namespace Lanlavik.PV.Core.Fertilizing.Loader
{
	/// <summary>
	/// Instances keep per-call state in fields, so calls on one instance must not overlap. Each
	/// public method replaces _fertiPlots before reading, and Load and GetAddedUpdatedSync also
	/// replace _filter and _isSync. The lookup fields filled by the Init methods are kept between
	/// calls and loaded only while they are still null or have no value.
	/// </summary>
	internal class FertiPlotLoader
	{
		/// <summary>
		/// Shared error sink. Every step merges its own result into this object and checks
		/// IsSuccess, so one failure stops the remaining steps while the records read so far are
		/// still returned.
		/// </summary>
		private readonly BusinessResult _businessResult;
		/// <summary>
		/// Every command in this class is created from this connection, and it is also passed to
		/// the threshold, action, unit and specification helpers.
		/// </summary>
		private readonly Connect _connect;
		/// <summary>
		/// Result of the current call. Follow-up loads look records up in it by FertiPlot id (Get)
		/// or by plot id (GetByPlotId), and its Ids and PlotIds feed the table-valued parameters of
		/// every follow-up query.
		/// </summary>
		private FertiPlots _fertiPlots;
		/// <summary>
		/// Receives plot ids that have no fertilization record when Load runs without
		/// IsFertiPlotCreating. When the caller passes a list, it is that same list object, so the
		/// ids are appended to the caller's list; otherwise it is a fresh list that the caller
		/// never sees.
		/// </summary>
		private List<Guid> _uninitializedPlotIds;
		private FertiPlotFilter _filter;
		/// <summary>
		/// True only during GetAddedUpdatedSync. BuildSelectFieldsQuery then selects only
		/// PV.FertiPlot-side columns, and ReadFertiPlotData and ReadResiduAnalysisDatas skip
		/// everything that needs PV.Plot columns or the plot lookups.
		/// </summary>
		private bool _isSync;
		/// <summary>
		/// SPE kinds and plot settings, each loaded once by its Init method and passed to
		/// PlotDalService.GetPlotSPESpreadingSurface for every row that Load reads.
		/// </summary>
		private SPEKindCollection _sPEKinds;
		private PlotSettings _plotSettings;
		/// <summary>
		/// Conversion factor per unit id for fertilization units, used as a divisor by
		/// ConvertQuantity. A quantity whose unit id is absent from this map makes the indexer
		/// throw KeyNotFoundException.
		/// </summary>
		private Dictionary<Guid, decimal> _unitConversions;
		/// <summary>
		/// Threshold read by InitSync. It sets the TOP clause through ManageThreshold and is passed
		/// to SaveLastEntityId once the sync rows have been read.
		/// </summary>
		private int _thresholdValue;
		/// <summary>
		/// Conversion factor of the HA unit, set once by InitUnitConversionValue with a default of
		/// 1. ReadFertiPlotData reads .Value directly, so Load must call InitUnitConversionValue
		/// before the first row is read.
		/// </summary>
		private decimal? _plotUnitConversionValue;

		/// <summary>
		/// Both arguments are stored as given. The BusinessResult passed in here is the one that
		/// accumulates every error from later calls on this instance.
		/// </summary>
		public FertiPlotLoader(BusinessResult businessResult, Connect connect)
		{
			_businessResult = businessResult;
			_connect = connect;
		}

		/// <summary>
		/// Reads fertilization records for incremental sync. The query starts from PV.FertiPlot, so
		/// every row has a record and there is no creation path. Rows are added without passing
		/// through Filter, so the crop, variety, city and OAD lists of the filter have no effect
		/// here.
		/// </summary>
		public FertiPlots GetAddedUpdatedSync(FertiPlotFilter filter)
		{
			_fertiPlots = new FertiPlots();
			_filter = filter;
			_isSync = true;

			// Needed before any row is read, because ConvertQuantities divides yields and soil
			// contents by these factors in sync mode too. The hectare factor, SPE kinds and plot
			// settings are not loaded, since the surface block that uses them is skipped while
			// _isSync is true.
			InitUnitConversions();
			if (!_businessResult.IsSuccess)
			{
				return _fertiPlots;
			}

			// The text is built before the command exists because InitSync then edits
			// cmd.CommandText in place, for the TOP marker and the change-table predicate.
			string paramQuery = BuildSyncQuery();
			try
			{
				using (var subQuery = (SqlCommand)_connect.CreateSqlCommand(paramQuery))
				{
					// Adds the filter parameters, reads the threshold and rewrites the query text.
					// A failed threshold read stops here, before any SQL runs.
					InitSync(subQuery);
					if (!_businessResult.IsSuccess)
					{
						return _fertiPlots;
					}

					using (var dataReader = subQuery.ExecuteReader())
					{
						while (dataReader.Read())
						{
							// Sync rows always carry a record id, so ReadCurrentFertiPlot is used
							// directly. It also creates six placeholder element results, and
							// LoadResults later replaces those that have a stored row.
							var fertiPlot = ReadCurrentFertiPlot(dataReader);
							if (!_businessResult.IsSuccess)
							{
								return _fertiPlots;
							}
							ReadFertiPlotData(dataReader, fertiPlot);
							if (!_businessResult.IsSuccess)
							{
								return _fertiPlots;
							}
							_fertiPlots.Add(fertiPlot);
						}

						// Passes the ids of the records read and the threshold to the sync
						// service. This happens even when no row was read, and it runs before the
						// follow-up queries.
						SyncSqlQueryService.SaveLastEntityId(_fertiPlots.Content, f => f.Id, _thresholdValue);
					}
				}

				// Every follow-up query filters by the loaded ids and would return nothing for an
				// empty set, so the round trips are skipped.
				if (_fertiPlots.Count == 0)
				{
					return _fertiPlots;
				}

				// These queries run only after the main reader has been disposed, so no two
				// readers are open on the connection at once. Unlike Load, this path has no
				// actions, counts, meadow mode update or specifications, and it always loads
				// previous inputs.
				LoadFertiListData();
				LoadResults();
				LoadPreviousOrganicInput();
				LoadPreviousInputDescription();
				LoadRemains();
			}
			catch (SqlException ex)
			{
				// The exception goes to the handler together with the shared BusinessResult and is
				// not rethrown, so the caller still receives the records collected before it.
				new SqlDataExceptionHandlerFertiPlot().Analyze(ex, _businessResult);
			}

			return _fertiPlots;
		}

		/// <summary>
		/// Reads only the ids of the domain's fertilization records, optionally limited to
		/// filter.IdsToLoad, for the sync of deletions. Each id becomes a bare FertiPlot built
		/// without element results, and no follow-up query runs. The shared _filter and _isSync
		/// fields are left as they were.
		/// </summary>
		public FertiPlots GetDeletedSync(SyncFilter filter)
		{
			_fertiPlots = new FertiPlots();
			// The "@"-prefixed keywords (@SELECT, @FROM, @WHERE, @ORDER BY) are markers left in
			// the text for SqlQueryService.CompleteQuery, which receives the command once its
			// parameters are set. The actual parameters are @DomainId and, optionally, @Ids.
			string paramQuery =
			@"
@SELECT PV.FertiPlot.Id
@FROM PV.FertiPlot
@WHERE PV.FertiPlot.DomainId = @DomainId ";

			// The id clause and its @Ids table parameter are added under the same HaveIdsToLoad
			// test, so the text never references a parameter that is not supplied.
			if (filter.HaveIdsToLoad)
			{
				paramQuery += @"
AND PV.FertiPlot.Id IN (SELECT Id FROM @Ids)";
			}

			paramQuery += @"
@ORDER BY PV.FertiPlot.Id";

			try
			{
				using (var cmd = (SqlCommand)_connect.CreateSqlCommand(paramQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					if (filter.HaveIdsToLoad)
					{
						cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", filter.IdsToLoad));
					}

					// Kept in a local instead of _thresholdValue. The same value goes to
					// CompleteQuery and to SaveLastEntityId, so both work with one threshold.
					int thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.FertiPlot, _connect, _businessResult);
					SqlQueryService.CompleteQuery(cmd, "PV.FertiPlot", "Id", thresholdValue);
					using (var dataReader = cmd.ExecuteReader())
					{
						while (dataReader.Read())
						{
							// Each row adds one record holding only its id, in the Id order the
							// query requests.
							ReadFertiPlotSyncDeleted(dataReader);
						}
					}

					// Runs after the reader is closed, with every id collected during this call.
					SyncSqlQueryService.SaveLastEntityId(_fertiPlots.Content, f => f.Id, thresholdValue);
				}
			}
			catch (SqlException ex)
			{
				new SqlDataExceptionHandlerFertiPlot().Analyze(ex, _businessResult);
			}

			return _fertiPlots;
		}

		/// <summary>
		/// Loads plots of the Classic and Virtual kinds for the filter, starting from PV.Plot so
		/// that plots without a fertilization record also come back. When
		/// filter.IsFertiPlotCreating is true, those plots become new records with fresh ids;
		/// otherwise only their plot ids go to uninitializedPlotIds. The records kept then receive
		/// list data, remains, actions, results, counts, optional previous inputs and
		/// specifications.
		/// </summary>
		public FertiPlots Load(FertiPlotFilter filter, List<Guid> uninitializedPlotIds = null)
		{
			_fertiPlots = new FertiPlots();
			_filter = filter;
			_uninitializedPlotIds = uninitializedPlotIds;
			_isSync = false;
			// A list is needed only when rows without a record are not turned into new records,
			// because only that branch of ReadFertiPlot appends to it. When creating, a null list
			// stays null and is never used.
			if (!_filter.IsFertiPlotCreating && _uninitializedPlotIds == null)
			{
				_uninitializedPlotIds = new List<Guid>();
			}

			// Each lookup is fetched once per loader instance. All of them must be ready before
			// the first row, because ReadFertiPlotData uses the conversions, the hectare factor,
			// the SPE kinds and the settings for every row.
			InitUnitConversions();
			if (!_businessResult.IsSuccess)
			{
				return _fertiPlots;
			}
			InitUnitConversionValue();
			if (!_businessResult.IsSuccess)
			{
				return _fertiPlots;
			}
			InitSpeKinds();
			if (!_businessResult.IsSuccess)
			{
				return _fertiPlots;
			}
			InitPlotSettings();
			if (!_businessResult.IsSuccess)
			{
				return _fertiPlots;
			}

			// Built from the filter. InitParam must add exactly the parameters whose clauses
			// BuildQuery emitted, and both methods test the same filter members to keep them in
			// step.
			string paramQuery = BuildQuery();
			try
			{
				using (var cmd = (SqlCommand)_connect.CreateSqlCommand(paramQuery))
				{
					InitParam(cmd);
					using (var dataReader = cmd.ExecuteReader())
					{
						while (dataReader.Read())
						{
							// ReadFertiPlot reads, filters and adds each row. A failed unit lookup
							// inside ReadFertiPlotData stops the loop and returns the records read
							// before it.
							ReadFertiPlot(dataReader);
							if (!_businessResult.IsSuccess)
							{
								return _fertiPlots;
							}
						}
					}
				}

				// Same early exit as in sync: with no ids, the follow-up queries would find
				// nothing.
				if (_fertiPlots.Count == 0)
				{
					return _fertiPlots;
				}

				// The order matters. LoadFertiListData sets the coefficient ids on the three
				// meadow modes, and UpdateMeadowFarmingModes then tests them. LoadRemains fills
				// the horizon values from which ReadRemains rebuilds ResiduAnalysisDatas.
				LoadFertiListData();
				LoadRemains();
				// May set MeadowFarmingModes to null on records whose first mode has no
				// coefficient id. LoadResults runs afterwards and puts an empty collection back on
				// records whose N result uses F_X_CAUPrairie.
				UpdateMeadowFarmingModes();
				if (!_businessResult.IsSuccess)
				{
					return _fertiPlots;
				}

				// Loads nothing unless FertiPlotInfoLevels has the Actions flag; without it, the
				// Actions property of each record is left untouched.
				LoadActions();
				if (!_businessResult.IsSuccess)
				{
					return _fertiPlots;
				}

				// Replaces the placeholder element results created by InitializeFertiPlot with the
				// stored ones.
				LoadResults();
				// Fills OrganicIntakeCount and MineralIntakeCount from the performed actions of
				// each plot support.
				LoadActionsCount();
				if (!_businessResult.IsSuccess)
				{
					return _fertiPlots;
				}

				// Previous organic fertilizers and previous mineral doses are loaded only with the
				// ActionStatistics flag. Without it, PreviousInputDescription keeps the state set
				// by InitializeFertiPlot.
				if (_filter.FertiPlotInfoLevels.HasFlag(FertiPlotInfoLevels.ActionStatistics))
				{
					LoadPreviousOrganicInput();
					LoadPreviousInputDescription();
				}

				// This is the last step, so no IsSuccess check follows it; its merged result still
				// reaches the caller through the shared BusinessResult.
				LoadPlotSpecification();
			}
			catch (SqlException ex)
			{
				new SqlDataExceptionHandlerFertiPlot().Analyze(ex, _businessResult);
			}

            // Tests the parameter, not the field, so tracing happens only when the caller passed a
            // list. ReadFertiPlot appends to that same list, so an id the caller already held that
            // still has no record appears twice. This block is reached after a caught
            // SqlException, but not after any of the early returns above.
            if (uninitializedPlotIds.IsNotNullOrEmpty())
            {
                // Keeps only ids that occur more than once. For a caller list [A] and a row for
                // plot A without a record, the list becomes [A, A], and the trace reports a count
                // of 1 with the id A.
                var uninitializedIds = uninitializedPlotIds.GroupBy(id => id).Where(g => g.Count() > 1).Select(y => y.Key);
                if (uninitializedIds.IsNotNullOrEmpty())
                {
                    // The event PV.FertiPlotLoader.Load carries the count, the ids joined with " -
                    // " and the call stack returned by CommonRule.GetPVCallStack.
                    var parameters = new TraceEventParameters();
                    parameters.SetProperty("CountUninitializedPlotIds", uninitializedIds.Count().ToString());
                    parameters.SetProperty("UninitializedPlotIds", string.Join(" - ", uninitializedIds));
                    parameters.SetProperty("CallStack", CommonRule.GetPVCallStack());
                    global::Lanlavik.Diagnostics.Trace.TrackEvent("PV.FertiPlotLoader.Load", parameters);
                }
            }

			return _fertiPlots;
		}

		/// <summary>
		/// Counts performed actions per plot support in two calls: kind C counts go to
		/// OrganicIntakeCount and kind M counts go to MineralIntakeCount. If the first call fails,
		/// the method returns before the second, and every MineralIntakeCount is left unset.
		/// </summary>
		private void LoadActionsCount()
		{
			// The set removes supports shared by several records, so each support is sent once.
			var supportIds = new HashSet<Guid>(_fertiPlots.Content.Select(item => item.FertiPlotDescription.PlotSupportId));

			var br = ActionDalService.CountActionsByFertilizerKind(supportIds, SupplyFertilizerKinds.C, ActionStatuses.Performed, _connect);
			_businessResult.Merge(br);
			if (!br.IsSuccess)
			{
				return;
			}

            int count;
            var dic = br.Value;
            // A null dictionary leaves every count as it was. An empty dictionary instead sets
            // every count to 0.
            if (dic != null)
            {
                foreach (var fertiPlot in _fertiPlots.Content)
                {
                    // On a miss, TryGetValue sets count to 0. A support without performed actions
                    // therefore gets 0, not the count left over from the previous record.
                    dic.TryGetValue(fertiPlot.FertiPlotDescription.PlotSupportId, out count);
                    fertiPlot.FertiPlotDescription.OrganicIntakeCount = count;
                }
            }

            // Same pattern for kind M. The same support set and the same count variable are
            // reused.
            br = ActionDalService.CountActionsByFertilizerKind(supportIds, SupplyFertilizerKinds.M, ActionStatuses.Performed, _connect);
            _businessResult.Merge(br);
			if (!br.IsSuccess)
			{
				return;
			}

            dic = br.Value;
			if (dic != null)
            {
                foreach (var fertiPlot in _fertiPlots.Content)
                {
                    dic.TryGetValue(fertiPlot.FertiPlotDescription.PlotSupportId, out count);
                    fertiPlot.FertiPlotDescription.MineralIntakeCount = count;
                }
            }
		}

		/// <summary>
		/// Remplit les infos minimales sur les parcelles fertiliser (donc seulement celles ncessaire  la synchro incrmentale)
		/// </summary>
		/// <param name="dataReader">Le datareader  lire</param>
		private void ReadFertiPlotSyncDeleted(SqlDataReader dataReader)
		{
			// Built without element results (initResults false), because deletion sync needs only
			// the id.
			FertiPlot fertiPlot = InitializeFertiPlot(SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id"), false, false);

			_fertiPlots.Add(fertiPlot);
		}

		/// <summary>
		/// Cres les lments de domaine PV.FertiPlot partir d'un dataReader
		/// </summary>
		/// <param name="dataReader">La source de donnes</param>
		private void ReadFertiPlot(SqlDataReader dataReader)
		{
			// Three cases follow from the LEFT JOIN of PV.FertiPlot on PV.Plot: no record while
			// creating, no record while not creating, and an existing record. Only records with a
			// non-empty id go on to ReadFertiPlotData and Filter.
			FertiPlot fertiPlot = null;

			// A null or empty Id means the plot has no fertilization record yet.
			if (SqlQueryService.GetNullableGuidFromDataReader(dataReader, "Id").IsNullOrEmpty())
			{
				if (_filter.IsFertiPlotCreating)
				{
					// A new record gets a fresh id, and IsToBeInitialized is set to true on all
					// six of its placeholder element results.
					fertiPlot = InitializeFertiPlot(Guid.NewGuid(), true, true);
					// When the filter targets a closed advice (IsClosedAdvice equal to 1), the new
					// record starts without crop, variety or crop name, and MapObjectId and
					// ObjectBusinessKindId stay unset. Any other value copies all of them from the
					// plot.
					if (_filter.IsClosedAdvice == 1)
					{
						fertiPlot.FertiPlotDescription.CropId = null;
						fertiPlot.FertiPlotDescription.VarietyId = null;
						fertiPlot.FertiPlotDescription.CropName = null;
					}
					else
					{
						// The plot's crop and variety are stored both as the record's own values
						// and as PlotCropId and PlotVarietyId, so the two pairs start out equal.
						fertiPlot.FertiPlotDescription.CropId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "plotCropId");
						fertiPlot.FertiPlotDescription.CropName = SqlQueryService.GetStringFromDataReader(dataReader, "PlotCropName");
						fertiPlot.FertiPlotDescription.PlotCropId = fertiPlot.FertiPlotDescription.CropId;
						fertiPlot.FertiPlotDescription.VarietyId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "plotVarietyId");
						fertiPlot.FertiPlotDescription.PlotVarietyId = fertiPlot.FertiPlotDescription.VarietyId;
						fertiPlot.FertiPlotDescription.SoilKindId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "plotSoilKindId");
						fertiPlot.MapObjectId = SqlQueryService.GetGuidFromDataReader(dataReader, "MapObjectId");
						fertiPlot.ObjectBusinessKindId = SqlQueryService.GetGuidFromDataReader(dataReader, "ObjectBusinessKindId");
					}
					// A missing crop gives CropIdIsNull. A crop whose PV.Crop row has no ferti
					// crop gives FertiCropIdIsNull. Otherwise the cause is not set here. With a
					// closed advice the crop is always null, so the cause is always CropIdIsNull.
					if (fertiPlot.FertiPlotDescription.CropId.IsNullOrEmpty())
					{
						fertiPlot.FertiPlotDescription.UnknownMethodCause = UnknownMethodCause.CropIdIsNull;
					}
					else if (SqlQueryService.GetGuidFromDataReader(dataReader, "plotFertiCropId").IsNullOrEmpty())
					{
						fertiPlot.FertiPlotDescription.UnknownMethodCause = UnknownMethodCause.FertiCropIdIsNull;
					}
				}
				else
				{
					// No record is created or added. The plot id is only reported through the
					// list.
					_uninitializedPlotIds.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "PlotId"));
				}
			}
			else
			{
				// For an existing record, crop, variety and soil kind come from PV.FertiPlot, and
				// the crop name comes from the record's own crop (FertiCropName). PlotCropId and
				// PlotVarietyId take the plot's values, so the two pairs can differ.
				fertiPlot = ReadCurrentFertiPlot(dataReader);
                fertiPlot.FertiPlotDescription.CropName = SqlQueryService.GetStringFromDataReader(dataReader, "FertiCropName");
				fertiPlot.FertiPlotDescription.PlotCropId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "plotCropId");
				fertiPlot.FertiPlotDescription.PlotVarietyId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PlotVarietyId");
				fertiPlot.MapObjectId = SqlQueryService.GetGuidFromDataReader(dataReader, "MapObjectId");
				fertiPlot.ObjectBusinessKindId = SqlQueryService.GetGuidFromDataReader(dataReader, "ObjectBusinessKindId");
				// Same rule as for a new record, except that FertiCropIdIsNull is tested on the
				// ferti crop of the record's own crop (fertiPlotFertiCropId), not of the plot's
				// crop.
				if (fertiPlot.FertiPlotDescription.CropId.IsNullOrEmpty())
				{
					fertiPlot.FertiPlotDescription.UnknownMethodCause = UnknownMethodCause.CropIdIsNull;
				}
				else if (SqlQueryService.GetGuidFromDataReader(dataReader, "fertiPlotFertiCropId").IsNullOrEmpty())
				{
					fertiPlot.FertiPlotDescription.UnknownMethodCause = UnknownMethodCause.FertiCropIdIsNull;
				}
			}

			// Covers the non-creating branch, where fertiPlot stays null, and any row whose id
			// reads as empty.
			if (fertiPlot == null || fertiPlot.Id.IsNullOrEmpty())
			{
				return;
			}

			// A failure inside ReadFertiPlotData leaves the record out of the result.
			ReadFertiPlotData(dataReader, fertiPlot);
			if (!_businessResult.IsSuccess)
			{
				return;
			}

			// Filter returns true to exclude, so a record is added only when it passes every
			// non-empty filter list.
			if (!Filter(fertiPlot))
			{
				_fertiPlots.Add(fertiPlot);
			}
		}

        /// <summary>
        /// Reads the id and the record's own crop, variety and soil kind, and creates six
        /// placeholder element results with IsToBeInitialized false. Used by the Load path for
        /// existing records and by the sync path.
        /// </summary>
        private static FertiPlot ReadCurrentFertiPlot(SqlDataReader dataReader)
        {
            FertiPlot fertiPlot = InitializeFertiPlot(SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id"), true, false);

            fertiPlot.FertiPlotDescription.CropId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "fertiCropId");
            fertiPlot.FertiPlotDescription.VarietyId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "FertiVarietyId");
            fertiPlot.FertiPlotDescription.SoilKindId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "SoilKindId");

            return fertiPlot;
        }

		/// <summary>
		/// Maps the remaining columns of one row onto the record. The first block needs PV.Plot
		/// columns that only the Load select contains, so it runs only outside sync. The rest reads
		/// columns present in both selects, including CityId and PlotId, which each select takes
		/// from a different table.
		/// </summary>
		private void ReadFertiPlotData(SqlDataReader dataReader, FertiPlot fertiPlot)
		{
			// These are the record's own farm and harvest year. Outside sync, the block below
			// falls back to the plot's values when they are empty.
			Guid farmId = SqlQueryService.GetGuidFromDataReader(dataReader, "FarmId");
			Guid harvestYearId = SqlQueryService.GetGuidFromDataReader(dataReader, "HarvestYearId");
			if (!_isSync)
			{
				fertiPlot.FertiPlotDescription.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");

				fertiPlot.FertiPlotDescription.PVPlotKind = (PVPlotKinds)SqlQueryService.GetIntFromDataReader(dataReader, "PVPlotKindId");

				fertiPlot.FertiPlotDescription.MainPlotId = SqlQueryService.GetGuidFromDataReader(dataReader, "MainPlotId");

				fertiPlot.FertiPlotDescription.Comment = SqlQueryService.GetStringFromDataReader(dataReader, "Comment");

				fertiPlot.FertiPlotDescription.PlotSupportId = SqlQueryService.GetGuidFromDataReader(dataReader, "SupportId");

				fertiPlot.FertiPlotDescription.HarvestYearCode = SqlQueryService.GetIntFromDataReader(dataReader, "HarvestYearCode");

				fertiPlot.FertiPlotDescription.PreviousPlotId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PreviousPlotId");

				// Surface is divided by the HA unit's conversion factor: a stored surface of 25000
				// with a factor of 10000 gives 2.5. A factor of zero or a null surface gives 0
				// instead, so no division by zero occurs.
				decimal? surface = SqlQueryService.GetDecimalFromDataReader(dataReader, "Surface");
				fertiPlot.PlotSurfaces = new PlotSurfaces();
				if (_plotUnitConversionValue.Value != decimal.Zero && surface.HasValue)
				{
					fertiPlot.FertiPlotDescription.Surface = surface.Value / _plotUnitConversionValue.Value;
				}
				else
				{
					fertiPlot.FertiPlotDescription.Surface = 00;
				}

				// Fills the spreading surfaces from the SPE columns of the same row, using the SPE
				// kinds, the factor and the settings loaded before the query ran.
				PlotDalService.GetPlotSPESpreadingSurface(fertiPlot.PlotSurfaces, _sPEKinds, dataReader, _plotUnitConversionValue.Value, _plotSettings);
				// PlotSurfaces.Surface keeps the stored value, without the division applied to
				// FertiPlotDescription.Surface above.
				fertiPlot.PlotSurfaces.Surface = SqlQueryService.GetDecimalFromDataReader(dataReader, "Surface");
				// The HA unit is looked up for every row. If the lookup fails, the rest of the row
				// is not read, and the caller stops at its IsSuccess check.
				var brUnit = new BusinessResult();
				var surfaceUnit = UnitHelperService.GetUnitByCode(UnitCodes.HA.StringValueOf(), brUnit);
				_businessResult.Merge(brUnit);
				if (!_businessResult.IsSuccess)
				{
					return;
				}
				fertiPlot.PlotSurfaces.SurfaceUnitId = surfaceUnit.Id;

				fertiPlot.FertiPlotDescription.IsletId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "IsletId");
				// A SensitiveAreaId of 1 means sensitive; any other value gives false.
				fertiPlot.FertiPlotDescription.IsSensitiveArea = (SqlQueryService.GetIntFromDataReader(dataReader, "SensitiveAreaId") == 1);
				fertiPlot.FertiPlotDescription.SoilAnalysisDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "SoilAnalysisDate");
				// When the record has no farm or harvest year, for example on a plot without a
				// record, the plot's own values are used.
				if (farmId.IsNullOrEmpty())
				{
					farmId = SqlQueryService.GetGuidFromDataReader(dataReader, "PlotFarmId");
				}
				if (harvestYearId.IsNullOrEmpty())
				{
					harvestYearId = SqlQueryService.GetGuidFromDataReader(dataReader, "PlotHarvestYearId");
				}
			}
			fertiPlot.FertiPlotDescription.FarmId = farmId;
			fertiPlot.FertiPlotDescription.HarvestYearId = harvestYearId;

			// The city id is stored as a string in Guid.ToString() form, which is what Filter
			// compares against FertiPlotFilter.CityIds; NULL gives null.
			Guid? cityId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "CityId");
			if (cityId.HasValue)
			{
				fertiPlot.FertiPlotDescription.CityId = cityId.ToString();
			}
			else
			{
				fertiPlot.FertiPlotDescription.CityId = null;
			}

			fertiPlot.FertiPlotDescription.P2O5SoilContentUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "P2O5SoilContentUnitId");

			fertiPlot.FertiPlotDescription.ResiduesId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "ResiduesId");

			fertiPlot.FertiPlotDescription.PastureAgeGpId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PastureAgeGpId");

			fertiPlot.FertiPlotDescription.K2OSoilContentUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "K2OSoilContentUnitId");

			fertiPlot.FertiPlotDescription.MgOSoilContentUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "MgOSoilContentUnitId");

			fertiPlot.FertiPlotDescription.P2O5AnalysisKindId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "P2O5AnalysisKindId");

			fertiPlot.FertiPlotDescription.LammasShootStopGpId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "LammasShootStopId");

			// The three nitrogen-balance kind columns map to FertiDataSourceKind through
			// GetFertiDataSourceKind, which returns None for NULL.
			fertiPlot.FertiPlotDescription.LinNBalanceStartNAbsKind = GetFertiDataSourceKind(dataReader, "LinNBalanceStartNAbsKindId");

			fertiPlot.FertiPlotDescription.CerealsNBalanceStartNAbsKind = GetFertiDataSourceKind(dataReader, "CerealsNBalanceStartNAbsKindId");

			fertiPlot.FertiPlotDescription.CanolaNBalanceStartNAbsKind = GetFertiDataSourceKind(dataReader, "CanolaNBalanceStartNAbsKindId");

			fertiPlot.FertiPlotDescription.PlotId = SqlQueryService.GetGuidFromDataReader(dataReader, "PlotId");

			fertiPlot.FertiPlotDescription.NextUndersownCropId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "NextUndersownCropId");

			fertiPlot.FertiPlotDescription.SoilAnalysisDataSourceKind = GetFertiDataSourceKind(dataReader, "SoilAnalysisDataSourceKindId");

			fertiPlot.FertiPlotDescription.NBalanceStartDevelopmentId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "NBalanceStartDevelopmentId");

			fertiPlot.FertiPlotDescription.PreviousPastureAgeGpId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PreviousPastureAgeGpId");

			fertiPlot.FertiPlotDescription.YieldUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "YieldUnitId");

			fertiPlot.FertiPlotDescription.DestructionModeId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "DestructionModeId");

			fertiPlot.FertiPlotDescription.SoilAnalysisId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "SoilAnalysisId");

			fertiPlot.FertiPlotDescription.PenultimatePastureAgeGpId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PenultimatePastureAgeGpId");

			fertiPlot.FertiPlotDescription.PreviousYieldUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PreviousYieldUnitId");

			fertiPlot.FertiPlotDescription.PenultimateYieldUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PenultimateYieldUnitId");

			fertiPlot.FertiPlotDescription.PenultimateResiduesId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "PenultimateResiduesId");

			fertiPlot.FertiPlotDescription.PreviousCropId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PreviousCropId");

			fertiPlot.FertiPlotDescription.PenultimateCropId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PenultimateCropId");

			fertiPlot.FertiPlotDescription.UndersownCropId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "UndersownCropId");

			fertiPlot.FertiPlotDescription.SoilDepth = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "SoilDepth");

			fertiPlot.FertiPlotDescription.LittleStoneContent = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "LittleStoneContent");

			fertiPlot.FertiPlotDescription.IsIrrigated = SqlQueryService.GetNullableBoolFromDataReader(dataReader, "IsIrrigated");

			fertiPlot.FertiPlotDescription.IsDrained = SqlQueryService.GetBoolFromDataReader(dataReader, "IsDrained");

			fertiPlot.FertiPlotDescription.IrrigationQuantity = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "IrrigationQuantity");

			fertiPlot.FertiPlotDescription.IrrigationConcentrationNO3 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "IrrigationConcentrationNO3");

			fertiPlot.FertiPlotDescription.IrrigationConcentrationP2O5 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "IrrigationConcentrationP2O5");

			fertiPlot.FertiPlotDescription.IsChecked = SqlQueryService.GetShortAsBoolFromDataReader(dataReader, "IsChecked");

			fertiPlot.FertiPlotDescription.UndersownCropSowingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "UndersownCropSowingDate");

			fertiPlot.FertiPlotDescription.UndersownCropDestructionDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "UndersownCropDestructionDate");

			fertiPlot.FertiPlotDescription.ObjectiveYield = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ObjectiveYield");

			fertiPlot.FertiPlotDescription.TheoricYield = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "TheoricYield");

			fertiPlot.FertiPlotDescription.HarvestingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "HarvestingDate");

			fertiPlot.FertiPlotDescription.NBalanceStartingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "NBalanceStartingDate");

			fertiPlot.FertiPlotDescription.HaulmStrippingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "HaulmStrippingDate");

			fertiPlot.FertiPlotDescription.NBalanceStartDensity = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "NBalanceStartDensity");

			fertiPlot.FertiPlotDescription.NAbsorbedCereals = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "NAbsorbedCereals");

			fertiPlot.FertiPlotDescription.NAbsorbedLin = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "NAbsorbedLin");

			fertiPlot.FertiPlotDescription.NAbsorbedCanola = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "NAbsorbedCanola");

			fertiPlot.FertiPlotDescription.CanolaFreshWeightBegWinter = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CanolaFreshWeightBegWinter");

			fertiPlot.FertiPlotDescription.CanolaFreshWeightEndWinter = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CanolaFreshWeightEndWinter");

			fertiPlot.FertiPlotDescription.PreviousYield = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousYield");

			fertiPlot.FertiPlotDescription.PenultimateYield = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PenultimateYield");

			fertiPlot.FertiPlotDescription.SowingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "SowingDate");

			fertiPlot.FertiPlotDescription.DestructionDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "DestructionDate");

			fertiPlot.FertiPlotDescription.PreviousDestructionDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "PreviousDestructionDate");

			fertiPlot.FertiPlotDescription.PenultimateDestructionDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "PenultimateDestructionDate");

			fertiPlot.FertiPlotDescription.MeadowDestrSince10Years = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "MeadowDestrSince10Years");

			fertiPlot.FertiPlotDescription.ClayContent = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ClayContent");

			fertiPlot.FertiPlotDescription.TotalCaCO3Content = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "TotalCaCO3Content");

			fertiPlot.FertiPlotDescription.OrganicMatter = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "OrganicMatter");

			fertiPlot.FertiPlotDescription.TotalCarbon = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "TotalCarbon");

			fertiPlot.FertiPlotDescription.CNRatio = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CNRatio");

			fertiPlot.FertiPlotDescription.IsWheatOnWheat = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "IsWheatOnWheat");

			fertiPlot.FertiPlotDescription.PenultimateIrrigationIntakes = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PenultimateIrrigationIntakes");
			fertiPlot.FertiPlotDescription.PreviousIrrigationIntakes = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousIrrigationIntakes");

			fertiPlot.FertiPlotDescription.NextUndersownCropSowingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "NextUndersownCropSowingDate");

			fertiPlot.FertiPlotDescription.EndingAbsorbDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "EndingAbsorbDate");

			fertiPlot.FertiPlotDescription.PreviousYieldResidues = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousYieldResidues");

			fertiPlot.FertiPlotDescription.PenultimateYieldResidues = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PenultimateYieldResidues");

			fertiPlot.FertiPlotDescription.PreviousRemainsAfterWinter = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousRemainsAfterWinter");

			fertiPlot.FertiPlotDescription.P2O5SoilContent = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "P2O5SoilContent");

			fertiPlot.FertiPlotDescription.K2OSoilContent = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "K2OSoilContent");

			fertiPlot.FertiPlotDescription.MgOSoilContent = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MgOSoilContent");

			fertiPlot.FertiPlotDescription.LivestockUnitDaysFarmingMode = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "LivestockUnitDaysFarmingMode");

			fertiPlot.FertiPlotDescription.LivestockUnitFarmingMode = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "LivestockUnitFarmingMode");

			fertiPlot.FertiPlotDescription.MeadowDaysFarmingMode = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MeadowDaysFarmingMode");

			fertiPlot.FertiPlotDescription.PreviousResiduesId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "PreviousResiduesId");

			fertiPlot.FertiPlotDescription.CEC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CEC");

			fertiPlot.FertiPlotDescription.H2OpH = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "H2OpH");

			fertiPlot.FertiPlotDescription.PrevNBalanceStartingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "PrevNBalanceStartingDate");

			fertiPlot.FertiPlotDescription.PreviousUndersownCropId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PreviousUndersownCropId");

			fertiPlot.FertiPlotDescription.PrevUndersownCropDestructDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "PrevUndersownCropDestructDate");

			fertiPlot.FertiPlotDescription.RaisingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "RaisingDate");

			fertiPlot.FertiPlotDescription.UsefulTank = SqlQueryService.GetNullableIntFromDataReader(dataReader, "UsefulTank");

			fertiPlot.FertiPlotDescription.FineSilt = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "FineSilt");

			fertiPlot.FertiPlotDescription.CoarseSilt = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CoarseSilt");

			fertiPlot.FertiPlotDescription.FineSand = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "FineSand");

			fertiPlot.FertiPlotDescription.CoarseSand = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CoarseSand");

			fertiPlot.FertiPlotDescription.SamplingDepth = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "SamplingDepth");

			fertiPlot.FertiPlotDescription.NextCropId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "NextCropId");

			fertiPlot.FertiPlotDescription.PostNextCropId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PostNextCropId");

			// The collection always gets three entries, one for each MeadowFarmingMode1Id..3Id
			// column paired with ObjectiveYieldDistribRate1..3, even when an id is NULL. The id is
			// set only when present, while the rate is copied as read, NULL included.
			fertiPlot.FertiPlotDescription.MeadowFarmingModes = new MeadowFarmingModeCollection();
			var d1 = new MeadowFarmingMode();
			var d2 = new MeadowFarmingMode();
			var d3 = new MeadowFarmingMode();
			Guid? farmingId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "MeadowFarmingMode1Id");
			if (farmingId.HasValue)
			{
				d1.MeadowFarmingModeId = farmingId.Value;
			}
			d1.MeadowFarmingModeYieldRate = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ObjectiveYieldDistribRate1");

			farmingId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "MeadowFarmingMode2Id");
			if (farmingId.HasValue)
			{
				d2.MeadowFarmingModeId = farmingId.Value;
			}
			d2.MeadowFarmingModeYieldRate = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ObjectiveYieldDistribRate2");

			farmingId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "MeadowFarmingMode3Id");
			if (farmingId.HasValue)
			{
				d3.MeadowFarmingModeId = farmingId.Value;
			}
			d3.MeadowFarmingModeYieldRate = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ObjectiveYieldDistribRate3");

			// Modes are added in the order 1, 2, 3. LoadFertiListData later sets their coefficient
			// ids by number, and UpdateMeadowFarmingModes tests the first entry.
			fertiPlot.FertiPlotDescription.MeadowFarmingModes.Add(d1);
			fertiPlot.FertiPlotDescription.MeadowFarmingModes.Add(d2);
			fertiPlot.FertiPlotDescription.MeadowFarmingModes.Add(d3);

			int? pluvioDataSourceKindId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "PluvioDataSourceKindId");
			// NULL gives PluvioDataSourceKind.None. Any other id is converted through EnumHelperPV
			// from its invariant-culture string.
			fertiPlot.FertiPlotDescription.FertiPlotPluvio.DataSourceKind = pluvioDataSourceKindId.HasValue ? EnumHelperPV.EnumValueOf<PluvioDataSourceKind>(pluvioDataSourceKindId.Value.ToString(CultureInfo.InvariantCulture)) : PluvioDataSourceKind.None;

			fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioAugust = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PluvioAugust");

			fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioSeptember = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PluvioSeptember");

			fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioOctober = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PluvioOctober");

			fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioNovember = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PluvioNovember");

			fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioDecember = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PluvioDecember");

			fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioJanuary = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PluvioJanuary");

			fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioFebruary = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PluvioFebruary");

			fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioMarch = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PluvioMarch");

			fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioApril = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PluvioApril");

			fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioMay = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PluvioMay");

			fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioJune = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PluvioJune");

			fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioJuly = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PluvioJuly");

			fertiPlot.FertiPlotDescription.FertiPlotPluvio.PluvioYear = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PluvioYear");

			fertiPlot.FertiPlotDescription.HasPreviousSulfurIntakes = SqlQueryService.GetSmallIntFromDataReader(dataReader, "HasPreviousSulfurIntakes");

			fertiPlot.FertiPlotDescription.PreviousHarvestingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "PreviousHarvestingDate");

			fertiPlot.FertiPlotDescription.UseMinValueDose = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "UseMinValueDose");

			fertiPlot.FertiPlotDescription.HasVegetableRotation = SqlQueryService.GetBoolFromDataReader(dataReader, "HasVegetableRotation");

			fertiPlot.FertiPlotDescription.IsFrostRivenPulseCropAssociated = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "IsFrostRivenPulseCropAsso");

			fertiPlot.FertiPlotDescription.ResidueYieldUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "ResidueYieldUnitId");

			fertiPlot.FertiPlotDescription.ResidueYield = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ResidueYield");

			fertiPlot.FertiPlotDescription.IsExportedGrapeStalks = SqlQueryService.GetBoolFromDataReader(dataReader, "IsExportedGrapeStalks");

			// Runs after every yield, content and depth field has been read, because the
			// conversions rewrite those values in place.
			ConvertQuantities(fertiPlot);

			// At this point the horizon values have not been loaded yet. ReadRemains rebuilds the
			// collection once LoadRemains reads them. In sync mode nothing is built, here or
			// later.
			ReadResiduAnalysisDatas(fertiPlot);

			// Replaces the placeholder OADDescription only when the row references an OAD.
			ReadOADDescription(dataReader, fertiPlot);
			// Runs in both modes; the two columns come from the FPDescription alias, which both
			// selects join.
			ReadFertiPlotDescription(dataReader, fertiPlot);
		}

		/// <summary>
		/// Turns a nullable int column into a FertiDataSourceKind. NULL gives None, and a value
		/// such as 2 is passed to EnumHelperPV.EnumValueOf as the string "2".
		/// </summary>
		private static FertiDataSourceKind GetFertiDataSourceKind(SqlDataReader dataReader, string columnName)
		{
			int? value = SqlQueryService.GetNullableIntFromDataReader(dataReader, columnName);
			if (value.HasValue)
			{
				return EnumHelperPV.EnumValueOf<FertiDataSourceKind>(value.Value.ToString(CultureInfo.InvariantCulture));
			}

			return FertiDataSourceKind.None;
		}

		/// <summary>
		/// Converts stored values in place to the values the description holds. It must run exactly
		/// once per read record, because a second run would divide or scale the same values again.
		/// </summary>
		private void ConvertQuantities(FertiPlot fertiPlot)
		{
			// Yields and soil contents are divided by the factor of their own unit column. A value
			// without a unit is kept as stored.
			fertiPlot.FertiPlotDescription.ObjectiveYield = ConvertQuantity(fertiPlot.FertiPlotDescription.ObjectiveYield, fertiPlot.FertiPlotDescription.YieldUnitId);
			fertiPlot.FertiPlotDescription.PreviousYield = ConvertQuantity(fertiPlot.FertiPlotDescription.PreviousYield, fertiPlot.FertiPlotDescription.PreviousYieldUnitId);
			fertiPlot.FertiPlotDescription.PenultimateYield = ConvertQuantity(fertiPlot.FertiPlotDescription.PenultimateYield, fertiPlot.FertiPlotDescription.PenultimateYieldUnitId);
			fertiPlot.FertiPlotDescription.P2O5SoilContent = ConvertQuantity(fertiPlot.FertiPlotDescription.P2O5SoilContent, fertiPlot.FertiPlotDescription.P2O5SoilContentUnitId);
			fertiPlot.FertiPlotDescription.K2OSoilContent = ConvertQuantity(fertiPlot.FertiPlotDescription.K2OSoilContent, fertiPlot.FertiPlotDescription.K2OSoilContentUnitId);
			fertiPlot.FertiPlotDescription.MgOSoilContent = ConvertQuantity(fertiPlot.FertiPlotDescription.MgOSoilContent, fertiPlot.FertiPlotDescription.MgOSoilContentUnitId);
			fertiPlot.FertiPlotDescription.ResidueYield = ConvertQuantity(fertiPlot.FertiPlotDescription.ResidueYield, fertiPlot.FertiPlotDescription.ResidueYieldUnitId);
			// TheoricYield is divided by 100: a stored 85 becomes 0.85.
			if (fertiPlot.FertiPlotDescription.TheoricYield != null)
			{
				fertiPlot.FertiPlotDescription.TheoricYield = fertiPlot.FertiPlotDescription.TheoricYield / 100;
			}
			// Dividing by 0.01 multiplies by 100: a stored depth of 0.3 becomes 30.
			if (fertiPlot.FertiPlotDescription.SoilDepth != null)
			{
				fertiPlot.FertiPlotDescription.SoilDepth = fertiPlot.FertiPlotDescription.SoilDepth / 0.01m;
			}
			if (fertiPlot.FertiPlotDescription.SamplingDepth != null)
			{
				fertiPlot.FertiPlotDescription.SamplingDepth = fertiPlot.FertiPlotDescription.SamplingDepth / 0.01m;
			}

			// Multiplying by 10000 and dividing by 1000 gives a net factor of 10: a stored 2.5
			// becomes 25.
			if (fertiPlot.FertiPlotDescription.PreviousYieldResidues != null)
			{
				fertiPlot.FertiPlotDescription.PreviousYieldResidues = fertiPlot.FertiPlotDescription.PreviousYieldResidues * 10000 / 1000;
			}
			if (fertiPlot.FertiPlotDescription.PenultimateYieldResidues != null)
			{
				fertiPlot.FertiPlotDescription.PenultimateYieldResidues = fertiPlot.FertiPlotDescription.PenultimateYieldResidues * 10000 / 1000;
			}
		}

		/// <summary>
		/// Returns the quantity divided by the unit's factor: 80 with a factor of 10 gives 8. A
		/// null quantity, or a null or empty unit id, returns the quantity unchanged. A unit id
		/// missing from _unitConversions throws KeyNotFoundException, and a factor of 0 throws
		/// DivideByZeroException.
		/// </summary>
		private decimal? ConvertQuantity(decimal? quantity, Guid? unitId)
		{
			if (quantity.HasValue && !unitId.IsNullOrEmpty())
			{
				return quantity / _unitConversions[unitId.Value];
			}
			return quantity;
		}

		/// <summary>
		/// Builds four horizon entries indexed 1 to 4 from the NO3 and NH4 inputs. Horizons 3 and 4
		/// have no NH4 column, so their NH4 is null. Each call replaces the previous collection.
		/// </summary>
		private void ReadResiduAnalysisDatas(FertiPlot fertiPlot)
		{
			if (_isSync)
			{
				return;
			}
			var frp = fertiPlot.FertiPlotDescription;
			var rads = new ResiduAnalysisDataCollection();
			rads.Add(new ResiduAnalysisData() { Index = 1, NO3 = fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon1, NH4 = fertiPlot.FertiPlotDescription.InputRemainsNH4Horizon1 });
			rads.Add(new ResiduAnalysisData() { Index = 2, NO3 = fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon2, NH4 = fertiPlot.FertiPlotDescription.InputRemainsNH4Horizon2 });
			rads.Add(new ResiduAnalysisData() { Index = 3, NO3 = fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon3, NH4 = null });
			rads.Add(new ResiduAnalysisData() { Index = 4, NO3 = fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon4, NH4 = null });
			frp.ResiduAnalysisDatas = rads;
		}

		/// <summary>
		/// Reads the previous mineral doses of one row. Each dose is stored as an int scaled by
		/// 10000, and only when its column is not NULL, so a NULL leaves the property as
		/// initialized.
		/// </summary>
		private static void ReadPreviousInputDescription(SqlDataReader dataReader, FertiPlot fertiPlot)
		{
			decimal? PreviousMineralIntakeDoseN = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousMineralIntakeDoseN");
			decimal? PreviousMineralIntakeDoseP = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousMineralIntakeDoseP");
			decimal? PreviousMineralIntakeDoseK = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousMineralIntakeDoseK");
			decimal? PreviousMineralIntakeDoseMg = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousMineralIntakeDoseMg");
			decimal? PreviousMineralIntakeDoseCa = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousMineralIntakeDoseCa");

			decimal? PenultimateMineralIntakeDoseP = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PenultimateMineralIntakeDoseP");
			decimal? PenultimateMineralIntakeDoseK = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PenultimateMineralIntakeDoseK");
			decimal? PenultimateMineralIntakeDoseMg = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PenultimateMineralIntakeDoseMg");
			decimal? PenultimateMineralIntakeDoseCa = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PenultimateMineralIntakeDoseCa");
			decimal? Minus3MineralIntakeDoseCa = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "Minus3MineralIntakeDoseCa");
			decimal? Minus4MineralIntakeDoseCa = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "Minus4MineralIntakeDoseCa");
			decimal? Minus5MineralIntakeDoseCa = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "Minus5MineralIntakeDoseCa");

			// The int cast truncates toward zero: 0.01234 becomes 123.4 and then 123. A scaled
			// value outside the int range makes the cast throw OverflowException.
			if (PreviousMineralIntakeDoseN != null)
			{
				fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseN = (int?)(PreviousMineralIntakeDoseN * 10000);
			}

			if (PreviousMineralIntakeDoseP != null)
			{
				fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseP = (int?)(PreviousMineralIntakeDoseP * 10000);
			}

			if (PreviousMineralIntakeDoseK != null)
			{
				fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseK = (int?)(PreviousMineralIntakeDoseK * 10000);
			}

			if (PreviousMineralIntakeDoseMg != null)
			{
				fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseMG = (int?)(PreviousMineralIntakeDoseMg * 10000);
			}

			if (PreviousMineralIntakeDoseCa != null)
			{
				fertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseCa = (int?)(PreviousMineralIntakeDoseCa * 10000);
			}

			if (PenultimateMineralIntakeDoseP != null)
			{
				fertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseP = (int?)(PenultimateMineralIntakeDoseP * 10000);
			}

			if (PenultimateMineralIntakeDoseK != null)
			{
				fertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseK = (int?)(PenultimateMineralIntakeDoseK * 10000);
			}

			if (PenultimateMineralIntakeDoseMg != null)
			{
				fertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseMG = (int?)(PenultimateMineralIntakeDoseMg * 10000);
			}

			if (PenultimateMineralIntakeDoseCa != null)
			{
				fertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseCa = (int?)(PenultimateMineralIntakeDoseCa * 10000);
			}

			if (Minus3MineralIntakeDoseCa != null)
			{
				fertiPlot.PreviousInputDescription.Minus3MineralIntakeDoseCa = (int?)(Minus3MineralIntakeDoseCa * 10000);
			}

			if (Minus4MineralIntakeDoseCa != null)
			{
				fertiPlot.PreviousInputDescription.Minus4MineralIntakeDoseCa = (int?)(Minus4MineralIntakeDoseCa * 10000);
			}

			if (Minus5MineralIntakeDoseCa != null)
			{
				fertiPlot.PreviousInputDescription.Minus5MineralIntakeDoseCa = (int?)(Minus5MineralIntakeDoseCa * 10000);
			}
		}

		/// <summary>
		/// Reads one PV.FertiPlotRemains row into its record. When the data source kind is None,
		/// nothing else is read, and the remains fields and ResiduAnalysisDatas keep their earlier
		/// values.
		/// </summary>
		private void ReadRemains(SqlDataReader dataReader, FertiPlot fertiPlot)
		{
			fertiPlot.FertiPlotDescription.RemainsDataSourceKind = GetFertiDataSourceKind(dataReader, "RemainsDataSourceKindId");
			if (fertiPlot.FertiPlotDescription.RemainsDataSourceKind != FertiDataSourceKind.None)
			{
				fertiPlot.FertiPlotDescription.FieldOctoberFebruaryPluvio = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "FieldOctoberFebruaryPluvio");

				fertiPlot.FertiPlotDescription.FieldOctoberAprilPluvio = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "FieldOctoberAprilPluvio");

				fertiPlot.FertiPlotDescription.PreviousMineralizedNitrogen = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousMineralizedNitrogen");

				fertiPlot.FertiPlotDescription.ResiduAnalysisDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "ResiduAnalysisDate");

				fertiPlot.FertiPlotDescription.EstimatedRemains = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "EstimatedRemains");

				fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon1 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "InputRemainsNO3Horizon1");

				fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon2 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "InputRemainsNO3Horizon2");

				fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon3 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "InputRemainsNO3Horizon3");

				fertiPlot.FertiPlotDescription.InputRemainsNO3Horizon4 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "InputRemainsNO3Horizon4");

				fertiPlot.FertiPlotDescription.InputRemainsNH4Horizon1 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "InputRemainsNH4Horizon1");

				fertiPlot.FertiPlotDescription.InputRemainsNH4Horizon2 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "InputRemainsNH4Horizon2");

				fertiPlot.FertiPlotDescription.RemainsBegWinter = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "RemainsBegWinter");

				fertiPlot.FertiPlotDescription.IsIrrigatedPrevious = SqlQueryService.GetBoolFromDataReader(dataReader, "IsIrrigatedPrevious");

				// Rebuilt here because the collection made in ReadFertiPlotData was built before
				// these horizon values were loaded.
				ReadResiduAnalysisDatas(fertiPlot);
			}
		}

		/// <summary>
		/// Creates a record with an empty description, rain data, previous inputs and an OAD
		/// description that has a fresh id. initResults adds the six element results, and
		/// isNewFertiPlot becomes their IsToBeInitialized flag.
		/// </summary>
		private static FertiPlot InitializeFertiPlot(Guid fertiPlotId, bool initResults, bool isNewFertiPlot)
		{
			var fertiPlot = new FertiPlot();
			fertiPlot.FertiPlotDescription = new FertiPlotDescription();
			fertiPlot.FertiPlotDescription.FertiPlotPluvio = new FertiPlotPluvio();
			fertiPlot.PreviousInputDescription = new PreviousInputDescription();
			fertiPlot.PreviousInputDescription.PreviousInputFertilizers = new PreviousInputFertilizerCollection(1);
			fertiPlot.Id = fertiPlotId;
			fertiPlot.OADDescription = new OADDescription();
			// This fresh OAD id remains only when the row has no OAD; otherwise ReadOADDescription
			// replaces the whole object.
			fertiPlot.OADDescription.Id = Guid.NewGuid();
			if (initResults)
			{
				InitFertiPlotResults(fertiPlot, isNewFertiPlot);
			}
			return fertiPlot;
		}

		/// <summary>
		/// Rebuilds the OAD description from the PV.FertiPlotOAD columns when the record references
		/// an OAD. Small-int flags read 1 as true, any other value as false, and NULL as null.
		/// </summary>
		private static void ReadOADDescription(SqlDataReader dataReader, FertiPlot fertiPlot)
		{
			Guid? oadId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "OADId");
			if (!oadId.HasValue)
			{
				return;
			}

			fertiPlot.OADDescription = new OADDescription();
			fertiPlot.OADDescription.Id = oadId.Value;
			fertiPlot.OADDescription.OADFertilizingId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "OADFertilizingId");
			fertiPlot.OADDescription.OADVarietyOutletId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "OADVarietyOutletId");
			fertiPlot.OADDescription.OADFarmstarVariety = SqlQueryService.GetNullableIntFromDataReader(dataReader, "OADFarmstarVarietyId");
			fertiPlot.OADDescription.OADCode = SqlQueryService.GetStringFromDataReader(dataReader, "OADCode");
			fertiPlot.OADDescription.OADSpaceBetweenRanks = SqlQueryService.GetNullableIntFromDataReader(dataReader, "OADSpaceBetweenRanks");
			// NULL becomes 0 before the cast, so both enums hold their zero value rather than
			// null.
			fertiPlot.OADDescription.OADFarmstarCropAssociatedId = (FarmstarCropAssociated)(SqlQueryService.GetNullableIntFromDataReader(dataReader, "OADFarmstarCropAssociatedId") ?? 0);
			fertiPlot.OADDescription.OADFarmstarRecoveryEstimateId = (FarmstarRecoveryEstimate)(SqlQueryService.GetNullableIntFromDataReader(dataReader, "OADFarmstarRecoveryEstimateId") ?? 0);
			fertiPlot.OADDescription.OADFertilizingWidth = SqlQueryService.GetNullableIntFromDataReader(dataReader, "OADFertilizingWidth");
            short? plowing = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "OADPlowing");
            if (plowing.HasValue)
            {
                fertiPlot.OADDescription.OADPlowing = plowing.Value == 1;
            }
            else
            {
                fertiPlot.OADDescription.OADPlowing = null;
            }

            short? isFarmstarEco = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "IsFarmstarEco");
            if (isFarmstarEco.HasValue)
            {
                fertiPlot.OADDescription.IsFarmstarEco = isFarmstarEco.Value == 1;
            }
            else
            {
                fertiPlot.OADDescription.IsFarmstarEco = null;
            }

            fertiPlot.OADDescription.OADSowingDensity = SqlQueryService.GetNullableIntFromDataReader(dataReader, "OADSowingDensity");
            short? modulationFile = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "OADModulationFile");
            if (modulationFile.HasValue)
            {
                fertiPlot.OADDescription.OADModulationFile = modulationFile.Value == 1;
            }
            else
            {
                fertiPlot.OADDescription.OADModulationFile = null;
            }

            int? abelioOption = SqlQueryService.GetNullableIntFromDataReader(dataReader, "OADAbelioOption");
            if (abelioOption.HasValue)
            {
                // The value is cast straight to AbelioOptions, so any stored number is kept even
                // if it matches no member.
                fertiPlot.OADDescription.OADAbelioOption = (AbelioOptions)abelioOption.Value;
            }
            else
            {
                fertiPlot.OADDescription.OADAbelioOption = null;
            }

            fertiPlot.OADDescription.OADOrganicInputFrequencyNResult = SqlQueryService.GetNullableIntFromDataReader(dataReader, "OADOrganicInputFrequencyNResult");

            int? OADCommandKindId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "OADCommandKindId");
            if (OADCommandKindId.HasValue)
            {
                fertiPlot.OADDescription.OADCommandKindId = OADCommandKindId.Value;
            }
            else
            {
                fertiPlot.OADDescription.OADCommandKindId = null;
            }
        }

		/// <summary>
		/// Reads the two PV.FertiPlotDescription columns. A NULL ComputeToolUse, including the case
		/// where the LEFT JOIN found no description row, becomes false.
		/// </summary>
		private static void ReadFertiPlotDescription(SqlDataReader dataReader, FertiPlot fertiPlot)
		{
			fertiPlot.FertiPlotDescription.ComputeToolUse = SqlQueryService.GetNullableBoolFromDataReader(dataReader, "ComputeToolUse") ?? false;
			fertiPlot.FertiPlotDescription.FertiPlotsGroup = SqlQueryService.GetStringFromDataReader(dataReader, "FertiPlotsGroup");
		}

		/// <summary>
		/// Returns true when the record must be left out. Each non-empty list in the filter must
		/// contain the record's value; a null or empty list does not filter.
		/// </summary>
		private bool Filter(FertiPlot fertiPlot)
		{
			if (!_filter.CropIds.IsNullOrEmpty())
			{
				// A null crop, variety or OAD fertilizing id is compared as Guid.Empty, so a
				// non-empty list drops that record unless the list contains Guid.Empty.
				if (!_filter.CropIds.Contains(fertiPlot.FertiPlotDescription.CropId ?? Guid.Empty))
				{
					return true;
				}
			}
			if (!_filter.VarietyIds.IsNullOrEmpty())
			{
				if (!_filter.VarietyIds.Contains(fertiPlot.FertiPlotDescription.VarietyId ?? Guid.Empty))
				{
					return true;
				}
			}
			// City ids are compared as strings with the Guid.ToString() form set in
			// ReadFertiPlotData. A record without a city has a null city id and is dropped by a
			// non-empty list.
			if (!_filter.CityIds.IsNullOrEmpty() && !_filter.CityIds.Contains(fertiPlot.FertiPlotDescription.CityId))
			{
				return true;
			}

			if (!_filter.OADFertilizingIds.IsNullOrEmpty())
			{
				if (!_filter.OADFertilizingIds.Contains(fertiPlot.OADDescription.OADFertilizingId ?? Guid.Empty))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Loads the performed actions, with their method and fertilizings, for all loaded plots in
		/// one call, and attaches each action to the records of the plots it touches.
		/// </summary>
		private void LoadActions()
		{
			if (!_filter.FertiPlotInfoLevels.HasFlag(FertiPlotInfoLevels.Actions))
			{
				return;
			}

			// Chargement des fertilisations pour les fertiPlot
			var actionFilter = new ActionFilter();
			actionFilter.DefaultFilterSettings = _filter.DefaultFilterSettings;
			actionFilter.FilterInfoLevels = FilterInfoLevels.Standard;
			// Actions are selected by plot id, not by fertilization record id, with
			// LoadOnlyVisibleActions set to false.
			actionFilter.PlotIds = _fertiPlots.PlotIds.ToList();
			actionFilter.ActionFilterSettings = new ActionFilterSettings { ActionStatuses = ActionStatuses.Performed };
			actionFilter.LoadOnlyVisibleActions = false;

			// Errors are written straight into the shared BusinessResult, which is checked before
			// any record is changed.
			var actions = new ActionDalService().LoadActionsWithDependencies(null, LoadingLevel.StandardLoading, ActionInfoLevels.Method | ActionInfoLevels.Fertilizings, actionFilter, _connect, _businessResult);
			if (!_businessResult.IsSuccess)
			{
				return;
			}

			// Every record first gets an empty collection, so a record without actions ends up
			// with an empty collection.
			foreach (var fertiPlot in _fertiPlots.Content)
			{
				fertiPlot.Actions = new ActionCollection();
			}
			// An action spanning several plots is added to the record of each of them. Plots with
			// no loaded record, where GetByPlotId returns null, are skipped.
			foreach (var action in actions)
			{
				foreach (ActionPlot actionPlot in action.ActionPlots)
				{
					FertiPlot fertiPlot = _fertiPlots.GetByPlotId(actionPlot.PlotId);
					if (fertiPlot != null)
					{
						fertiPlot.Actions.Add(action);
					}
				}
			}
		}

		/// <summary>
		/// Attaches plot specifications to the loaded records that have a plot id.
		/// </summary>
		private void LoadPlotSpecification()
		{
			// Records without a description or with an empty plot id are left out. If none are
			// left, no query runs.
			FertiPlotCollection fertiPlots = new FertiPlotCollection(_fertiPlots.Content.Where(item => item.FertiPlotDescription != null && !item.FertiPlotDescription.PlotId.IsNullOrEmpty()));
			if (!fertiPlots.Any())
			{
				return;
			}

			// The ids sent come from every loaded record, but only the records selected above that
			// have a key in the result receive specifications. The others keep their current
			// value.
			var brPlotSpecification = SpecificationDalService.LoadPlotSpecifications(new HashSet<Guid>(_fertiPlots.PlotIds), _connect);

			_businessResult.Merge(brPlotSpecification);
			if (_businessResult.IsSuccess && brPlotSpecification.Value != null && brPlotSpecification.Value.Count > 0)
			{
				foreach (FertiPlot fertiPlot in fertiPlots.Where(fp => brPlotSpecification.Value.ContainsKey(fp.FertiPlotDescription.PlotId)))
				{
					fertiPlot.PlotSpecifications = brPlotSpecification.Value[fertiPlot.FertiPlotDescription.PlotId].ToList();
				}
			}
		}

		/// <summary>
		/// Charge les variables de type FertiListData associes aux parcelles charges
		/// </summary>
		private void LoadFertiListData()
		{
			// Chargement des donnes associes
			string query = @"SELECT 
FertiPlotId, 
FertiListDataKindId,
FertiListDataId
FROM PV.FertiPlot_FertiListData
WHERE PV.FertiPlot_FertiListData.FertiPlotId IN (SELECT Id FROM @FertiPlotIds)
AND PV.FertiPlot_FertiListData.DomainId = @DomainId
";

			// Each row gives a list kind and a value id for one record. The value is written to
			// the description property named after the kind; a kind without a matching public
			// writable property is skipped silently.
			using (var cmd = (SqlCommand)_connect.CreateSqlCommand(query))
			{
				cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				// The ids come from _fertiPlots, so each row maps back to a loaded record through
				// _fertiPlots.Get.
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotIds", _fertiPlots.Ids.ToList()));

				using (SqlDataReader dataReader = cmd.ExecuteReader())
				{
					while (dataReader.Read())
					{
						var fertiPlotId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertiPlotId");
						var fertiPlot = _fertiPlots.Get(fertiPlotId);
						var fertiListDataKindId = SqlQueryService.GetIntFromDataReader(dataReader, "FertiListDataKindId");
						Guid fertiListDataId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertiListDataId");
						// The property name is the enum member's name followed by "Id", so a kind
						// named X is written to XId. A number with no enum member turns into its
						// digits, so 99 would look for "99Id".
						var kind = ((FertiListDataKind)fertiListDataKindId).ToString();
						string kindId = kind + "Id";
                        // The three meadow coefficient kinds have no description property. The
                        // digit in the name selects the meadow farming mode instead:
                        // MeadowFarmingModeAppCoeffUse2Id sets the coefficient id of mode 2.
                        if (kindId == "MeadowFarmingModeAppCoeffUse1Id" || kindId == "MeadowFarmingModeAppCoeffUse2Id" || kindId == "MeadowFarmingModeAppCoeffUse3Id")
						{
                            // The regex, with a 100 ms timeout, takes the first run of digits.
                            // Each of the three names tested above contains exactly one digit, so
                            // the parse yields 1, 2 or 3.
                            int meadowFarmingModeNumber = int.Parse(Regex.Match(kindId, @"\d+", RegexOptions.None, TimeSpan.FromMilliseconds(100)).Value);
                            FertilizingRule.GetMeadowFarmingMode(fertiPlot.FertiPlotDescription.MeadowFarmingModes, meadowFarmingModeNumber).MeadowFarmingModeAppCoeffUseId = fertiListDataId;
						}
						else
						{
                            // Looks up a public instance property by the built name and sets it
                            // only when it exists and is writable; otherwise the row has no
                            // effect.
                            var property = fertiPlot.FertiPlotDescription.GetType().GetProperty(kindId, BindingFlags.Public | BindingFlags.Instance);
							if (null != property && property.CanWrite)
							{
                                property.SetValue(fertiPlot.FertiPlotDescription, fertiListDataId, null);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// For each record whose first meadow mode has a coefficient id, FertiRuleService completes
		/// the meadow modes; every other record has its collection set to null. The loop stops at
		/// the first failure, and later records are left unprocessed.
		/// </summary>
		private void UpdateMeadowFarmingModes()
		{
			foreach (var fertiPlot in _fertiPlots.Content)
			{
				// Only the first of the three modes decides. A coefficient on mode 2 or 3 alone
				// does not keep the collection.
				if (fertiPlot.FertiPlotDescription.MeadowFarmingModes.FirstOrDefault()?.MeadowFarmingModeAppCoeffUseId != null)
				{
					var br = FertiRuleService.InitializeMeadowFarmingModes(fertiPlot);
					_businessResult.Merge(br);
					if (!_businessResult.IsSuccess)
					{
						return;
					}
				}
				else
				{
					fertiPlot.FertiPlotDescription.MeadowFarmingModes = null;
				}
			}
		}

		/// <summary>
		/// Reads the previous organic fertilizers of all loaded records and appends them to each
		/// record's PreviousInputFertilizers.
		/// </summary>
		private void LoadPreviousOrganicInput()
		{
			// Doses are scaled in SQL as value * 10000 / PV.Unit.Conversion of the supply's unit:
			// a dose of 0.003 with a conversion of 1 reads as 30. Units may belong to the Lanlavik
			// domain or to the current one. Sorting by record, FertilizerOrder and FertilizerId
			// keeps each record's fertilizers in that order as they are appended.
			string query = @"
SELECT  PV.FertiPlot_Fertilizer.FertilizerId AS FertilizerId
        , PV.FertiPlot_Fertilizer.FertiPlotId AS FertiPlotId
        , PV.FertiPlot_Fertilizer.NumberOfYearsOfOrgaIntakesId AS NumberOfYearsOfOrgaIntakesId
        , PV.FertiPlot_Fertilizer.BRETOrganicIntakeFreqId AS BRETOrganicIntakeFreqId
        , PV.FertiPlot_Fertilizer.GBRETOrganicIntakeFreqId AS GBRETOrganicIntakeFreqId
        , PV.FertiPlot_Fertilizer.GBRETGCOrganicIntakeFreq AS GBRETGCOrganicIntakeFreq
        , PV.FertiPlot_Fertilizer.PreviousDose * 10000 / PV.Unit.Conversion AS PreviousDose
        , PV.FertiPlot_Fertilizer.PenultimateDose * 10000 / PV.Unit.Conversion AS PenultimateDose
        , PV.FertiPlot_Fertilizer.AntePenultimateDose * 10000 / PV.Unit.Conversion AS AntePenultimateDose
        , PV.FertiPlot_Fertilizer.PreviousInputFertilizerId AS PreviousInputFertilizerId
        , PV.FertiPlot_Fertilizer.PreviousDoseInjected AS PreviousDoseInjected
        , PV.FertiPlot_Fertilizer.PreviousIntakeDate AS PreviousIntakeDate
        , PV.FertiPlot_Fertilizer.FertilizerOrder AS FertilizerOrder
        , PV.FertiPlot_Fertilizer.PreviousOrganicSupplyNumber AS PreviousOrganicSupplyNumber       
        , PV.FertiPlot_Fertilizer.PenultimateOrganicSupplyNumber AS PenultimateOrganicSupplyNumber    
        , PV.FertiPlot_Fertilizer.AntePenultimateOrganicSupplyNu AS AntePenultimateOrganicSupplyNumber
        , PV.FertiPlot_Fertilizer.Minus3Dose * 10000 / PV.Unit.Conversion AS Minus3Dose
        , PV.FertiPlot_Fertilizer.Minus4Dose * 10000 / PV.Unit.Conversion AS Minus4Dose
        , PV.FertiPlot_Fertilizer.Minus5Dose * 10000 / PV.Unit.Conversion AS Minus5Dose
FROM PV.FertiPlot_Fertilizer
    INNER JOIN PV.Supply ON (PV.FertiPlot_Fertilizer.FertilizerId = PV.Supply.Id AND PV.Supply.DomainId = @DomainId)
    INNER JOIN PV.Unit ON (PV.Supply.UnitId = PV.Unit.Id AND PV.Unit.DomainId IN (@LanlavikDomainId, @DomainId))
WHERE PV.FertiPlot_Fertilizer.FertiPlotId IN (SELECT Id FROM @FertiPlotIds)
    AND PV.FertiPlot_Fertilizer.DomainId = @DomainId
ORDER BY PV.FertiPlot_Fertilizer.FertiPlotId, PV.FertiPlot_Fertilizer.FertilizerOrder, PV.FertiPlot_Fertilizer.FertilizerId;";

			using (var cmd = (SqlCommand)_connect.CreateSqlCommand(query))
			{
				cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				// Second domain parameter, used by the unit join so that units of either domain
				// match.
				cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotIds", _fertiPlots.Ids.ToList()));

				using (SqlDataReader dataReader = cmd.ExecuteReader())
				{
					while (dataReader.Read())
					{
						Guid fertiPlotId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertiPlotId");
						// The query asks only for loaded ids, so each row maps to a record already
						// in _fertiPlots.
						FertiPlot fertiPlot = _fertiPlots.Get(fertiPlotId);
						var previousInputFertilizer = new PreviousInputFertilizer();
						previousInputFertilizer.FertilizerId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertilizerId");
						previousInputFertilizer.NumberOfYearsOfOrgaIntakesId = SqlQueryService.GetGuidFromDataReader(dataReader, "NumberOfYearsOfOrgaIntakesId");
						previousInputFertilizer.BRETOrganicIntakeFreqId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "BRETOrganicIntakeFreqId");
						previousInputFertilizer.GBRETOrganicIntakeFreqId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "GBRETOrganicIntakeFreqId");
						previousInputFertilizer.GBRETGCOrganicIntakeFreq = SqlQueryService.GetNullableIntFromDataReader(dataReader, "GBRETGCOrganicIntakeFreq");
						previousInputFertilizer.PreviousDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousDose");
						previousInputFertilizer.PenultimateDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PenultimateDose");
						previousInputFertilizer.AntePenultimateDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "AntePenultimateDose");
						previousInputFertilizer.PreviousInputFertilizerId = SqlQueryService.GetGuidFromDataReader(dataReader, "PreviousInputFertilizerId");
						previousInputFertilizer.PreviousDoseInjected = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "PreviousDoseInjected");
						previousInputFertilizer.PreviousIntakeDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "PreviousIntakeDate");
						previousInputFertilizer.FertilizerOrder = SqlQueryService.GetIntFromDataReader(dataReader, "FertilizerOrder");
						previousInputFertilizer.PreviousOrganicSupplyNumber = SqlQueryService.GetNullableIntFromDataReader(dataReader, "PreviousOrganicSupplyNumber");
						previousInputFertilizer.PenultimateOrganicSupplyNumber = SqlQueryService.GetNullableIntFromDataReader(dataReader, "PenultimateOrganicSupplyNumber");
						previousInputFertilizer.AntePenultimateOrganicSupplyNumber = SqlQueryService.GetNullableIntFromDataReader(dataReader, "AntePenultimateOrganicSupplyNumber");
						previousInputFertilizer.Minus3Dose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "Minus3Dose");
						previousInputFertilizer.Minus4Dose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "Minus4Dose");
						previousInputFertilizer.Minus5Dose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "Minus5Dose");
						fertiPlot.PreviousInputDescription.PreviousInputFertilizers.Add(previousInputFertilizer);
					}
				}
			}
		}

		/// <summary>
		/// Cette mthode permet de charger les lments de domaine PreviousInputDescription partir de la source de donnes
		/// </summary>
		private void LoadPreviousInputDescription()
		{
			// Each row is passed to ReadPreviousInputDescription for its record. Records without a
			// row keep what InitializeFertiPlot set.
			string query = @"
SELECT
   FertiPlotId,
   PreviousMineralIntakeDoseN,
   PreviousMineralIntakeDoseP,
   PenultimateMineralIntakeDoseP,
   PreviousMineralIntakeDoseK,
   PenultimateMineralIntakeDoseK,   
   PreviousMineralIntakeDoseMg,
   PenultimateMineralIntakeDoseMg,  
   PreviousMineralIntakeDoseCa,
   PenultimateMineralIntakeDoseCa,
   Minus3MineralIntakeDoseCa,
   Minus4MineralIntakeDoseCa,
   Minus5MineralIntakeDoseCa
FROM PV.FertiPlotPreviousInputDescription
WHERE FertiPlotId IN (SELECT Id FROM @FertiPlotIds)
    AND DomainId = @DomainId;";

			using (var cmd = (SqlCommand)_connect.CreateSqlCommand(query))
			{
				cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotIds", _fertiPlots.Ids.ToList()));

				using (SqlDataReader dataReader = cmd.ExecuteReader())
				{
					while (dataReader.Read())
					{
						Guid fertiPlotId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertiPlotId");
						FertiPlot fertiPlot = _fertiPlots.Get(fertiPlotId);
						ReadPreviousInputDescription(dataReader, fertiPlot);
					}
				}
			}
		}

		/// <summary>
		/// Cette mthode permet de charger les lments de domaine Remains partir de la source de donnes
		/// </summary>
		private void LoadRemains()
		{
			// Reads the remains columns of every loaded record. ReadRemains decides from
			// RemainsDataSourceKindId whether the other columns are used.
			string query = @"
SELECT
    FertiPlotId
    ,RemainsDataSourceKindId
    ,FieldOctoberFebruaryPluvio
    ,FieldOctoberAprilPluvio
    ,PreviousMineralizedNitrogen
    ,ResiduAnalysisDate
    ,EstimatedRemains
    ,InputRemainsNO3Horizon1
    ,InputRemainsNO3Horizon2
    ,InputRemainsNO3Horizon3
    ,InputRemainsNO3Horizon4
    ,InputRemainsNH4Horizon1
    ,InputRemainsNH4Horizon2
    ,RemainsBegWinter
    ,IsIrrigatedPrevious
FROM PV.FertiPlotRemains
WHERE FertiPlotId IN (SELECT Id FROM @FertiPlotIds)
    AND DomainId = @DomainId;";

			using (var cmd = (SqlCommand)_connect.CreateSqlCommand(query))
			{
				cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotIds", _fertiPlots.Ids.ToList()));

				using (SqlDataReader dataReader = cmd.ExecuteReader())
				{
					while (dataReader.Read())
					{
						Guid fertiPlotId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertiPlotId");
						FertiPlot fertiPlot = _fertiPlots.Get(fertiPlotId);
						// A record without a remains row keeps the ResiduAnalysisDatas built in
						// ReadFertiPlotData.
						ReadRemains(dataReader, fertiPlot);
					}
				}
			}
		}

		private void LoadResults()
		{
			// on utilise un CTE pour chercher  la colonne 'mainformula'
			string query = @"
;WITH CTE (FertiPlotId, FertiMethodId, MainFormulaCode, MethodCode, FertiElement, DomainId)
AS
(
	SELECT 
	PV.FertiPlot_FertiMethod.FertiPlotId
	,PV.FertiPlot_FertiMethod.FertiMethodId
	,PV.FertiMethod.MainFormulaCode
	,PV.FertiMethod.Code
	,PV.FertiMethod.FertiElementId
	,PV.FertiPlot_FertiMethod.DomainId
	FROM PV.FertiPlot_FertiMethod 
	JOIN PV.FertiMethod ON PV.FertiMethod.Id = PV.FertiPlot_FertiMethod.FertiMethodId
	WHERE PV.FertiPlot_FertiMethod.FertiPlotId IN (SELECT Id FROM @FertiPlotIds)
    AND PV.FertiPlot_FertiMethod.DomainId = @DomainId
)
SELECT   
    PV.FertiPlotResult.FertiPlotId,
    PV.FertiPlotResult.FertiElementId,
    PV.FertiPlotResult.DoseAfterIntake,
    PV.FertiPlotResult.OrganicIntakeDose,
    PV.FertiPlotResult.MineralIntakeDose,
    PV.FertiPlotResult.DoseBeforeIntake,
    PV.FertiPlotResult.MeadowDestrEffect,
    PV.FertiPlotResult.PreviousMineralisation,
    PV.FertiPlotResult.UndersownCropEffect,
    PV.FertiPlotResult.RemainsAfterWinter,
    PV.FertiPlotResult.HumusMineralisation,
    PV.FertiPlotResult.IrrigationIntakes,
    PV.FertiPlotResult.CropNeeds,
    PV.FertiPlotResult.CropFixedNeeds,
    PV.FertiPlotResult.NBalanceStartNAbsorbed,
    PV.FertiPlotResult.RemainsAfterHarvest,
    PV.FertiPlotResult.ReportPrec,
    PV.FertiPlotResult.UseApparentCoeff,
    PV.FertiPlotResult.PulseCropEffect,
    PV.FertiPlotResult.PastureIntake,
    PV.FertiPlotResult.CropMajorFertiContent,
    PV.FertiPlotResult.MainOffset,
    PV.FertiPlotResult.EMC,
    PV.FertiPlotResult.PreviousResiduesOffset,
    PV.FertiPlotResult.TotalDose,
    PV.FertiPlotResult.MinTotalDose,
    PV.FertiPlotResult.MaxTotalDose,
    PV.FertiPlotResult.PreviousPostponement,
    PV.FertiPlotResult.CropRequirement,
    PV.FertiPlotResult.YearsWithoutP2O5Intake,
    PV.FertiPlotResult.LessThanReinfTreshContentEMC,
    PV.FertiPlotResult.BetwReinfAndImpassMinus10EMC,
    PV.FertiPlotResult.BetwImpassMinus10AndImpassEMC,
    PV.FertiPlotResult.BetwImpassAndImpassAnd10EMC,
    PV.FertiPlotResult.BetwImpassAnd10And2xImpassEMC,
    PV.FertiPlotResult.Betw2xImpassAnd3xImpassEMC,
    PV.FertiPlotResult.GreaterMaxSoilContentEMC,
    PV.FertiPlotResult.Greater3xImpassEMC,
    PV.FertiPlotResult.NullEMC,
    PV.FertiPlotResult.YearsWithoutK2OIntake,
    PV.FertiPlotResult.NeedsCoeff,
    PV.FertiPlotResult.InclusiveDoseBeforeIntakeCrop,
    PV.FertiPlotResult.NeedsKindCode,
    PV.FertiPlotResult.MeadowIncDoseBeforeIntake,
    PV.FertiPlotResult.MeadowInclusiveDoseCoeff,
    PV.FertiPlotResult.PrevOrgMatterIntakeEffect,
    PV.FertiPlotResult.MeadowNExported,
    PV.FertiPlotResult.TheoricDoseBeforeIntake,
    PV.FertiPlotResult.SoilSupplies,    
    PV.FertiPlotResult.FrostRivenPulseCropAssociated,
    PV.FertiPlotResult.AutumnNIntakeAfterNBalStart,
    PV.FertiPlotResult.ReinforcementTreshContentReq1,
    PV.FertiPlotResult.ReinforcementTreshContentReq2,
    PV.FertiPlotResult.SkipThresholdRequirement1,
    PV.FertiPlotResult.SkipThresholdRequirement2,
    PV.FertiPlotResult.IsCropNeedsKindFixed,
    PV.FertiPlotResult.ReinforcementTreshContent,
    PV.FertiPlotResult.CropSkipThresoldContent,
    PV.FertiPlotResult.RecommendedDose,
    PV.FertiPlotResult.LimingKind,
    PV.FertiPlotResult.IsInclusiveDoseModified,
    CTE.FertiMethodId,
    CTE.MainFormulaCode,
    CTE.MethodCode
FROM PV.FertiPlotResult
LEFT OUTER JOIN CTE ON CTE.FertiPlotId = PV.FertiPlotResult.FertiPlotId AND CTE.FertiElement = PV.FertiPlotResult.FertiElementId AND CTE.DomainId = PV.FertiPlotResult.DomainId
WHERE PV.FertiPlotResult.DomainId = @DomainId
AND PV.FertiPlotResult.FertiPlotId IN (SELECT Id FROM @FertiPlotIds)";

			// The CTE pairs each record and element with its method. The LEFT OUTER JOIN keeps
			// result rows that have no method, and for them FertiMethodId, MainFormulaCode and
			// MethodCode come back NULL. Each row is one element result of one record.
			using (var cmd = (SqlCommand)_connect.CreateSqlCommand(query))
			{
				cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotIds", _fertiPlots.Ids.ToList()));

				using (SqlDataReader dataReader = cmd.ExecuteReader())
				{
					while (dataReader.Read())
					{
						Guid fertiPlotId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertiPlotId");
						// ReadFertiPlotResults decides from FertiElementId which element result
						// the row fills.
						FertiPlot fertiPlot = _fertiPlots.Get(fertiPlotId);
						ReadFertiPlotResults(dataReader, fertiPlot);
					}
				}
			}
		}

		/// <summary>
		/// FertiElementId is read as FertiElements flags, and each set flag fills its own result
		/// from the same row, so an id that combines flags fills several results with the same
		/// column values. Each result read replaces its placeholder; elements without a row keep
		/// the placeholder.
		/// </summary>
		private static void ReadFertiPlotResults(SqlDataReader dataReader, FertiPlot fertiPlot)
		{
			var fertiElements = EnumHelperPV.EnumValueOf<FertiElements>(SqlQueryService.GetIntFromDataReader(dataReader, "FertiElementId").ToString(CultureInfo.InvariantCulture));
			if ((fertiElements & FertiElements.N) == FertiElements.N)
			{
				ReadFertiPlotNResult(dataReader, fertiPlot);
			}
			if ((fertiElements & FertiElements.P) == FertiElements.P)
			{
				ReadFertiPlotPResult(dataReader, fertiPlot);
			}
			if ((fertiElements & FertiElements.K) == FertiElements.K)
			{
				ReadFertiPlotKResult(dataReader, fertiPlot);
			}
			if ((fertiElements & FertiElements.S) == FertiElements.S)
			{
				ReadFertiPlotSResult(dataReader, fertiPlot);
			}
			if ((fertiElements & FertiElements.Mg) == FertiElements.Mg)
			{
				ReadFertiPlotMgResult(dataReader, fertiPlot);
			}
			if ((fertiElements & FertiElements.CaO) == FertiElements.CaO)
			{
				ReadFertiPlotCaOResult(dataReader, fertiPlot);
			}
		}

		/// <summary>
		/// Creates each of the six results only when it is still null, so existing results are
		/// kept. All created results share isNewFertiPlot as their IsToBeInitialized value.
		/// </summary>
		private static void InitFertiPlotResults(FertiPlot fertiPlot, bool isNewFertiPlot)
		{
			if (fertiPlot.FertiPlotDescription.FertiPlotNResult == null)
			{
				fertiPlot.FertiPlotDescription.FertiPlotNResult = new FertiPlotNResult { IsToBeInitialized = isNewFertiPlot };
			}
			if (fertiPlot.FertiPlotDescription.FertiPlotPResult == null)
			{
				fertiPlot.FertiPlotDescription.FertiPlotPResult = new FertiPlotPResult { IsToBeInitialized = isNewFertiPlot };
			}
			if (fertiPlot.FertiPlotDescription.FertiPlotKResult == null)
			{
				fertiPlot.FertiPlotDescription.FertiPlotKResult = new FertiPlotKResult { IsToBeInitialized = isNewFertiPlot };
			}
			if (fertiPlot.FertiPlotDescription.FertiPlotMGResult == null)
			{
				fertiPlot.FertiPlotDescription.FertiPlotMGResult = new FertiPlotMGResult { IsToBeInitialized = isNewFertiPlot };
			}
			if (fertiPlot.FertiPlotDescription.FertiPlotSResult == null)
			{
				fertiPlot.FertiPlotDescription.FertiPlotSResult = new FertiPlotSResult { IsToBeInitialized = isNewFertiPlot };
			}
			if (fertiPlot.FertiPlotDescription.FertiPlotCaOResult == null)
			{
				fertiPlot.FertiPlotDescription.FertiPlotCaOResult = new FertiPlotCaOResult { IsToBeInitialized = isNewFertiPlot };
			}
		}

		private static void ReadFertiPlotNResult(SqlDataReader dataReader, FertiPlot fertiPlot)
		{
			// A new object replaces the placeholder, and IsToBeInitialized is not set on it here.
			fertiPlot.FertiPlotDescription.FertiPlotNResult = new FertiPlotNResult();

			fertiPlot.FertiPlotDescription.FertiPlotNResult.DoseAfterIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "DoseAfterIntake");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.OrganicIntakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "OrganicIntakeDose");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.MineralIntakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MineralIntakeDose");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.DoseBeforeIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "DoseBeforeIntake");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.MeadowDestrEffect = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MeadowDestrEffect");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.PreviousMineralisation = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousMineralisation");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.UndersownCropEffectContent = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "UndersownCropEffect");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.RemainsAfterWinter = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "RemainsAfterWinter");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.HumusMineralisation = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "HumusMineralisation");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.IrrigationIntakes = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "IrrigationIntakes");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.AppCoeffUse = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "UseApparentCoeff");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.CropNeeds = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CropNeeds");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.NBalanceStartNAbsorbed = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "NBalanceStartNAbsorbed");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.RemainsAfterHarvest = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "RemainsAfterHarvest");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.InclusiveDoseBeforeIntakeCrop = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "InclusiveDoseBeforeIntakeCrop");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.PastureIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PastureIntake");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.PulseCropEffect = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PulseCropEffect");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "NeedsCoeff");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsKindCode = SqlQueryService.GetStringFromDataReader(dataReader, "NeedsKindCode");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.MeadowInclusiveDoseBeforeIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MeadowIncDoseBeforeIntake");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.MeadowInclusiveDoseCoeff = SqlQueryService.GetNullableIntFromDataReader(dataReader, "MeadowInclusiveDoseCoeff");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.PrevOrgMatterIntakeEffect = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PrevOrgMatterIntakeEffect");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.MeadowNExported = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MeadowNExported");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.TheoricDoseBeforeIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "TheoricDoseBeforeIntake");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.FrostRivenPulseCropAssociated = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "FrostRivenPulseCropAssociated");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.AutumnNIntakeAfterNBalanceStartContent = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "AutumnNIntakeAfterNBalStart");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.SoilSupplies = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "SoilSupplies");

			fertiPlot.FertiPlotDescription.FertiPlotNResult.IsInclusiveDoseModified = SqlQueryService.GetBoolFromDataReader(dataReader, "IsInclusiveDoseModified");
			fertiPlot.FertiPlotDescription.FertiPlotNResult.FertiMethodId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertiMethodId");
			fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode = SqlQueryService.GetStringFromDataReader(dataReader, "MainFormulaCode");
			fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode = SqlQueryService.GetStringFromDataReader(dataReader, "MethodCode");
			// A missing or unsupported N main formula marks the record only when ReadFertiPlot set
			// no crop-related cause, so those earlier causes take precedence.
			if (fertiPlot.FertiPlotDescription.UnknownMethodCause == UnknownMethodCause.None)
			{
				if (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode.IsNullOrEmpty() || !FertiMethodRule.IsAvailableNMainFormula(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode))
				{
					fertiPlot.FertiPlotDescription.UnknownMethodCause = UnknownMethodCause.MainFormulaCodeNotFound;
				}
			}

			// Records using the meadow formula F_X_CAUPrairie always end up with a collection.
			// UpdateMeadowFarmingModes may have set it to null before LoadResults ran, and an
			// empty one is put back here.
			if (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie)
			{
				if (fertiPlot.FertiPlotDescription.MeadowFarmingModes == null)
				{
					fertiPlot.FertiPlotDescription.MeadowFarmingModes = new MeadowFarmingModeCollection();
				}
			}
		}

		/// <summary>
		/// P result. It reads the same columns as the K result, plus YearsWithoutP2O5Intake and
		/// IrrigationIntakes, which no other result here reads.
		/// </summary>
		private static void ReadFertiPlotPResult(SqlDataReader dataReader, FertiPlot fertiPlot)
		{
			fertiPlot.FertiPlotDescription.FertiPlotPResult = new FertiPlotPResult();

			fertiPlot.FertiPlotDescription.FertiPlotPResult.CropMajorFertiContent = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CropMajorFertiContent");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.MainOffset = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MainOffset");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.EMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "EMC");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.PreviousResiduesOffset = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousResiduesOffset");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.InclusiveDoseBeforeIntakeCrop = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "InclusiveDoseBeforeIntakeCrop");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.TotalDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "TotalDose");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.MinTotalDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MinTotalDose");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.MaxTotalDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MaxTotalDose");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.PreviousPostponement = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousPostponement");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.DoseBeforeIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "DoseBeforeIntake");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.OrganicIntakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "OrganicIntakeDose");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.MineralIntakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MineralIntakeDose");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.DoseAfterIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "DoseAfterIntake");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.CropRequirement = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CropRequirement");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.YearsWithoutP2O5Intake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "YearsWithoutP2O5Intake");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.LessThanReinfTreshContentEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "LessThanReinfTreshContentEMC");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.BetwReinfAndImpassMinus10EMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "BetwReinfAndImpassMinus10EMC");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.BetwImpassMinus10AndImpassEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "BetwImpassMinus10AndImpassEMC");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.BetwImpassAndImpassAnd10EMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "BetwImpassAndImpassAnd10EMC");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.BetwImpassAnd10And2xImpassEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "BetwImpassAnd10And2xImpassEMC");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.Betw2xImpassAnd3xImpassEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "Betw2xImpassAnd3xImpassEMC");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.GreaterMaxSoilContentEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "GreaterMaxSoilContentEMC");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.Greater3xImpassEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "Greater3xImpassEMC");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.NullEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "NullEMC");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.IsCropNeedsKindFixed = SqlQueryService.GetNullableBoolFromDataReader(dataReader, "IsCropNeedsKindFixed");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.ReinforcementTreshContent = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ReinforcementTreshContent");

			fertiPlot.FertiPlotDescription.FertiPlotPResult.CropSkipThresoldContent = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CropSkipThresoldContent");
			fertiPlot.FertiPlotDescription.FertiPlotPResult.FertiMethodId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertiMethodId");
			fertiPlot.FertiPlotDescription.FertiPlotPResult.MainFormulaCode = SqlQueryService.GetStringFromDataReader(dataReader, "MainFormulaCode");
			fertiPlot.FertiPlotDescription.FertiPlotPResult.MethodCode = SqlQueryService.GetStringFromDataReader(dataReader, "MethodCode");
			fertiPlot.FertiPlotDescription.FertiPlotPResult.IrrigationIntakes = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "IrrigationIntakes");
		}

		/// <summary>
		/// K result. It matches the P result column for column, with YearsWithoutK2OIntake in place
		/// of the P2O5 column and no irrigation value.
		/// </summary>
		private static void ReadFertiPlotKResult(SqlDataReader dataReader, FertiPlot fertiPlot)
		{
			fertiPlot.FertiPlotDescription.FertiPlotKResult = new FertiPlotKResult();

			fertiPlot.FertiPlotDescription.FertiPlotKResult.CropMajorFertiContent = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CropMajorFertiContent");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.MainOffset = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MainOffset");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.EMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "EMC");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.PreviousResiduesOffset = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousResiduesOffset");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.InclusiveDoseBeforeIntakeCrop = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "InclusiveDoseBeforeIntakeCrop");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.TotalDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "TotalDose");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.MinTotalDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MinTotalDose");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.MaxTotalDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MaxTotalDose");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.PreviousPostponement = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousPostponement");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.DoseBeforeIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "DoseBeforeIntake");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.OrganicIntakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "OrganicIntakeDose");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.MineralIntakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MineralIntakeDose");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.DoseAfterIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "DoseAfterIntake");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.CropRequirement = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CropRequirement");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.YearsWithoutK2OIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "YearsWithoutK2OIntake");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.LessThanReinfTreshContentEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "LessThanReinfTreshContentEMC");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.BetwReinfAndImpassMinus10EMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "BetwReinfAndImpassMinus10EMC");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.BetwImpassMinus10AndImpassEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "BetwImpassMinus10AndImpassEMC");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.BetwImpassAndImpassAnd10EMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "BetwImpassAndImpassAnd10EMC");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.BetwImpassAnd10And2xImpassEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "BetwImpassAnd10And2xImpassEMC");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.Betw2xImpassAnd3xImpassEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "Betw2xImpassAnd3xImpassEMC");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.GreaterMaxSoilContentEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "GreaterMaxSoilContentEMC");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.Greater3xImpassEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "Greater3xImpassEMC");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.NullEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "NullEMC");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.IsCropNeedsKindFixed = SqlQueryService.GetNullableBoolFromDataReader(dataReader, "IsCropNeedsKindFixed");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.ReinforcementTreshContent = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ReinforcementTreshContent");

			fertiPlot.FertiPlotDescription.FertiPlotKResult.CropSkipThresoldContent = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CropSkipThresoldContent");
			fertiPlot.FertiPlotDescription.FertiPlotKResult.FertiMethodId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertiMethodId");
			fertiPlot.FertiPlotDescription.FertiPlotKResult.MainFormulaCode = SqlQueryService.GetStringFromDataReader(dataReader, "MainFormulaCode");
			fertiPlot.FertiPlotDescription.FertiPlotKResult.MethodCode = SqlQueryService.GetStringFromDataReader(dataReader, "MethodCode");
		}

		/// <summary>
		/// S result. It has no crop content, offsets or minimum and maximum totals; it reads the
		/// EMC bands, TheoricDoseBeforeIntake and the method columns.
		/// </summary>
		private static void ReadFertiPlotSResult(SqlDataReader dataReader, FertiPlot fertiPlot)
		{
			fertiPlot.FertiPlotDescription.FertiPlotSResult = new FertiPlotSResult();

			fertiPlot.FertiPlotDescription.FertiPlotSResult.InclusiveDoseBeforeIntakeCrop = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "InclusiveDoseBeforeIntakeCrop");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.TotalDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "TotalDose");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.PreviousPostponement = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousPostponement");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.DoseBeforeIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "DoseBeforeIntake");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.OrganicIntakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "OrganicIntakeDose");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.MineralIntakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MineralIntakeDose");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.DoseAfterIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "DoseAfterIntake");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.CropRequirement = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CropRequirement");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.LessThanReinfTreshContentEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "LessThanReinfTreshContentEMC");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.BetwReinfAndImpassMinus10EMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "BetwReinfAndImpassMinus10EMC");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.BetwImpassMinus10AndImpassEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "BetwImpassMinus10AndImpassEMC");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.BetwImpassAndImpassAnd10EMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "BetwImpassAndImpassAnd10EMC");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.BetwImpassAnd10And2xImpassEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "BetwImpassAnd10And2xImpassEMC");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.Betw2xImpassAnd3xImpassEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "Betw2xImpassAnd3xImpassEMC");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.GreaterMaxSoilContentEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "GreaterMaxSoilContentEMC");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.Greater3xImpassEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "Greater3xImpassEMC");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.NullEMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "NullEMC");

			fertiPlot.FertiPlotDescription.FertiPlotSResult.TheoricDoseBeforeIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "TheoricDoseBeforeIntake");
			fertiPlot.FertiPlotDescription.FertiPlotSResult.FertiMethodId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertiMethodId");
			fertiPlot.FertiPlotDescription.FertiPlotSResult.MainFormulaCode = SqlQueryService.GetStringFromDataReader(dataReader, "MainFormulaCode");
			fertiPlot.FertiPlotDescription.FertiPlotSResult.MethodCode = SqlQueryService.GetStringFromDataReader(dataReader, "MethodCode");
		}

		/// <summary>
		/// Mg result. It reads two reinforcement thresholds and two skip thresholds, one of each
		/// per requirement, instead of the EMC bands.
		/// </summary>
		private static void ReadFertiPlotMgResult(SqlDataReader dataReader, FertiPlot fertiPlot)
		{
			fertiPlot.FertiPlotDescription.FertiPlotMGResult = new FertiPlotMGResult();

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.CropMajorFertiContent = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CropMajorFertiContent");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.MainOffset = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MainOffset");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.EMC = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "EMC");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.PreviousResiduesOffset = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousResiduesOffset");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.InclusiveDoseBeforeIntakeCrop = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "InclusiveDoseBeforeIntakeCrop");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.TotalDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "TotalDose");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.MinTotalDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MinTotalDose");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.MaxTotalDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MaxTotalDose");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.PreviousPostponement = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "PreviousPostponement");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.DoseBeforeIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "DoseBeforeIntake");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.OrganicIntakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "OrganicIntakeDose");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.MineralIntakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MineralIntakeDose");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.DoseAfterIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "DoseAfterIntake");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.CropRequirement = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CropRequirement");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.ReinforcementTreshContentReq1 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ReinforcementTreshContentReq1");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.ReinforcementTreshContentReq2 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ReinforcementTreshContentReq2");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.SkipThresholdRequirement1 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "SkipThresholdRequirement1");

			fertiPlot.FertiPlotDescription.FertiPlotMGResult.SkipThresholdRequirement2 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "SkipThresholdRequirement2");
			fertiPlot.FertiPlotDescription.FertiPlotMGResult.FertiMethodId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertiMethodId");
			fertiPlot.FertiPlotDescription.FertiPlotMGResult.MainFormulaCode = SqlQueryService.GetStringFromDataReader(dataReader, "MainFormulaCode");
			fertiPlot.FertiPlotDescription.FertiPlotMGResult.MethodCode = SqlQueryService.GetStringFromDataReader(dataReader, "MethodCode");
			fertiPlot.FertiPlotDescription.FertiPlotMGResult.TheoricDoseBeforeIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "TheoricDoseBeforeIntake");
		}

		/// <summary>
		/// CaO result. It reads only the doses, the recommended dose, the liming kind and the
		/// method columns.
		/// </summary>
		private static void ReadFertiPlotCaOResult(SqlDataReader dataReader, FertiPlot fertiPlot)
		{
			fertiPlot.FertiPlotDescription.FertiPlotCaOResult = new FertiPlotCaOResult();

			fertiPlot.FertiPlotDescription.FertiPlotCaOResult.InclusiveDoseBeforeIntakeCrop = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "InclusiveDoseBeforeIntakeCrop");

			fertiPlot.FertiPlotDescription.FertiPlotCaOResult.DoseAfterIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "DoseAfterIntake");

			fertiPlot.FertiPlotDescription.FertiPlotCaOResult.DoseBeforeIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "DoseBeforeIntake");

			fertiPlot.FertiPlotDescription.FertiPlotCaOResult.OrganicIntakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "OrganicIntakeDose");

			fertiPlot.FertiPlotDescription.FertiPlotCaOResult.MineralIntakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MineralIntakeDose");

			fertiPlot.FertiPlotDescription.FertiPlotCaOResult.RecommendedDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "RecommendedDose");

			// NULL leaves LimingKind at its default. Any other value is cast to LimingKind as
			// stored.
			short? limingKindId = SqlQueryService.GetNullableSmallIntFromDataReader(dataReader, "LimingKind");
			if (limingKindId.HasValue)
			{
				fertiPlot.FertiPlotDescription.FertiPlotCaOResult.LimingKind = (LimingKind)limingKindId.Value;
			}
			fertiPlot.FertiPlotDescription.FertiPlotCaOResult.FertiMethodId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertiMethodId");
			fertiPlot.FertiPlotDescription.FertiPlotCaOResult.MainFormulaCode = SqlQueryService.GetStringFromDataReader(dataReader, "MainFormulaCode");
			fertiPlot.FertiPlotDescription.FertiPlotCaOResult.MethodCode = SqlQueryService.GetStringFromDataReader(dataReader, "MethodCode");
		}

		/// <summary>
		/// Loaded once with LightLoading and reused by later Load calls on this instance. Errors go
		/// to the shared BusinessResult.
		/// </summary>
		private void InitSpeKinds()
		{
			if (_sPEKinds == null)
			{
				_sPEKinds = PlotDalService.LoadSPEKinds(LoadingLevel.LightLoading, null, _businessResult);
			}
		}

		/// <summary>
		/// Loaded once at Domain level, and its result is merged into the shared BusinessResult.
		/// </summary>
		private void InitPlotSettings()
		{
			if (_plotSettings != null)
			{
				return;
			}

			_plotSettings = (PlotSettings)new PlotSettingsDalService().LoadSettings(PVContextLevel.Domain, out var brSettings);
			_businessResult.Merge(brSettings);
		}

		/// <summary>
		/// Loaded once for UnitUsageKinds.Fertilisation through a separate BusinessResult, which is
		/// then merged into the shared one. A null map is fetched again on the next call.
		/// </summary>
		private void InitUnitConversions()
		{
			if (_unitConversions == null)
			{
				var brUnitConversion = new BusinessResult();
				_unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Fertilisation, _connect, brUnitConversion);
				_businessResult.Merge(brUnitConversion);
			}
		}

		/// <summary>
		/// Initialisation des paramtres de synchronisation
		/// </summary>
		/// <param name="cmd">La commande  initialiser</param>
		private void InitSync(SqlCommand cmd)
		{
			InitSyncParam(cmd);
			// Kept in _thresholdValue because GetAddedUpdatedSync passes it to SaveLastEntityId
			// after reading.
			_thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.FertiPlot, _connect, _businessResult);
			if (!_businessResult.IsSuccess)
			{
				return;
			}

			// Replaces the @SyncThreshold@ marker left by BuildSyncQuery. This runs in every
			// loading mode, so the marker never reaches the server.
			ManageThreshold(cmd, _thresholdValue);
			// Incremental modes add the change-tracking fields, a change-table predicate at @WHERE
			// and their own parameters. A full sync reads the filtered table as it is.
			if (SyncSqlQueryService.CurrentSyncContext.LoadingMode != LoadingMode.FullSync)
			{
				SyncSqlQueryService.SelectSyncFields(cmd, "PV.FertiPlot", "Id");

				AddSyncWherePart(cmd);

				// Paramtres spcifiques
				SyncSqlQueryService.AddSyncParameters(cmd);
			}
			// Runs last, after every marker-based edit of the text.
			SqlQueryService.UnmarkMainSqlWord(cmd);
		}

		/// <summary>
		/// Sets the hectare factor once. When the HA unit lookup returns null, the factor is 1, so
		/// surfaces are read unchanged.
		/// </summary>
		private void InitUnitConversionValue()
		{
			int plotUnitConversionValueDefault = 1;
			if (_plotUnitConversionValue.HasValue)
			{
				return;
			}

			BusinessResult brUnitConversion = new BusinessResult();
			var plotHaUnit = UnitHelperService.GetUnitByCode(UnitCodes.HA.StringValueOf(), brUnitConversion);
			_businessResult.Merge(brUnitConversion);
			if (plotHaUnit != null)
			{
				_plotUnitConversionValue = plotHaUnit.Conversion;
			}
			else
			{
				_plotUnitConversionValue = plotUnitConversionValueDefault;
			}
		}

		/// <summary>
		/// Cre la requete SQL
		/// </summary>
		private string BuildQuery()
		{
			// Starts from PV.Plot with LEFT OUTER JOINs, so every matching plot returns a row even
			// without a fertilization record. The PV.FertiPlot columns are then NULL, and
			// ReadFertiPlot detects this through the Id column.
			string chainQuery = @"SELECT " + BuildSelectFieldsQuery();

			// PV.Crop and PV.Harvest are joined twice: once for the plot's crop (PlotCropName,
			// PlotFertiCropId) and once under aliases for the record's own crop (FertiCropName,
			// FertiPlotFertiCropId).
			chainQuery += @"    
FROM PV.Plot
LEFT OUTER JOIN PV.HarvestYear ON (PV.HarvestYear.Id = PV.Plot.HarvestYearId AND PV.HarvestYear.DomainId = PV.Plot.DomainId)
LEFT OUTER JOIN PV.MapObject ON (PV.Plot.MapObjectId = PV.MapObject.Id AND PV.Plot.DomainId = PV.MapObject.DomainId)
LEFT OUTER JOIN PV.FertiPlot ON (PV.Plot.Id = PV.FertiPlot.PlotId AND PV.Plot.DomainId = PV.FertiPlot.DomainId)
LEFT OUTER JOIN PV.FertiPlotDescription FPDescription ON (FPDescription.FertiPlotId = PV.FertiPlot.Id AND FPDescription.DomainId = PV.FertiPlot.DomainId)
LEFT OUTER JOIN PV.Crop ON (PV.Crop.CropId = PV.Plot.CropId AND PV.Crop.DomainId = PV.Plot.DomainId)
LEFT OUTER JOIN PV.FertiPlotOAD ON (PV.FertiPlot.FertiPlotOADId = PV.FertiPlotOAD.Id AND PV.FertiPlot.DomainId = PV.FertiPlotOAD.DomainId) 
LEFT OUTER JOIN PV.FertiPlotCrop ON (PV.FertiPlotCrop.FertiPlotId = PV.FertiPlot.Id AND PV.FertiPlotCrop.DomainId = PV.FertiPlot.DomainId)
LEFT OUTER JOIN PV.Crop CropFertiCrop ON (PV.FertiPlot.CropId = CropFertiCrop.CropId AND PV.FertiPlot.DomainId = CropFertiCrop.DomainId)
LEFT OUTER JOIN PV.Harvest H ON (H.Id = PV.Crop.CropId AND H.DomainId = PV.Crop.DomainId)
LEFT OUTER JOIN PV.Harvest HarvestFertiCrop ON (HarvestFertiCrop.Id = CropFertiCrop.CropId AND HarvestFertiCrop.DomainId = CropFertiCrop.DomainId)
LEFT OUTER JOIN PV.SoilAnalysis ON (PV.SoilAnalysis.Id = PV.FertiPlot.SoilAnalysisId AND PV.SoilAnalysis.DomainId = PV.FertiPlot.DomainId)
";

			// With any advice kind other than None, an INNER JOIN keeps only records whose farm
			// and harvest year have a fertiliser advice (@AdviceKindId). Plots without a record
			// drop out, because their PV.FertiPlot columns are NULL and cannot match.
			if (_filter != null && _filter.FertiPlotAdviceKind != FertiPlotAdviceKind.None)
			{
				chainQuery += @"   INNER JOIN PV.Advice ON (PV.FertiPlot.DomainId = PV.Advice.DomainId AND PV.FertiPlot.HarvestYearId = PV.Advice.HarvestYearId AND PV.FertiPlot.FarmId = PV.Advice.FarmId AND PV.Advice.AdviceKindId = @AdviceKindId AND ";
				// Closed asks for IsClosed = 1 and Open for IsClosed = 0; each closes the
				// parenthesis of the join condition.
				if (_filter.FertiPlotAdviceKind == FertiPlotAdviceKind.Closed)
				{
					chainQuery += @" PV.Advice.IsClosed = 1)";
				}

				if (_filter.FertiPlotAdviceKind == FertiPlotAdviceKind.Open)
				{
					chainQuery += @" PV.Advice.IsClosed = 0)";
				}
			}

			// Only plot kinds in @PVPlotKindIds are read; InitParam sets them to Classic and
			// Virtual.
			chainQuery += @" 
WHERE
    PV.Plot.DomainId = @DomainId 
    AND PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds) ";

			if (_filter != null)
			{
				// Each optional clause is paired with a parameter that InitParam adds under the
				// same test.
				if (_filter.PlotIds.IsNotNullOrEmpty())
				{
					chainQuery += @"  AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)";
				}

				if (_filter.Ids.IsNotNullOrEmpty())
				{
					chainQuery += @" AND PV.FertiPlot.Id IN (SELECT Id FROM @FertiPlotIds) ";
				}
				if (_filter.DefaultFilterSettings != null)
				{
					if (_filter.DefaultFilterSettings.FarmIds.IsNotNullOrEmpty())
					{
						chainQuery += @" AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds)";
					}

					if (!_filter.DefaultFilterSettings.HarvestYearId.IsNullOrEmpty())
					{
						chainQuery += @" AND PV.Plot.HarvestYearId = @HarvestYearId";
					}
				}
			}

			// Rows come grouped by main plot, and within a main plot by ascending plot kind id.
			chainQuery += @"
ORDER BY PV.Plot.MainPlotId, PV.Plot.PVPlotKindId ASC;";

			return chainQuery;
		}

		/// <summary>
		/// Construction de la requete de synchro
		/// </summary>
		/// <returns>La requete</returns>
		private string BuildSyncQuery()
		{
			// The select starts with the @SyncThreshold@ marker, which ManageThreshold replaces
			// with "TOP n" or with nothing.
			string syncQuery = @"@SELECT @SyncThreshold@ " + BuildSelectFieldsQuery();

			// Starts from PV.FertiPlot, so only existing records are read. PV.Plot is not joined,
			// which is why the sync select takes CityId and PlotId from PV.FertiPlot.
			syncQuery += @"    
@FROM PV.FertiPlot
LEFT OUTER JOIN PV.FertiPlotOAD ON (PV.FertiPlot.FertiPlotOADId = PV.FertiPlotOAD.Id AND PV.FertiPlot.DomainId = PV.FertiPlotOAD.DomainId) 
LEFT OUTER JOIN PV.FertiPlotCrop ON (PV.FertiPlotCrop.FertiPlotId = PV.FertiPlot.Id AND PV.FertiPlotCrop.DomainId = PV.FertiPlot.DomainId)
LEFT OUTER JOIN PV.FertiPlotDescription FPDescription ON (FPDescription.FertiPlotId = PV.FertiPlot.Id AND FPDescription.DomainId = PV.FertiPlot.DomainId)
";

			// Incremental modes join the change table on PV.FertiPlot.Id.
			if (SyncSqlQueryService.CurrentSyncContext.LoadingMode != LoadingMode.FullSync)
			{
				syncQuery += SyncSqlQueryService.GetJoinChangeTableQueryPart("PV.FertiPlot", "PV.FertiPlot", "Id");
			}

			syncQuery += @" 
@WHERE
    PV.FertiPlot.DomainId = @DomainId ";
			// A null SyncFilter leaves only the domain condition, and InitSyncParam then adds no
			// parameter either.
			if (_filter.SyncFilter != null)
			{
				if (_filter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
				{
					syncQuery += @" AND PV.FertiPlot.Id IN (SELECT Id FROM @FertiPlotIds) ";
				}

				// Farm groups are resolved to farms of the same domain through PV.Farm.
				if (_filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
				{
					syncQuery += @" AND PV.FertiPlot.FarmId IN ( SELECT FarmId 
                                                                FROM PV.Farm 
                                                                WHERE PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) 
                                                                    AND PV.Farm.DomainId = @DomainId) ";
				}

				if (_filter.SyncFilter.HarvestYearIds.IsNotNullOrEmpty())
				{
					syncQuery += @" AND PV.FertiPlot.HarvestYearId IN (SELECT Id FROM @HarvestYearIds) ";
				}
			}

			// string.Format replaces any {0} in the assembled text with "@". A literal brace
			// anywhere in the text would make this call throw FormatException, so fragments added
			// above must not contain braces.
			syncQuery = string.Format(CultureInfo.InvariantCulture, syncQuery, "@");
			// Ordering by Id is added only for incremental sync with a SyncFilter but no explicit
			// ids, and only after the Format call.
			if (SyncSqlQueryService.CurrentSyncContext.LoadingMode != LoadingMode.FullSync && _filter.SyncFilter != null && _filter.SyncFilter.IdsToLoad.IsNullOrEmpty())
			{
				syncQuery += @"   ORDER BY Id ASC;";
			}

			return syncQuery;
		}

		/// <summary>
		/// Cration du select de la requte sql
		/// </summary>
		/// <returns>La chaine de caractres correspondant au filtre select</returns>
		private string BuildSelectFieldsQuery()
		{
			// Columns common to both selects. BuildQuery and BuildSyncQuery each supply their own
			// FROM clause, so every source named here must be joined by both: PV.FertiPlot,
			// PV.FertiPlotOAD, PV.FertiPlotCrop and the FPDescription alias.
			string chainQuery = @"  
    PV.FertiPlot.Id,
    PV.FertiPlot.Comment,
    PV.FertiPlot.VarietyId as FertiVarietyId,
    PV.FertiPlot.DomainId as DomainId,  
    PV.FertiPlot.FarmId as FarmId,
    PV.FertiPlot.HarvestYearId as HarvestYearId,
    PV.FertiPlot.CerealsNBalanceStartNAbsKindId as CerealsNBalanceStartNAbsKindId,
    PV.FertiPlot.CanolaNBalanceStartNAbsKindId as CanolaNBalanceStartNAbsKindId,
    PV.FertiPlot.LinNBalanceStartNAbsKindId as LinNBalanceStartNAbsKindId,
    PV.FertiPlot.CropId as FertiCropId,
    PV.FertiPlot.SoilAnalysisDataSourceKindId as SoilAnalysisDataSourceKindId,
    PV.FertiPlot.NBalanceStartDevelopmentId as NBalanceStartDevelopmentId,
    PV.FertiPlot.LinNBalanceStartDevelopmentId as LinNBalanceStartDevelopmentId,
    PV.FertiPlot.PreviousPastureAgeGpId as PreviousPastureAgeGpId,
    PV.FertiPlot.YieldUnitId as YieldUnitId,
    PV.FertiPlot.DestructionModeId as DestructionModeId,
    PV.FertiPlot.SoilAnalysisId as SoilAnalysisId,
    PV.FertiPlot.PenultimatePastureAgeGpId as PenultimatePastureAgeGpId,
    PV.FertiPlot.PreviousYieldUnitId as PreviousYieldUnitId,
    PV.FertiPlot.PenultimateYieldUnitId as PenultimateYieldUnitId,
    PV.FertiPlot.PenultimateResiduesId as PenultimateResiduesId,
    PV.FertiPlot.SoilKindId as SoilKindId,
    PV.FertiPlot.PreviousCropId as PreviousCropId,
    PV.FertiPlot.PenultimateCropId as PenultimateCropId,
    PV.FertiPlot.UndersownCropId as UndersownCropId,
    PV.FertiPlot.SoilDepth as SoilDepth,
    PV.FertiPlot.LittleStoneContent as LittleStoneContent,
    PV.FertiPlot.IsIrrigated as IsIrrigated,
    PV.FertiPlot.IrrigationQuantity as IrrigationQuantity,
    PV.FertiPlot.IrrigationConcentrationNO3 as IrrigationConcentrationNO3,
    PV.FertiPlot.IrrigationConcentrationP2O5 as IrrigationConcentrationP2O5,
    PV.FertiPlot.IsChecked as IsChecked,
    PV.FertiPlot.UndersownCropSowingDate as UndersownCropSowingDate,
    PV.FertiPlot.UndersownCropDestructionDate as UndersownCropDestructionDate,
    PV.FertiPlot.ObjectiveYield as ObjectiveYield,
    PV.FertiPlot.TheoricYield as TheoricYield,
    PV.FertiPlot.HarvestingDate as HarvestingDate,
    PV.FertiPlot.NBalanceStartingDate as NBalanceStartingDate,
    PV.FertiPlot.HaulmStrippingDate as HaulmStrippingDate,
    PV.FertiPlot.NBalanceStartDensity as NBalanceStartDensity,
    PV.FertiPlot.NAbsorbedCereals as NAbsorbedCereals,
    PV.FertiPlot.NAbsorbedCanola as NAbsorbedCanola,
    PV.FertiPlot.NAbsorbedLin as NAbsorbedLin,
    PV.FertiPlot.CanolaFreshWeightBegWinter as CanolaFreshWeightBegWinter,
    PV.FertiPlot.CanolaFreshWeightEndWinter as CanolaFreshWeightEndWinter,
    PV.FertiPlot.PreviousYield as PreviousYield,
    PV.FertiPlot.PenultimateYield as PenultimateYield,
    PV.FertiPlot.SowingDate as SowingDate,
    PV.FertiPlot.DestructionDate as DestructionDate,
    PV.FertiPlot.PreviousDestructionDate as PreviousDestructionDate,
    PV.FertiPlot.PenultimateDestructionDate as PenultimateDestructionDate,
    PV.FertiPlot.MeadowDestrSince10Years as MeadowDestrSince10Years,
    PV.FertiPlot.ClayContent as ClayContent,
    PV.FertiPlot.TotalCaCO3Content as TotalCaCO3Content,
    PV.FertiPlot.OrganicMatter as OrganicMatter,
    PV.FertiPlot.TotalCarbon as TotalCarbon,
    PV.FertiPlot.CNRatio as CNRatio,
    PV.FertiPlot.IsWheatOnWheat as IsWheatOnWheat,
    PV.FertiPlot.PenultimateIrrigationIntakes as PenultimateIrrigationIntakes,
    PV.FertiPlot.PreviousIrrigationIntakes as PreviousIrrigationIntakes,
    PV.FertiPlot.ResiduesId as ResiduesId,
    PV.FertiPlot.PreviousResiduesId as PreviousResiduesId,
    PV.FertiPlot.NextUndersownCropSowingDate as NextUndersownCropSowingDate,
    PV.FertiPlot.NextUndersownCropId as NextUndersownCropId,
    PV.FertiPlot.EndingAbsorbDate as EndingAbsorbDate,
    PV.FertiPlot.PreviousYieldResidues as PreviousYieldResidues,
    PV.FertiPlot.PenultimateYieldResidues as PenultimateYieldResidues,
    PV.FertiPlot.PreviousRemainsAfterWinter,
    PV.FertiPlot.P2O5SoilContent as P2O5SoilContent,
    PV.FertiPlot.P2O5SoilContentUnitId as P2O5SoilContentUnitId,
    PV.FertiPlot.P2O5AnalysisKindId as P2O5AnalysisKindId,
    PV.FertiPlot.K2OSoilContent as K2OSoilContent,
    PV.FertiPlot.K2OSoilContentUnitId as K2OSoilContentUnitId,
    PV.FertiPlot.LammasShootStopId,
    PV.FertiPlot.PastureAgeGpId,
    PV.FertiPlot.ObjectiveYieldDistribRate1,
    PV.FertiPlot.ObjectiveYieldDistribRate2,
    PV.FertiPlot.ObjectiveYieldDistribRate3,
    PV.FertiPlot.LivestockUnitDaysFarmingMode,
    PV.FertiPlot.LivestockUnitFarmingMode,
    PV.FertiPlot.MeadowDaysFarmingMode,
    PV.FertiPlot.CropSystemId,
    PV.FertiPlot.CEC,
    PV.FertiPlot.H2OpH,
    PV.FertiPlot.MeadowFarmingMode1Id,
    PV.FertiPlot.MeadowFarmingMode2Id,
    PV.FertiPlot.MeadowFarmingMode3Id,
    PV.FertiPlot.PrevNBalanceStartingDate,
    PV.FertiPlot.PreviousUndersownCropId,
    PV.FertiPlot.PrevUndersownCropDestructDate,
    PV.FertiPlot.RaisingDate,
    PV.FertiPlot.UsefulTank,
    PV.FertiPlot.IsFrostRivenPulseCropAsso,
    PV.FertiPlot.PluvioDataSourceKindId,
    PV.FertiPlot.PluvioAugust,
    PV.FertiPlot.PluvioSeptember,
    PV.FertiPlot.PluvioOctober,
    PV.FertiPlot.PluvioNovember,
    PV.FertiPlot.PluvioDecember,
    PV.FertiPlot.PluvioJanuary,
    PV.FertiPlot.PluvioFebruary,
    PV.FertiPlot.PluvioMarch,
    PV.FertiPlot.PluvioApril,
    PV.FertiPlot.PluvioMay,
    PV.FertiPlot.PluvioJune,
    PV.FertiPlot.PluvioJuly,
    PV.FertiPlot.PluvioYear,
    PV.FertiPlot.SamplingDepth,
    PV.FertiPlot.NextCropId,
    PV.FertiPlot.PostNextCropId,
    PV.FertiPlot.FineSilt,
    PV.FertiPlot.CoarseSilt,
    PV.FertiPlot.FineSand,
    PV.FertiPlot.CoarseSand,
    PV.FertiPlot.HasPreviousSulfurIntakes,
    PV.FertiPlot.MgOSoilContent,
    PV.FertiPlot.MgOSoilContentUnitId,
    PV.FertiPlot.PreviousHarvestingDate,
    PV.FertiPlot.UseMinValueDose,
    PV.FertiPlot.IsDrained,
    PV.FertiPlot.FertiPlotOADId AS OADId,
    PV.FertiPlot.ResidueYieldUnitId AS ResidueYieldUnitId,
    PV.FertiPlot.ResidueYield AS ResidueYield,
    PV.FertiPlot.IsExportedGrapeStalks AS IsExportedGrapeStalks,
    PV.FertiPlotOAD.OADFertilizingId AS OADFertilizingId,
    PV.FertiPlotOAD.VarietyOutletId AS OADVarietyOutletId,
    PV.FertiPlotOAD.FarmstarVarietyId AS OADFarmstarVarietyId,
    PV.FertiPlotOAD.Code AS OADCode,
    PV.FertiPlotOAD.SpaceBetweenRanks AS OADSpaceBetweenRanks,
    PV.FertiPlotOAD.FarmstarCropAssociatedId AS OADFarmstarCropAssociatedId,
    PV.FertiPlotOAD.FarmstarRecoveryEstimateId AS OADFarmstarRecoveryEstimateId,
    PV.FertiPlotOAD.FertilizingWidth AS OADFertilizingWidth,
    PV.FertiPlotOAD.Plowing AS OADPlowing,
    PV.FertiPlotOAD.SowingDensity AS OADSowingDensity,
    PV.FertiPlotOAD.ModulationFile AS OADModulationFile,
    PV.FertiPlotOAD.AbelioOption AS OADAbelioOption,
    PV.FertiPlotOAD.OrganicInputFrequencyNResult AS OADOrganicInputFrequencyNResult,
    PV.FertiPlotOAD.OADCommandKindId AS OADCommandKindId,
    PV.FertiPlotOAD.IsFarmstarEco AS IsFarmstarEco,
    FPDescription.ComputeToolUse,
    FPDescription.FertiPlotsGroup,
    PV.FertiPlotCrop.HasVegetableRotation
";
			// Sync reads CityId and PlotId from PV.FertiPlot because PV.Plot is not joined there.
			if (_isSync)
			{
				chainQuery += @",
    PV.FertiPlot.CityId as CityId,
    PV.FertiPlot.PlotId as PlotId";
			}
			else
			{
				// Load adds the plot, map object, soil analysis, harvest year and crop columns
				// used by ReadFertiPlot and by the non-sync block of ReadFertiPlotData.
				chainQuery += @",
    PV.Plot.Id as PlotId,
    PV.Plot.SupportId as SupportId,
    PV.Plot.CityId as CityId,
    PV.Plot.Name as Name,
    PV.Plot.MainPlotId as MainPlotId,
    PV.Plot.SensitiveAreaId as SensitiveAreaId,
    PV.Plot.FarmId as PlotFarmId,
    PV.Plot.HarvestYearId as PlotHarvestYearId,
    PV.Plot.CropId as PlotCropId,
    PV.Plot.SoilKindId as PlotSoilKindId,
    PV.Plot.VarietyId as PlotVarietyId,
    PV.Plot.PreviousPlotId as PreviousPlotId,
    PV.Crop.FertiCropId as PlotFertiCropId,
    CropFertiCrop.FertiCropId FertiPlotFertiCropId,
    PV.Plot.PVPlotKindId as PVPlotKindId,
    PV.Plot.IsletId as IsletId,
    PV.Plot.MapObjectId as MapObjectId,
    PV.MapObject.ObjectBusinessKindId,
    PV.Plot.Surface as Surface,
    PV.Plot.SPEManureSurface as SPEManureSurface,
    PV.Plot.SPELiquidManureSurface as SPELiquidManureSurface,
    PV.Plot.SPEOtherSurface as SPEOtherSurface,
    PV.Plot.IsSPEManureSurfaceCalcul,
    PV.Plot.IsSPELiquidManureSurfaceCalcul,
    PV.Plot.IsSPEOtherSurfaceCalcul,
    PV.SoilAnalysis.AnalysisDate as SoilAnalysisDate,
    PV.HarvestYear.YearId AS HarvestYearCode,
    HarvestFertiCrop.Name AS FertiCropName,
    H.Name AS PlotCropName
";
			}

			return chainQuery;
		}

		/// <summary>
		/// Initialise les paramtres pour la requte sql
		/// </summary>
		/// <param name="cmd">La requte  modifier</param>
		private void InitParam(SqlCommand cmd)
		{
			// Recuperation du filtrage par Domain
			cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
			// Only the Classic and Virtual kinds are passed, so plots of other kinds never appear
			// in Load results.
			cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", new List<int> { (int)PVPlotKinds.Classic, (int)PVPlotKinds.Virtual }));

			// Filtre sur les plots
			if (_filter.PlotIds.IsNotNullOrEmpty())
			{
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", _filter.PlotIds));
			}

			// Filtre sur les fertilisations
			if (_filter.Ids.IsNotNullOrEmpty())
			{
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotIds", _filter.Ids));
			}

			if (_filter.DefaultFilterSettings != null)
			{
				if (_filter.DefaultFilterSettings.FarmIds.IsNotNullOrEmpty())
				{
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", _filter.DefaultFilterSettings.FarmIds));
				}

				if (!_filter.DefaultFilterSettings.HarvestYearId.IsNullOrEmpty())
				{
					cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", _filter.DefaultFilterSettings.HarvestYearId));
				}
			}

			// Added in every case, including when BuildQuery emitted no advice join and the
			// parameter is not referenced.
			cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@AdviceKindId", (int)AdviceKind.Fertiliser));

			// Runs after every parameter has been added.
			SqlQueryService.UnmarkMainSqlWord(cmd);
		}

		/// <summary>
		/// Initialise les paramtres pour la requte sql de synchronisation incrmentale
		/// </summary>
		/// <param name="cmd">La requte  modifier</param>
		private void InitSyncParam(SqlCommand cmd)
		{
			// Adds the table parameters that BuildSyncQuery referenced under the same SyncFilter
			// tests. A null SyncFilter adds none.
			if (_filter.SyncFilter == null)
			{
				return;
			}

			if (_filter.SyncFilter.HarvestYearIds.IsNotNullOrEmpty())
			{
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", _filter.SyncFilter.HarvestYearIds));
			}

			if (_filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
			{
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", _filter.SyncFilter.FarmGroupIds));
			}

			if (_filter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
			{
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotIds", _filter.SyncFilter.IdsToLoad));
			}
		}

		private void ManageThreshold(SqlCommand cmd, int thresholdValue)
		{
			string top = string.Empty;
			if (_filter != null && _filter.FilterInfoLevels == FilterInfoLevels.BasicSync)
			{
				top = "TOP " + thresholdValue;
			}

			cmd.CommandText = cmd.CommandText.Replace("@SyncThreshold@", top);
		}

		private static void AddSyncWherePart(SqlCommand cmd)
		{
			string chainQuery = SyncSqlQueryService.GetWhereChangeTableQueryPart("PV.FertiPlot", "PV.FertiPlot", "Id", true);

			if (cmd.CommandText.Contains("@WHERE"))
			{
				cmd.CommandText = cmd.CommandText.Replace("@WHERE", chainQuery + " AND ");
			}
			else
			{
				cmd.CommandText += chainQuery;
			}
		}
	}
}
