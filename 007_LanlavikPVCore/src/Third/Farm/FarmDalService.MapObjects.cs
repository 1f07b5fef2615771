using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Map.PrintingZone;
using Lanlavik.PV.Core.Map.SNA;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.ZDH;
using Lanlavik.PV.Core.Map.Znt;
using Lanlavik.PV.Core.Spotifarm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Third.Farm
{
	using Farm = Lanlavik.PV.Common.Third.Farm.Farm;

	/// <summary>
	/// Dal service for Farm concept
	/// </summary>
	public partial class FarmDalService : ThirdDalService, IFarmDataAccess
	{
		//*******************************************************************************************************
		#region !!! NEVER MODIFY COMMENTS BETWEEN THESES VERTICAL LINES !!!
		/// <summary>
		/// Delete farm group LastSyncVersions
		/// </summary>
		/// <param name="farmGroupIds">farmGroupIds</param>
		/// <param name="connect">connect</param>
		/// <returns>BusinessResult</returns>
		public static BusinessResult DeleteFarmGroupLastSyncVersions(IEnumerable<Guid> farmGroupIds, ConnectBase connect)
		{
			ParameterHelper.CheckNullParameter(farmGroupIds, "farmGroupIds");
			var sqlSelect = @"
            DELETE PV.ConceptLastSyncVersions
            FROM @farmGroupIds fg
            INNER JOIN PV.ConceptLastSyncVersions clsv ON fg.Id = clsv.FarmGroupId
            WHERE clsv.DomainId = @domainId
            ";
			BusinessResult br = new BusinessResult();
			using (DataAccessSession<SqlDataExceptionHandlerFarmGroup> dal = new DataAccessSession<SqlDataExceptionHandlerFarmGroup>(connect, br))
			{
				using (DataAccessCommand command = (DataAccessCommand)dal.CreateSqlCommand(sqlSelect))
				{
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@farmGroupIds", farmGroupIds));
					using (DataAccessNonQueryResult reader = command.ExecuteNonQuery())
					{
					}
				}
				if (br.IsSuccess)
					dal.Complete();
			}
			return br;
		}

		/// <summary>
		/// Deletes the exclusion cause mapobject(s) for the given farmGroup ID(s).
		/// </summary>
		/// <param name="br">Business result.</param>
		/// <param name="farmGroupIds">farmGroupIds.</param>
		/// <param name="farmFilter">farmFilter.</param>
		private static void DeleteExclusionCause(BusinessResult br, List<Guid> farmGroupIds, FarmFilter farmFilter)
		{
			// Every delete helper returns here once br holds a violation. Called in sequence, the
			// first failure stops the later deletions.
			if (br.HasViolations())
				return;
			// The helper opens its own session on br, so it commits or rolls back on its own.
			// Complete is reached only when br is still a success.
			using (var dal = new DataAccessSession<SqlDataExceptionHandler<FarmGroup>>(br))
			{
				var excDal = new ExclusionCauseDalService();
				excDal.Connect = dal.Connection as Progiciel.Data.Connect;
				excDal.Br = br;
				var filter = new ExclusionCauseFilter();
				filter.DefaultFilterSettings = new DefaultFilterSettings();
				filter.DefaultFilterSettings.FarmGroupIds = farmGroupIds;
				filter.FilterInfoLevels = farmFilter.FilterInfoLevels;
				filter.SyncFilter = farmFilter.SyncFilter;
				// This writes the farm group ids into the SyncFilter object taken from farmFilter,
				// not a copy. The caller's farmFilter.SyncFilter therefore keeps these ids after
				// the call.
				if (filter.SyncFilter != null)
				{
					filter.SyncFilter.FarmGroupIds = farmGroupIds;
				}
				excDal.Delete(filter);
				if (br.IsSuccess)
					dal.Complete();
			}
		}

		/// <summary>
		/// Deletes the exclusion zone mapobject(s) for the given farm ID(s).
		/// </summary>
		/// <param name="br">Business result.</param>
		/// <param name="farmIds">farm IDs.</param>
		/// <param name="farmFilter">farmFilter.</param>
		private static void DeleteExclusionZone(BusinessResult br, List<Guid> farmIds, FarmFilter farmFilter)
		{
			if (br.HasViolations())
				return;
			using (var dal = new DataAccessSession<SqlDataExceptionHandler<FarmGroup>>(br))
			{
				var excDal = new ExclusionZoneDalService();
				excDal.Connect = dal.Connection as Progiciel.Data.Connect;
				excDal.Br = br;
				var filter = new ExclusionZoneFilter();
				filter.DefaultFilterSettings = new DefaultFilterSettings();
				filter.DefaultFilterSettings.FarmIds = farmIds;
				// FarmGroupIds is cleared so that only the farm ids restrict the deletion.
				filter.DefaultFilterSettings.FarmGroupIds = null;
				filter.FilterInfoLevels = farmFilter.FilterInfoLevels;
				filter.SyncFilter = farmFilter.SyncFilter;
				excDal.Delete(filter);

				if (br.IsSuccess)
					dal.Complete();
			}
		}

		/// <summary>
		/// Deletes the exclusion ZNT zone mapobject(s) for the given farm ID(s).
		/// </summary>
		/// <param name="br">Business result.</param>
		/// <param name="farmIds">farm IDs.</param>
		private static void DeleteExclusionZntZone(BusinessResult br, List<Guid> farmIds)
		{
			if (br.HasViolations())
				return;
			using (var dal = new DataAccessSession<SqlDataExceptionHandler<FarmGroup>>(br))
			{
				var excDal = new ExclusionZntZoneDalService();
				excDal.Connect = dal.Connection as Progiciel.Data.Connect;
				excDal.Br = br;
				var filter = new ExclusionZntZoneFilter();
				filter.DefaultFilterSettings = new DefaultFilterSettings();
				filter.DefaultFilterSettings.FarmIds = farmIds;
				filter.DefaultFilterSettings.FarmGroupIds = null;
				excDal.Delete(filter);

				if (br.IsSuccess)
					dal.Complete();
			}
		}

		/// <summary>
		/// Deletes the exclusion SP zone mapobject(s) for the given farm ID(s).
		/// </summary>
		/// <param name="br">Business result.</param>
		/// <param name="farmIds">farm IDs.</param>
		/// <param name="farmFilter">farmFilter.</param>
		private static void DeleteExclusionSPZone(BusinessResult br, List<Guid> farmIds, FarmFilter farmFilter)
		{
			if (br.HasViolations())
				return;
			using (var dal = new DataAccessSession<SqlDataExceptionHandler<FarmGroup>>(br))
			{
				var excDal = new ExclusionSPZoneDalService();
				excDal.Connect = dal.Connection as Progiciel.Data.Connect;
				excDal.Br = br;
				// Only FarmIds is set here, while the other helpers clear FarmGroupIds explicitly.
				var filter = new ExclusionSPZoneFilter { DefaultFilterSettings = new DefaultFilterSettings { FarmIds = farmIds } };
				filter.FilterInfoLevels = farmFilter.FilterInfoLevels;
				filter.SyncFilter = farmFilter.SyncFilter;
				excDal.Delete(filter);
				if (br.IsSuccess)
					dal.Complete();
			}
		}

		/// <summary>
		/// Deletes the SNA mapobject(s) for the given farm ID(s).
		/// </summary>
		/// <param name="br">Business result.</param>
		/// <param name="farmIds">farmIds.</param>
		private static void DeleteSna(BusinessResult br, List<Guid> farmIds)
		{
			if (br.HasViolations())
				return;
			using (var dal = new DataAccessSession<SqlDataExceptionHandler<FarmGroup>>(br))
			{
				var snaDal = new SnaDalService();
				snaDal.Connect = dal.Connection as Progiciel.Data.Connect;
				snaDal.Br = br;
				var filter = new SnaFilter();
				filter.DefaultFilterSettings = new DefaultFilterSettings();
				filter.DefaultFilterSettings.FarmIds = farmIds;
				filter.DefaultFilterSettings.FarmGroupIds = null;
				snaDal.Delete(filter);
				if (br.IsSuccess)
					dal.Complete();
			}
		}
		/// <summary>
		/// Deletes the ZDH mapobject(s) for the given farm ID(s).
		/// </summary>
		/// <param name="farmIds">farm IDs.</param>
		/// <param name="filterInfoLevels">filterInfoLevels.</param>
		/// <param name="br">Business result.</param>
		private static void DeleteZDH(List<Guid> farmIds, FilterInfoLevels filterInfoLevels, BusinessResult br)
		{
			if (br.HasViolations())
				return;
			// A plain FilterBase is used because ZDHDalService.Delete takes the filter directly
			// rather than through a dal instance.
			var filter = new FilterBase();
			filter.DefaultFilterSettings = new DefaultFilterSettings();
			filter.DefaultFilterSettings.FarmIds = farmIds;
			filter.FilterInfoLevels = filterInfoLevels;

			filter.DefaultFilterSettings.FarmGroupIds = null;
			// No session is opened here. The ZDH result is merged into br so that its violations
			// stop the helpers that follow.
			br.Merge(ZDHDalService.Delete(filter, null));
		}

		/// <summary>
		/// Deletes the printing area mapobject(s) for the given farm ID(s).
		/// </summary>
		/// <param name="br">Business result.</param>
		/// <param name="farmIds">farmIds.</param>
		private static void DeletePrintingZones(List<Guid> farmIds, BusinessResult br)
		{
			if (br.HasViolations())
				return;
			using (var dal = new DataAccessSession<SqlDataExceptionHandler<FarmGroup>>(br))
			{
				var printingZoneDal = new PrintingZoneDalService();
				printingZoneDal.Connect = dal.Connection as Progiciel.Data.Connect;
				printingZoneDal.Br = br;
				var filter = new PrintingZoneFilter();
				filter.DefaultFilterSettings = new DefaultFilterSettings();
				filter.DefaultFilterSettings.FarmIds = farmIds;
				filter.DefaultFilterSettings.FarmGroupIds = null;
				printingZoneDal.Delete(filter);
				if (br.IsSuccess)
					dal.Complete();
			}
		}

		/// <summary>
		/// Deletes the SpotiFarm accounts linked to the given farmGroup ID(s).
		/// </summary>
		/// <param name="br">Business result.</param>
		/// <param name="farmGroupIds">farm Group IDs.</param>
		private static void DeleteSpotifarmAccounts(List<Guid> farmGroupIds, BusinessResult br)
		{
			if (br.HasViolations())
				return;
			using (var dal = new DataAccessSession<SqlDataExceptionHandler<FarmGroup>>(br))
			{
				SpotifarmDalService spotifarmDalService = new SpotifarmDalService();
				spotifarmDalService.Connect = dal.Connection as Progiciel.Data.Connect;
				spotifarmDalService.Br = br;

				// This helper is keyed by farm group ids, unlike the map object helpers, which are
				// keyed by farm ids.
				spotifarmDalService.DeleteFromFarmGroups(farmGroupIds);

				if (br.IsSuccess)
					dal.Complete();
			}
		}

		/// <summary>
		/// Deletes the spreading unit mapobject(s) for the given farm ID(s).
		/// </summary>
		/// <param name="br">Business result.</param>
		/// <param name="farmIds">farmIds.</param>
		private static void DeleteSpreadingUnits(BusinessResult br, List<Guid> farmIds)
		{
			if (br.HasViolations())
				return;
			using (var dal = new DataAccessSession<SqlDataExceptionHandler<FarmGroup>>(br))
			{
				var spreadingAreaDal = new SpreadingUnitDalService();
				spreadingAreaDal.Connect = dal.Connection as Progiciel.Data.Connect;
				spreadingAreaDal.Br = br;
				var filter = new SpreadingUnitFilter();
				filter.DefaultFilterSettings = new DefaultFilterSettings();
				filter.DefaultFilterSettings.FarmIds = farmIds;
				filter.DefaultFilterSettings.FarmGroupIds = null;
				spreadingAreaDal.Delete(filter);
				if (br.IsSuccess)
					dal.Complete();
			}
		}

		/// <summary>
		/// Deletes the Spe settings for the given farm ID(s).
		/// </summary>
		/// <param name="br">Business result.</param>
		/// <param name="farmIds">Farm IDs.</param>
		private static void DeleteSpeSettings(BusinessResult br, List<Guid> farmIds)
		{
			if (br.HasViolations())
				return;
			using (var dal = new DataAccessSession<SqlDataExceptionHandler<FarmGroup>>(br))
			{
				var speSettingsDal = new SpeSettingsDalService();
				speSettingsDal.Connect = dal.Connection as Progiciel.Data.Connect;
				speSettingsDal.Br = br;
				var filter = new SpeSettingsFilter();
				// The settings filter carries its own DomainId, so the current domain is set
				// explicitly.
				filter.DomainId = SqlQueryService.GetCurrentDomainId();
				filter.FarmIds = farmIds;
				speSettingsDal.Delete(filter);
				if (br.IsSuccess)
					dal.Complete();
			}
		}

		/// <summary>
		/// Deletes Concept with map object.
		/// </summary>
		/// <param name="farmIds">Farm Ids.</param>
		/// <param name="bddTableName">Name of the concept table.</param>
		/// <param name="connect">Is instance of the Connection.</param>
		/// <returns>BusinessResult</returns>
		private static BusinessResult DeleteLinkedConceptWithMapObject(List<Guid> farmIds, string bddTableName, ConnectBase connect = null)
		{
			// farmIds may be empty. Both lists are then empty and the two deletes affect no rows.
			ParameterHelper.CheckNullParameter(farmIds, "farmIds");
			ParameterHelper.CheckNullParameter(bddTableName, "bddTableName");

			BusinessResult br = new BusinessResult();
			string sqlSelect;

			using (var dal = new DataAccessSession<SqlDataExceptionHandlerFarm>(connect, br))
			{
				// The table name is formatted into the text because SQL cannot take a table name
				// as a parameter. The ids themselves stay in table-valued parameters.
				sqlSelect = "  SELECT Id, MapObjectId \r\n" +
							"                            FROM {0}\r\n" +
							"                            WHERE FarmId IN (SELECT Id FROM @FarmIds)\r\n" +
							"                            AND DomainId = @DomainId";
				sqlSelect = string.Format(CultureInfo.InvariantCulture, sqlSelect, bddTableName);
				// The concept ids and their map object ids are read before anything is deleted.
				// Once the concept rows are gone, the MapObjectId values can no longer be read
				// back.
				List<Guid> guidMapObjectsId, guidIdsToDelete;
				using (var command = dal.CreateSqlCommand(sqlSelect))
				{
					// Every statement also filters on the current domain, so rows of another
					// domain sharing an id are left untouched.
					command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
					using (var reader = command.ExecuteReader())
					{
						guidIdsToDelete = new List<Guid>();
						guidMapObjectsId = new List<Guid>();

						while (reader.Read())
						{
							// Both lists are filled row by row, so index i of each list comes from
							// the same concept row.
							guidIdsToDelete.Add(reader.GetGuidValue("Id"));
							guidMapObjectsId.Add(reader.GetGuidValue("MapObjectId"));
						}
					}
				}

				// The concept rows are deleted before the PV.MapObject rows they point to.
				sqlSelect = "  DELETE FROM {0}\r\n" +
							"                            WHERE Id IN (SELECT Id FROM @Ids)\r\n" +
							"                            AND DomainId = @DomainId;";
				sqlSelect = string.Format(CultureInfo.InvariantCulture, sqlSelect, bddTableName);
				using (var command = dal.CreateSqlCommand(sqlSelect))
				{ 
					command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", guidIdsToDelete));
					command.ExecuteNonQuery();
				}

				sqlSelect = "  DELETE FROM PV.MapObject\r\n" +
							"                            WHERE Id IN (SELECT Id FROM @MapObjectIds)\r\n" +
							"                            AND DomainId = @DomainId;";
				// All three statements run in one session. When br is not a success, Complete is
				// skipped, so neither delete is committed.
				using (var command = dal.CreateSqlCommand(sqlSelect))
				{ 
					command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapObjectIds", guidMapObjectsId));
					command.ExecuteNonQuery();
				}

				if (br.IsSuccess)
					dal.Complete();

			}
			return br;
		}
		#endregion
		//*******************************************************************************************************

		/// <summary>
		/// Updates the farms and FarmGroups for some farms (pseudo merge farms)<br />
		/// And deletes former FarmGroups
		/// </summary>
		/// <param name="farms">Farms to update - Modified by this method, only members initialized will be considered. To delete a given farm, you must be using <see cref="FarmGroupDalService"/>.<br />
		/// The Id /FarmGroupId will be used to identify the farms and FarmGroups to update,  be sure to provide request how Ids to allow API to identify farms. (The dateModification must be send too.)</param>
		/// <param name="farmGroupsToDelete">FarmGroups to delete. Nothing is done when empty.</param>
		/// <param name="farmFilter">farmFilter</param>
		/// <param name="connect">Is instance of the Connection.</param>
		/// <returns>BusinessResult</returns>
		public BusinessResult MergeFarmGroups(FarmCollection farms, HashSet<Guid> farmGroupsToDelete, FarmFilter farmFilter, ConnectBase connect)
		{
			// farms and farmFilter must be non-null. farmGroupsToDelete is not checked here
			// because null is handled as empty below.
			ParameterHelper.CheckNullParameter(farms, "farms");
			ParameterHelper.CheckNullParameter(farmFilter, "farmFilter");
			BusinessResult br = new BusinessResult();
			// When there are no farms or no groups to delete, an empty successful result is
			// returned and nothing is written.
			if (EnumerableHelper.IsNullOrEmpty(farms) || EnumerableHelper.IsNullOrEmpty(farmGroupsToDelete))
				return br;

			// The farm updates and the group deletions share one session, so they are committed
			// together or not at all.
			using (var dal = new DataAccessSession<SqlDataExceptionHandler<FarmGroup>>(connect, br))
			{
				// The farms are moved to their new groups first, so the former groups no longer
				// hold them when they are deleted.
				UpdateFarms(farms, farmFilter, dal.Connection);
				// The deletion is skipped once the update has added a violation.
				if (!br.HasViolations())
					br.Merge(DeleteFarmGroups(farmGroupsToDelete, farmFilter, dal.Connection));
				
				if (br.IsSuccess)
					dal.Complete();
				else if (br.AllViolations(BusinessErrorKindsPV.SQL.FKViolation).Any())
					br.EntitiesRef[farms].IdEntity.AddValue("Id", farmGroupsToDelete.First());
			}
			return br;
		}

		private static void LoadFarmCharacteristics(FarmCollection farms, ConnectBase connect, BusinessResult br)
		{
			ParameterHelper.CheckNullParameter(farms, "farms");

			// The HashSet drops duplicate farm ids before loading. For example, three farms with
			// ids A, A and B load characteristics for A and B only.
			var ids = new HashSet<Guid>();
			foreach (var item in farms.Select(item=>item.Id))	
				ids.Add(item);
			var farmCharacteristics = DataCharacteristicDalHelper.LoadDataCharacteristic(Concept.Farm, ids, connect, br);
			// Each farm gets a list, and farms with no stored characteristics receive an empty
			// list rather than null.
			Dispatch(farms, farmCharacteristics);
		}

		private static void Dispatch(FarmCollection farms, Dictionary<Guid, List<Lanlavik.PV.Common.Characteristic.DataCharacteristic>> farmCharacteristics)
		{
			foreach (Farm farm in farms)
			{
				List<Lanlavik.PV.Common.Characteristic.DataCharacteristic> dcHolding;
				// Farms sharing an id receive the same list instance.
				farm.DataCharacteristics = farmCharacteristics.TryGetValue(farm.Id, out dcHolding) ? dcHolding : new List<Lanlavik.PV.Common.Characteristic.DataCharacteristic>();
			}
		}
		/// <summary>
		/// Saves characteristics of a collection of Farms.
		/// </summary>
		/// <param name="farms">Farms whose characteristics are saved.</param>
		/// <param name="connect">Is instance of the Connection.</param>
		/// <returns>BusinessResult</returns>
		public static BusinessResult SaveFarmCharacteristics(FarmCollection farms, ConnectBase connect)
		{
			// An empty collection returns a successful result without touching the database.
			ParameterHelper.CheckNullParameter(farms, "farms");
			
			if (farms.Count == 0)
			{
				return new BusinessResult();
			}

			// The characteristics and ids sequences are lazy projections of the same collection,
			// so they pair up by position. For example, the second DataCharacteristics belongs to
			// the second Id.
			var dataCharacteristics = farms.Select(item => item.DataCharacteristics);

			var ids = farms.Select(item => item.Id);

			return DataCharacteristicDalHelper.SaveDataCharacteristics(Concept.Farm, dataCharacteristics, ids, connect);
		}
		
		/// <summary>
		/// Load specifications for each farms id 
		/// </summary>
		/// <param name="farms">Farms to fill.</param>
		/// <param name="conn">Is instance of the Connection.</param>
		/// <param name="br">Business result.</param>
		public static void LoadSpecifications(IEnumerable<Farm> farms, ConnectBase conn, BusinessResult br)
		{
			// ToDictionary throws if the loaded results hold the same farm id twice. farms is
			// enumerated here and again in the loop below.
			var dictByFarmId = LoadSpecifications(farms.Select(item => item.Id), conn, br)
				.ToDictionary(item => item.Item1, item => item.Item2);

			foreach (var farm in farms)
			{
				// A farm with no loaded specifications gets an empty list, so Specifications is
				// never null afterwards.
				if (!dictByFarmId.TryGetValue(farm.Id, out var specifications))
					specifications = new List<FarmSpecification>();
				farm.Specifications = specifications;
			}
		}
	}
}
