/*
 * Reads and writes PV.ExclusionCause rows and their map objects through the Connect and Br
 * properties, which every operation passes to its DataAccessSession. Each method builds its SQL
 * with ExclusionCauseQueryBuilder or inline text, runs it, and completes the session only while Br
 * still reports success. A batch delete runs in a fixed order: dependent exclusion zones, SP zones
 * and Znt zones first, then the cause rows, then their map objects. Inserts, updates and deletes
 * pass SyncConcept to SyncSqlQueryService.UseContextInQuery so each command carries the current
 * sync context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Znt;

namespace Lanlavik.PV.Core.Map.Spreading
{
	public class ExclusionCauseDalService
	{
		public Connect Connect { get; set; }

		public BusinessResult Br { get; set; }

		/// <summary>
		/// Identifies exclusion causes to SyncSqlQueryService.UseContextInQuery in every insert,
		/// update and delete command of this class.
		/// </summary>
		public static SyncConcept SyncConcept
		{
			get
			{
				return SyncConcept.ExclusionCause;
			}
		}

		/// <summary>
		/// Returns the causes whose SourceId is in the given list, each paired with the raw
		/// geometry bytes of its map object. The filter is set by the SourceId overload of
		/// SetFilter, so no other criterion applies.
		/// </summary>
		internal List<ExclusionCauseMapObject> LoadExistingSourceIds(List<string> sourceIds)
		{
			ExclusionCauseQueryBuilder exclusionCauseQueryBuilder = new ExclusionCauseQueryBuilder();
			exclusionCauseQueryBuilder.Fields.Set(new string[]
			{
				"PV.ExclusionCause.Id",
				"PV.ExclusionCause.SourceId",
				"PV.ExclusionCause.MapObjectId",
				"PV.ExclusionCause.FarmGroupId",
				"PV.MapObject.BellatroWKB"
			});
			ExclusionCauseDalService.SetFilter(exclusionCauseQueryBuilder, sourceIds);
			exclusionCauseQueryBuilder.Build();
			List<ExclusionCauseMapObject> list = new List<ExclusionCauseMapObject>();
			using (DataAccessSession<SqlDataExceptionHandlerExclusionCause> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerExclusionCause>(this.Connect, this.Br))
			{
				using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(exclusionCauseQueryBuilder.Query))
				{
					exclusionCauseQueryBuilder.CopyParams(dataAccessCommand.Parameters);
					using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
					{
						while (dataAccessReaderResult.Read())
						{
							ExclusionCauseMapObject exclusionCauseMapObject = new ExclusionCauseMapObject();
							exclusionCauseMapObject.Cause = new ExclusionCause();
							exclusionCauseMapObject.Cause.Id = dataAccessReaderResult.GetValue<Guid>("Id");
							exclusionCauseMapObject.Cause.MapObjectId = dataAccessReaderResult.GetValue<Guid>("MapObjectId");
							// A NULL FarmGroupId is read as Guid.Empty. Add and Update write
							// Guid.Empty back as NULL, so Guid.Empty stands for "no farm group"
							// across this class.
							exclusionCauseMapObject.Cause.FarmGroupId = dataAccessReaderResult.GetValue<Guid?>("FarmGroupId", Guid.Empty).Value;
							exclusionCauseMapObject.Cause.SourceId = dataAccessReaderResult.GetStringValue("SourceId");
							exclusionCauseMapObject.MapObject = new PVMapObject();
							exclusionCauseMapObject.MapObject.Wkb = SqlQueryService.GetSqlBytesFromDataReader(dataAccessReaderResult, "BellatroWKB");
							list.Add(exclusionCauseMapObject);
						}
					}
					// The session is completed only when Br recorded no failure while reading.
					// Every method here follows this same pattern.
					if (this.Br.IsSuccess)
					{
						dataAccessSession.Complete();
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Clears the farm group, sheet, bounding box and id criteria so that only the SourceIds
		/// list restricts the query.
		/// </summary>
		private static void SetFilter(ExclusionCauseQueryBuilder qb, List<string> sourceIds)
		{
			qb.FarmGroupNull = false;
			qb.FarmGroupIds = null;
			qb.SheetId = null;
			qb.GeometryBounding = null;
			qb.Ids = null;
			qb.SourceIds = sourceIds;
		}

		/// <summary>
		/// Resets paging to MaxRecord -1, no MinId and no sort order. A null filter, or one without
		/// RespectThreshold, keeps those defaults.
		/// </summary>
		private void SetThreshold(ExclusionCauseQueryBuilder qb, ExclusionCauseFilter filter)
		{
			qb.MaxRecord = -1;
			qb.MinId = null;
			qb.SortingFields.Clear();
			if (filter == null)
			{
				return;
			}
			// With RespectThreshold, the row count is capped at the configured display threshold
			// and loading starts from LastLoadedId. Sorting by Id keeps successive pages in a
			// stable order. For example, a threshold of 500 gives MaxRecord 500, with MinId set to
			// the last Id the caller already holds.
			if (filter.RespectThreshold)
			{
				qb.MaxRecord = ThresholdService.GetThresholdValue(ThresholdConcept.MapPVEditMaxNumberOfExclusionCauseForDisplay, this.Connect, this.Br);
				qb.MinId = filter.LastLoadedId;
				qb.SortingFields.Add("PV.ExclusionCause.Id");
			}
		}

		/// <summary>
		/// Counts the rows matching the non-sync part of the filter. SetThreshold is never applied
		/// here, so the count ignores the display threshold even when Load would page.
		/// </summary>
		public int Count(ExclusionCauseFilter filter)
		{
			ExclusionCauseQueryBuilder exclusionCauseQueryBuilder = new ExclusionCauseQueryBuilder();
			exclusionCauseQueryBuilder.Fields.Set(new string[]
			{
				"COUNT(*)"
			});
			ExclusionCauseFilterHelper.SetFilterNoSync(exclusionCauseQueryBuilder, filter);
			exclusionCauseQueryBuilder.Build();
			int result;
			using (DataAccessSession<SqlDataExceptionHandlerExclusionCause> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerExclusionCause>(this.Connect, this.Br))
			{
				using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(exclusionCauseQueryBuilder.Query))
				{
					exclusionCauseQueryBuilder.CopyParams(dataAccessCommand.Parameters);
					int count = dataAccessCommand.ExecuteScalar().CommandResultAsInt.Value;
					if (this.Br.IsSuccess)
					{
						dataAccessSession.Complete();
					}
					result = count;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the MapObjectId of each cause whose Id is in causeIds. The list is presized to
		/// the input count, although ids with no matching row add nothing. This is the only query
		/// here that sets KeywordsPrefix to an empty string.
		/// </summary>
		public List<Guid> GetMapObjectIds(IList<Guid> causeIds)
		{
			ExclusionCauseQueryBuilder exclusionCauseQueryBuilder = new ExclusionCauseQueryBuilder();
			exclusionCauseQueryBuilder.KeywordsPrefix = string.Empty;
			exclusionCauseQueryBuilder.Fields.Set(new string[]
			{
				"PV.ExclusionCause.MapObjectId"
			});
			exclusionCauseQueryBuilder.Ids = causeIds;
			exclusionCauseQueryBuilder.Build();
			List<Guid> list = new List<Guid>(causeIds.Count);
			using (DataAccessSession<SqlDataExceptionHandlerExclusionCause> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerExclusionCause>(this.Connect, this.Br))
			{
				using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(exclusionCauseQueryBuilder.Query))
				{
					exclusionCauseQueryBuilder.CopyParams(dataAccessCommand.Parameters);
					using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
					{
						while (dataAccessReaderResult.Read())
						{
							list.Add(dataAccessReaderResult.GetValue<Guid>("MapObjectId"));
						}
					}
					if (this.Br.IsSuccess)
					{
						dataAccessSession.Complete();
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Loads causes matching the filter with their map object's business kind. A null filter is
		/// rejected, and the sync check receives whether the filter is at sync level. The sync
		/// action is read once before the query is built.
		/// </summary>
		public List<ExclusionCause> Load(ExclusionCauseFilter filter)
		{
			ParameterHelper.CheckNullParameter(filter, "filter");
			SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.Sync);
			SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
			ExclusionCauseQueryBuilder exclusionCauseQueryBuilder = new ExclusionCauseQueryBuilder();
			exclusionCauseQueryBuilder.KeywordsPrefix = "@";
			exclusionCauseQueryBuilder.Fields.Set(new string[]
			{
				"PV.ExclusionCause.Id",
				"PV.ExclusionCause.Name",
				"PV.ExclusionCause.Comment",
				"PV.ExclusionCause.MapObjectId",
				"PV.ExclusionCause.FarmGroupId",
				"PV.MapObject.ObjectBusinessKindId"
			});
			ExclusionCauseFilterHelper.SetFilterNoSync(exclusionCauseQueryBuilder, filter);
			// Unlike GetIds and Count, Load applies the threshold, so a RespectThreshold filter
			// returns at most MaxRecord rows.
			this.SetThreshold(exclusionCauseQueryBuilder, filter);
			exclusionCauseQueryBuilder.Build();
			List<ExclusionCause> list = new List<ExclusionCause>();
			using (DataAccessSession<SqlDataExceptionHandlerExclusionCause> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerExclusionCause>(this.Connect, this.Br))
			{
				using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(exclusionCauseQueryBuilder.Query))
				{
					exclusionCauseQueryBuilder.CopyParams(dataAccessCommand.Parameters);
					// MaxRecord from SetThreshold is passed on to CompleteQuery along with the
					// table and key column.
					SqlQueryService.CompleteQuery(dataAccessCommand, "PV.ExclusionCause", "Id", exclusionCauseQueryBuilder.MaxRecord, null);
					using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
					{
						while (dataAccessReaderResult.Read())
						{
							ExclusionCause exclusionCause = new ExclusionCause();
							exclusionCause.Id = dataAccessReaderResult.GetValue<Guid>("Id");
							// For a Delete sync action, only Id is filled and the other properties
							// keep their defaults.
							if (syncAction != SyncAction.Delete)
							{
								exclusionCause.Name = dataAccessReaderResult.GetValue<string>("Name", null);
								exclusionCause.Comment = dataAccessReaderResult.GetValue<string>("Comment", null);
								exclusionCause.MapObjectId = dataAccessReaderResult.GetValue<Guid>("MapObjectId");
								exclusionCause.FarmGroupId = dataAccessReaderResult.GetValue<Guid?>("FarmGroupId", Guid.Empty).Value;
								exclusionCause.ObjectBusinessKindId = dataAccessReaderResult.GetValue<Guid>("ObjectBusinessKindId");
							}
							list.Add(exclusionCause);
						}
						// At sync level, the loaded list and MaxRecord go to SaveLastEntityId,
						// keyed by each cause's Id. This happens inside the reader block, after
						// every row has been read.
						if (filter.FilterInfoLevels == FilterInfoLevels.Sync)
						{
							SyncSqlQueryService.SaveLastEntityId<ExclusionCause, Guid>(list, (ExclusionCause item) => item.Id, exclusionCauseQueryBuilder.MaxRecord);
						}
					}
					if (this.Br.IsSuccess)
					{
						dataAccessSession.Complete();
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Returns only the Ids matching the filter. A null filter is rejected. The filter itself,
		/// not a MaxRecord value, is passed to CompleteQuery, and no threshold is set.
		/// </summary>
		public List<Guid> GetIds(ExclusionCauseFilter filter)
		{
			ParameterHelper.CheckNullParameter(filter, "filter");
			SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.Sync);
			ExclusionCauseQueryBuilder exclusionCauseQueryBuilder = new ExclusionCauseQueryBuilder();
			exclusionCauseQueryBuilder.KeywordsPrefix = "@";
			exclusionCauseQueryBuilder.Fields.Set(new string[]
			{
				"PV.ExclusionCause.Id"
			});
			ExclusionCauseFilterHelper.SetFilterNoSync(exclusionCauseQueryBuilder, filter);
			exclusionCauseQueryBuilder.Build();
			List<Guid> list = new List<Guid>();
			using (DataAccessSession<SqlDataExceptionHandlerExclusionCause> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerExclusionCause>(this.Connect, this.Br))
			{
				using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(exclusionCauseQueryBuilder.Query))
				{
					exclusionCauseQueryBuilder.CopyParams(dataAccessCommand.Parameters);
					SqlQueryService.CompleteQuery(dataAccessCommand, "PV.ExclusionCause", "Id", filter);
					using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
					{
						while (dataAccessReaderResult.Read())
						{
							list.Add(dataAccessReaderResult.GetValue<Guid>("Id"));
						}
					}
					if (this.Br.IsSuccess)
					{
						dataAccessSession.Complete();
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Inserts one row per cause, each with its own command in a single session. A null
		/// sequence does nothing. The domain id is read once and stamped on every row.
		/// </summary>
		public void Add(IEnumerable<ExclusionCause> causes)
		{
			if (causes == null)
			{
				return;
			}
			using (DataAccessSession<SqlDataExceptionHandlerExclusionCause> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerExclusionCause>(this.Connect, this.Br))
			{
				string sql = "\r\nINSERT INTO PV.ExclusionCause\r\n    (Id, DomainId, Name, Comment, MapObjectId, FarmGroupId, SourceId)\r\nVALUES\r\n    (@Id, @DomainId, @Name, @Comment, @MapObjectId, @FarmGroupId,  @SourceId)\r\n";
				int currentDomainId = SqlQueryService.GetCurrentDomainId();
				foreach (ExclusionCause exclusionCause in causes)
				{
					using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(sql))
					{
						dataAccessCommand.ClearParams();
						dataAccessCommand.SetParam("@Id", exclusionCause.Id);
						dataAccessCommand.SetParam("@DomainId", currentDomainId);
						dataAccessCommand.SetParam("@Name", exclusionCause.Name);
						dataAccessCommand.SetParam("@Comment", exclusionCause.Comment);
						dataAccessCommand.SetParam("@MapObjectId", exclusionCause.MapObjectId);
						// Guid.Empty is written as NULL to match how the loaders read a NULL
						// FarmGroupId back.
						if (exclusionCause.FarmGroupId == Guid.Empty)
						{
							dataAccessCommand.SetParam("@FarmGroupId", (Guid?)null);
						}
						else
						{
							dataAccessCommand.SetParam("@FarmGroupId", exclusionCause.FarmGroupId);
						}
						dataAccessCommand.SetParam("@SourceId", exclusionCause.SourceId);
						SyncSqlQueryService.UseContextInQuery(ExclusionCauseDalService.SyncConcept, dataAccessCommand);
						dataAccessCommand.ExecuteNonQuery();
					}
				}
				if (this.Br.IsSuccess)
				{
					dataAccessSession.Complete();
				}
			}
		}

		/// <summary>
		/// Map objects are inserted before the cause rows that reference them by MapObjectId. The
		/// SheetId of the first item's map object is used for the whole batch. A null or empty list
		/// does nothing.
		/// </summary>
		public void Add(IList<ExclusionCauseMapObject> causes)
		{
			if (causes == null || causes.Count == 0)
			{
				return;
			}
			new MapObjectDalService().AddMapObjects(causes[0].MapObject.SheetId, causes.Select((ExclusionCauseMapObject item) => item.MapObject).ToList<PVMapObject>(), this.Connect, this.Br, MapObjectTables.None);
			this.Add(from item in causes
			select item.Cause);
		}

		/// <summary>
		/// Order matters here. Zones that depend on these causes are removed first, each through
		/// its own DAL service sharing Connect and Br. A null or empty list does nothing.
		/// </summary>
		public void Delete(List<Guid> ids)
		{
			if (ids == null || ids.Count == 0)
			{
				return;
			}
			this.DeleteDependantExclusionZone(ids);
			this.DeleteDependantExclusionSpZone(ids);
			this.DeleteDependantExclusionZntZone(ids);
			using (DataAccessSession<SqlDataExceptionHandlerExclusionCause> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerExclusionCause>(this.Connect, this.Br))
			{
				// Map object ids are collected before the DELETE, because once the cause rows are
				// gone their MapObjectId values can no longer be looked up.
				List<Guid> mapObjectIds = this.GetMapObjectIds(ids);
				// The ids travel as a table parameter, and DomainId limits the delete to rows of
				// the current domain.
				using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand("\r\nDELETE FROM PV.ExclusionCause\r\nWHERE Id IN (SELECT Id FROM @Ids) AND DomainId = @DomainId\r\n"))
				{
					int currentDomainId = SqlQueryService.GetCurrentDomainId();
					dataAccessCommand.ClearParams();
					dataAccessCommand.Parameters.Add(SqlQueryService.CreateTableParameter<Guid>("@Ids", ids));
					dataAccessCommand.SetParam("@DomainId", currentDomainId);
					SyncSqlQueryService.UseContextInQuery(ExclusionCauseDalService.SyncConcept, dataAccessCommand);
					dataAccessCommand.ExecuteNonQuery();
				}
				// The map objects are removed only after their cause rows, and they share the same
				// session.
				new MapObjectDalService().DeleteMapObjects(mapObjectIds, this.Connect, this.Br, MapObjectTables.None);
				if (this.Br.IsSuccess)
				{
					dataAccessSession.Complete();
				}
			}
		}

		/// <summary>
		/// Deletes every cause matching the filter by collecting its Ids and passing them to the
		/// list overload, which also removes zones and map objects.
		/// </summary>
		public void Delete(ExclusionCauseFilter filter)
		{
			using (DataAccessSession<SqlDataExceptionHandlerExclusionCause> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerExclusionCause>(this.Connect, this.Br))
			{
				// At sync level, the loading mode is set to Deleted while the Ids are collected.
				// It is then set to Added before the actual delete, whatever value it had before.
				if (filter.FilterInfoLevels == FilterInfoLevels.Sync)
				{
					SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Deleted;
				}
				List<Guid> ids = this.GetIds(filter);
				if (filter.FilterInfoLevels == FilterInfoLevels.Sync)
				{
					SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Added;
				}
				this.Delete(ids);
				if (this.Br.IsSuccess)
				{
					dataAccessSession.Complete();
				}
			}
		}

		/// <summary>
		/// Removes exclusion zones whose ExclusionCauseIds match, sharing Connect and Br so any
		/// failure is recorded in the same result.
		/// </summary>
		private void DeleteDependantExclusionZone(List<Guid> causeIds)
		{
			ExclusionZoneFilter exclusionZoneFilter = new ExclusionZoneFilter();
			exclusionZoneFilter.ExclusionCauseIds = causeIds;
			new ExclusionZoneDalService
			{
				Connect = this.Connect,
				Br = this.Br
			}.Delete(exclusionZoneFilter);
		}

		/// <summary>
		/// Same as above, for SP exclusion zones.
		/// </summary>
		private void DeleteDependantExclusionSpZone(List<Guid> causeIds)
		{
			ExclusionSPZoneFilter exclusionSPZoneFilter = new ExclusionSPZoneFilter();
			exclusionSPZoneFilter.ExclusionCauseIds = causeIds;
			new ExclusionSPZoneDalService
			{
				Connect = this.Connect,
				Br = this.Br
			}.Delete(exclusionSPZoneFilter);
		}

		/// <summary>
		/// Same as above, for Znt exclusion zones.
		/// </summary>
		private void DeleteDependantExclusionZntZone(List<Guid> causeIds)
		{
			ExclusionZntZoneFilter exclusionZntZoneFilter = new ExclusionZntZoneFilter();
			exclusionZntZoneFilter.ExclusionCauseIds = causeIds;
			new ExclusionZntZoneDalService
			{
				Connect = this.Connect,
				Br = this.Br
			}.Delete(exclusionZntZoneFilter);
		}

		/// <summary>
		/// Updates name, comment, map object and farm group per cause, one command each in a single
		/// session. A null sequence does nothing. SourceId is never changed here. A cause outside
		/// the current domain matches no row.
		/// </summary>
		public void Update(IEnumerable<ExclusionCause> causes)
		{
			if (causes == null)
			{
				return;
			}
			using (DataAccessSession<SqlDataExceptionHandlerExclusionCause> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerExclusionCause>(this.Connect, this.Br))
			{
				string sql = "\r\nUPDATE PV.ExclusionCause\r\nSET Name = @Name, Comment = @Comment, MapObjectId = @MapObjectId, FarmGroupId = @FarmGroupId\r\nWHERE Id = @Id AND DomainId = @DomainId\r\n";
				int currentDomainId = SqlQueryService.GetCurrentDomainId();
				foreach (ExclusionCause exclusionCause in causes)
				{
					using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(sql))
					{
						dataAccessCommand.ClearParams();
						dataAccessCommand.SetParam("@Id", exclusionCause.Id);
						dataAccessCommand.SetParam("@DomainId", currentDomainId);
						dataAccessCommand.SetParam("@Name", exclusionCause.Name);
						dataAccessCommand.SetParam("@Comment", exclusionCause.Comment);
						dataAccessCommand.SetParam("@MapObjectId", exclusionCause.MapObjectId);
						// As in Add, Guid.Empty becomes a NULL FarmGroupId.
						if (exclusionCause.FarmGroupId == Guid.Empty)
						{
							dataAccessCommand.SetParam("@FarmGroupId", (Guid?)null);
						}
						else
						{
							dataAccessCommand.SetParam("@FarmGroupId", exclusionCause.FarmGroupId);
						}
						SyncSqlQueryService.UseContextInQuery(ExclusionCauseDalService.SyncConcept, dataAccessCommand);
						dataAccessCommand.ExecuteNonQuery();
					}
				}
				if (this.Br.IsSuccess)
				{
					dataAccessSession.Complete();
				}
			}
		}

		/// <summary>
		/// Null map objects and null causes are skipped independently, so an item can update only
		/// its geometry or only its cause row. The SheetId of the first non-null map object is used
		/// for the whole map object batch.
		/// </summary>
		public void Update(IList<ExclusionCauseMapObject> causes)
		{
			if (causes == null || causes.Count == 0)
			{
				return;
			}
			List<PVMapObject> list = (from item in causes.Select((ExclusionCauseMapObject item) => item.MapObject)
			where item != null
			select item).ToList<PVMapObject>();
			if (list.Any<PVMapObject>())
			{
				new MapObjectDalService().UpdateMapObjects(list, list[0].SheetId, false, this.Connect, this.Br, MapObjectTables.None, true);
			}
			this.Update(from item in causes.Select((ExclusionCauseMapObject item) => item.Cause)
			where item != null
			select item);
		}

		/// <summary>
		/// Clears every criterion, including MapObjectIds, before applying the sync filter. A null
		/// filter leaves the query unrestricted by these fields. Farm group and id lists are copied
		/// only when the filter reports that it has them.
		/// </summary>
		internal static void SetFilter(ExclusionCauseQueryBuilder qb, SyncFilter syncFilter)
		{
			qb.FarmGroupNull = false;
			qb.FarmGroupIds = null;
			qb.SheetId = null;
			qb.GeometryBounding = null;
			qb.Ids = null;
			qb.MapObjectIds = null;
			if (syncFilter == null)
			{
				return;
			}
			qb.FarmGroupNull = false;
			if (syncFilter.HaveFarmGroups)
			{
				qb.FarmGroupIds = syncFilter.FarmGroupIds;
			}
			if (syncFilter.HaveIdsToLoad)
			{
				qb.Ids = syncFilter.IdsToLoad;
			}
		}
	}
}
