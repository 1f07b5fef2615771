/*
 * Reads and writes excluded spreading areas and their cause rows (PV.ExcludedSPArea and
 * PV.ExcludedSPAreaParameter) for counting, loading, deleting, inserting and sync. Every method
 * opens its own DataAccessSession on the shared Connect and records outcomes in the shared Br,
 * completing the session only while Br reports success, so one failure stops later completes.
 * Queries are built with ExcludedSPAreaQueryBuilder, filled from either an ExcludedSPAreaFilter or
 * a SyncFilter. The sync path pages through changed spreading units by threshold and resumes from
 * the last saved entity id. Deletes and inserts also maintain the linked map objects in the
 * spreading map object tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;

namespace Lanlavik.PV.Core.Map.Spreading
{
	internal class ExcludedSPAreaDalService
	{
		/// <summary>
		/// Default sync concept, used by Delete when no sync context is current and passed to
		/// MapObjectDalService in that case.
		/// </summary>
		public static SyncConcept SyncConcept => SyncConcept.SpreadingUnitBookConcept;
		public BusinessResult Br { get; internal set; }

		public Connect Connect { get; internal set; }

		/// <summary>
		/// Clears the builder's filter first, so only farm groups and explicit ids from the sync
		/// filter restrict the query; with neither present, nothing is filtered.
		/// </summary>
		public static void SetFilter(ExcludedSPAreaQueryBuilder qb, SyncFilter syncFilter)
		{
			ExcludedSPAreaFilterHelper.ClearFilter(qb);
			if (syncFilter.HaveFarmGroups)
				qb.FarmGroupIds = syncFilter.FarmGroupIds;
			if (syncFilter.HaveIdsToLoad)
				qb.Ids = syncFilter.IdsToLoad;
		}

		/// <summary>
		/// Always resets MinId and MaxRecord first, so a builder reused from an earlier query loses
		/// its paging; a null filter leaves it unpaged. With RespectThreshold, it pages by id: at
		/// most the threshold count of rows with ids after LastLoadedId, sorted by Id so the next
		/// page can start where this one ended.
		/// </summary>
		private void SetThreshold(ExcludedSPAreaQueryBuilder qb, ExcludedSPAreaFilter filter)
		{
			qb.MinId = null;
			qb.MaxRecord = -1;
			if (filter is null)
				return;
			if (filter.RespectThreshold)
			{
				qb.MaxRecord = ThresholdService.GetThresholdValue(ThresholdConcept.SpreadingUnitBook, this.Connect, Br);
				qb.MinId = filter.LastLoadedId;
				qb.SortingFields.Add("PV.ExcludedSPArea.Id");
			}
		}

		/// <summary>
		/// Runs COUNT(*) with the same filter logic as Load but without threshold paging, so it
		/// counts all matching rows, not one page.
		/// </summary>
		public int Count(ExcludedSPAreaFilter filter)
		{
			ExcludedSPAreaQueryBuilder qb = new ExcludedSPAreaQueryBuilder();
			qb.Fields.Set("COUNT(*)");
			ExcludedSPAreaFilterHelper.SetFilter(qb, filter, null);
			qb.Build();
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
				{
					qb.CopyParams(cmd.Parameters);
					int count = cmd.ExecuteScalar().CommandResultAsInt.Value;
					if (Br.IsSuccess)
						session.Complete();
					return count;
				}
			}
		}

		/// <summary>
		/// Resolves the filter to area ids, then deletes them through Delete(IList&lt;Guid&gt;),
		/// which removes their cause rows and map objects too.
		/// </summary>
		public void Delete(ExcludedSPAreaFilter filter)
		{
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			{
				List<Guid> ids = GetIds(filter);
				Delete(ids);
				if (Br.IsSuccess)
					session.Complete();
			}
		}

		/// <summary>
		/// Empty or null input returns without opening a session.
		/// </summary>
		public void Delete(IList<Guid> ids)
		{
			if (ids == null || ids.Count == 0)
				return;
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			{
				// Map object ids are read before the area rows are deleted, since those rows hold
				// the only link to them.
				List<Guid> mapObjectIds = GetMapObjectIds(ids);
				// Uses the concept of the current sync context when one exists, otherwise the
				// class default; the same value drives the delete context and the map object
				// deletion.
				SyncConcept synConcept = SyncSqlQueryService.CurrentSyncContext != null ?
					SyncSqlQueryService.CurrentSyncContext.SyncConcept : SyncConcept;
				MapObjectDalService.LockMapObjectTable(session, MapObjectTables.Spreading);
				using (DataAccessCommand cmdDelete = session.CreateSqlCommand(@"
DELETE EA
FROM PV.ExcludedSPArea EA WITH (FORCESEEK)
    INNER JOIN @Ids I ON (EA.DomainId = @DomainId AND EA.Id = I.Id);
"))
				{
					// Both commands exist together, but cause rows are deleted first and area rows
					// second, so each cause row is removed before the area it points to.
					using (DataAccessCommand cmdDeleteParameters = session.CreateSqlCommand(@"
DELETE EAP
FROM PV.ExcludedSPAreaParameter EAP WITH (FORCESEEK)
    INNER JOIN @ExcludedSPAreaIds I ON (EAP.DomainId = @DomainId AND EAP.ExcludedSPAreaId = I.Id);
"))
					{
						cmdDeleteParameters.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						cmdDeleteParameters.Parameters.Add(SqlQueryService.CreateTableParameter("@ExcludedSPAreaIds", ids));
						cmdDeleteParameters.ExecuteNonQuery();
						cmdDelete.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						cmdDelete.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", ids));
						// Only the area delete carries the sync context; the cause-row delete does
						// not.
						SyncSqlQueryService.UseContextInQuery(synConcept, cmdDelete);
						cmdDelete.ExecuteNonQuery();
					}
				}
				// Map objects are removed last, using the ids captured before the area rows
				// disappeared.
				new MapObjectDalService(synConcept).DeleteMapObjects(mapObjectIds, Connect, Br, MapObjectTables.Spreading);
				if (Br.IsSuccess)
					session.Complete();
			}
		}

		/// <summary>
		/// Returns one MapObjectId per matching area row, in reader order; the list is presized to
		/// the input count.
		/// </summary>
		public List<Guid> GetMapObjectIds(IList<Guid> excludedSPAreaIds)
		{
			ExcludedSPAreaQueryBuilder areaQb = new ExcludedSPAreaQueryBuilder();
			areaQb.KeywordsPrefix = string.Empty;
			areaQb.Fields.Set("PV.ExcludedSPArea.MapObjectId");
			areaQb.TableHints.Add(new TableHint("PV.ExcludedSPArea"));
			areaQb.Ids = excludedSPAreaIds;
			areaQb.Build();
			List<Guid> mapObjectIds = new List<Guid>(excludedSPAreaIds.Count);
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(areaQb.Query))
				{
					areaQb.CopyParams(cmd.Parameters);
					using (DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							mapObjectIds.Add(reader.GetValue<Guid>("MapObjectId"));
						}
					}
					if (Br.IsSuccess)
						session.Complete();
					return mapObjectIds;
				}
			}
		}

		/// <summary>
		/// Selects only area ids matching the filter, with no threshold paging, for use by
		/// Delete(filter).
		/// </summary>
		private List<Guid> GetIds(ExcludedSPAreaFilter filter)
		{
			ExcludedSPAreaQueryBuilder qb = new ExcludedSPAreaQueryBuilder();
			qb.KeywordsPrefix = string.Empty;
			qb.Fields.Set("PV.ExcludedSPArea.Id");
			ExcludedSPAreaFilterHelper.SetFilter(qb, filter, null);
			qb.Build();
			List<Guid> ids = new List<Guid>();
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
				{
					qb.CopyParams(cmd.Parameters);
					using (DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							ids.Add(reader.GetValue<Guid>("Id"));
						}
					}
					if (Br.IsSuccess)
						session.Complete();
					return ids;
				}
			}
		}

		/// <summary>
		/// Does nothing if Br already holds a failure. Loads in two queries: first the areas with
		/// their farm, business kind and surface, then their causes, attached by area id.
		/// </summary>
		public void Load(ExcludedSPAreaFilter filter, ICollection<ExcludedSPArea> dst)
		{
			if (!Br.IsSuccess)
				return;
			List<ExcludedSPArea> excludedAreas = new();
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			{
				ExcludedSPAreaQueryBuilder qb = new ExcludedSPAreaQueryBuilder();
				qb.Fields.Set("PV.ExcludedSPArea.Id",
					"PV.ExcludedSPArea.MapObjectId",
					"PV.ExcludedSPArea.SPEKindId",
					"PV.ExcludedSPArea.SpreadingUnitId",
					"PV.ExcludedSPArea.BadAbilityId",
					"PV.SpreadingUnit.FarmId",
					"PV.MapObject.ObjectBusinessKindId",
					"PV.MapObject.MapSurface");
				ExcludedSPAreaFilterHelper.SetFilter(qb, filter, null);
				SetThreshold(qb, filter);
				qb.Build();
				using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
				{
					qb.CopyParams(cmd.Parameters);
					using (DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						ExcludedSPArea exSPArea = null;
						while (reader.Read())
						{
							Guid id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
							exSPArea = new ExcludedSPArea()
							{
								Id = id,
								ObjectBusinessKindId = reader.GetValue<Guid>("ObjectBusinessKindId"),
								MapObjectId = reader.GetValue<Guid>("MapObjectId"),
								SpreadingUnitId = reader.GetValue<Guid>("SpreadingUnitId"),
								SPEKindId = reader.GetValue<Guid>("SPEKindId"),
								FarmId = reader.GetValue<Guid>("FarmId"),
								BadAbility = (SpreadingAbilities?)reader.GetNullableValue<int>("BadAbilityId"),
								ExclusionCauses = new()
							};
							// Each area goes both to the local list, used to attach causes, and to
							// the caller's collection, so dst sees causes added after this loop.
							excludedAreas.Add(exSPArea);
							dst.Add(exSPArea);
						}
					}
				}
				if (excludedAreas.Count > 0)
				{
					// ToDictionary throws on a duplicate key, so the first query must yield each
					// area id once.
					Dictionary<Guid, ExcludedSPArea> exAreaDic = excludedAreas.ToDictionary(item => item.Id);
					qb.Fields.Set("PV.ExcludedSPArea.Id",
						"PV.ExcludedSPAreaParameter.CauseBusinessKindId",
						"PV.ExcludedSPAreaParameter.Distance");
					// The builder is reused, so paging is cleared and ids are pinned to the loaded
					// areas; every area from the first page gets its causes even if the threshold
					// cut the first query.
					SetThreshold(qb, null);
					qb.Ids = exAreaDic.Keys.ToList();
					qb.Build();
					using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
					{
						qb.CopyParams(cmd.Parameters);
						using (DataAccessReaderResult reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								Guid id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
								// Rows whose id is not among the loaded areas are skipped.
								if (exAreaDic.TryGetValue(id, out ExcludedSPArea area))
								{
									ExcludedSPAreaCause exCause = new()
									{
										Distance = reader.GetNullableValue<double>("Distance"),
										ObjectKindId = reader.GetValue<Guid>("CauseBusinessKindId")
									};
									area.ExclusionCauses.Add(exCause);
								}
							}
						}
					}
				}
				if (Br.IsSuccess)
					session.Complete();
			}
		}

		/// <summary>
		/// Returns one page of changed spreading units, each with its excluded areas and their
		/// causes. The page size is the SpreadingUnitBook threshold, applied to spreading unit ids
		/// rather than area rows.
		/// </summary>
		public List<SpreadingUnitExcludedAreasSync> GetAddedOrUpdatedSync(SyncFilter filter)
		{
			using (DataAccessSession<SqlDataExceptionHandler<object>> session =
				new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			{
				int maxRecord = ThresholdService.GetThresholdValue(ThresholdConcept.SpreadingUnitBook,
					session.Connection as Connect, Br);
				List<Guid> ids = GetAddedOrUpdatedSpreadingUnitIdsSync(filter, maxRecord);
				ExcludedSPAreaQueryBuilder qb = new ExcludedSPAreaQueryBuilder();
				qb.Fields.Set("PV.ExcludedSPArea.Id",
					"PV.ExcludedSPArea.SpreadingUnitId",
					"PV.ExcludedSPArea.MapObjectId",
					"PV.ExcludedSPArea.SPEKindId",
					"PV.ExcludedSPArea.BadAbilityId",
					"PV.ExcludedSPAreaParameter.CauseBusinessKindId",
					"PV.ExcludedSPAreaParameter.Distance");
				// The grouping loop below depends on this order: rows of one unit are contiguous,
				// and within it rows of one area are contiguous.
				qb.SortingFields.Set("PV.ExcludedSPArea.SpreadingUnitId", "PV.ExcludedSPArea.Id");
				qb.SpreadingUnitIds = ids;
				qb.Build();
				List<SpreadingUnitExcludedAreasSync> spreadingUnits = new();
				SpreadingUnitExcludedAreasSync spreadingUnit = null;
				ExcludedSPAreaSync excludedArea = null;
				using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
				{
					qb.CopyParams(cmd.Parameters);
					using (DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							Guid speId = reader.GetValue<Guid>("SpreadingUnitId");
							// Starts a new unit when the unit id changes and resets the current
							// area, so the area comparison only happens within the same unit. For
							// rows (U1,A1,c1), (U1,A1,c2), (U1,A2,c3), (U2,A3,c4) the result is U1
							// with A1[c1,c2] and A2[c3], then U2 with A3[c4].
							if (spreadingUnit == null || spreadingUnit.SpreadingUnitId != speId)
							{
								spreadingUnit = new SpreadingUnitExcludedAreasSync()
								{
									SpreadingUnitId = speId,
									Areas = new List<ExcludedSPAreaSync>()
								};
								spreadingUnits.Add(spreadingUnit);
								excludedArea = null;
							}
							Guid exId = reader.GetValue<Guid>("Id");
							if (excludedArea == null || excludedArea.Id != exId)
							{
								excludedArea = new ExcludedSPAreaSync()
								{
									Id = exId,
									MapObjectId = reader.GetValue<Guid>("MapObjectId"),
									SPEKindId = reader.GetValue<Guid>("SPEKindId"),
									BadAbility = (SpreadingAbilities?)reader.GetNullableValue<int>("BadAbilityId"),
									Causes = new()
								};
								spreadingUnit.Areas.Add(excludedArea);
							}
							// Every row adds one cause to the current area, since each row is one
							// area/parameter pair.
							ExcludedSPAreaCause cause = new ExcludedSPAreaCause()
							{
								Distance = reader.GetNullableValue<double>("Distance"),
								ObjectKindId = reader.GetValue<Guid>("CauseBusinessKindId")
							};
							excludedArea.Causes.Add(cause);
						}
						// Saves the last spreading unit id of this page, which
						// GetAddedOrUpdatedSpreadingUnitIdsSync reads back as its lower bound on
						// the next call.
						SyncSqlQueryService.SaveLastEntityId(spreadingUnits,
							(SpreadingUnitExcludedAreasSync item) => item.SpreadingUnitId, maxRecord);
					}
				}
				if (Br.IsSuccess)
					session.Complete();
				return spreadingUnits;
			}
		}

		/// <summary>
		/// Lists distinct changed spreading unit ids in ascending order, at most threshold of them,
		/// starting after the last id saved by the previous sync page.
		/// </summary>
		private List<Guid> GetAddedOrUpdatedSpreadingUnitIdsSync(SyncFilter filter, int threshold)
		{
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			{
				ExcludedSPAreaQueryBuilder qb = new ExcludedSPAreaQueryBuilder();
				qb.Distinct = true;
				qb.Fields.Set("PV.ExcludedSPArea.SpreadingUnitId");
				qb.SortingFields.Set("PV.ExcludedSPArea.SpreadingUnitId");
				qb.MaxRecord = threshold;
				SetFilter(qb, filter);
				// new Guid(string) throws if CurrentLastEntityId is not a valid Guid string.
				qb.MinSpreadingUnitId = new Guid(SyncSqlQueryService.CurrentLastEntityId);
				qb.Build();
				// The query is assembled by hand from the builder's parts so the change-table join
				// sits between FROM and WHERE; qb.Query is not used here.
				string joinChanges = SyncSqlQueryService.GetJoinChangeTableQueryPart("PV.ExcludedSPArea");
				string query = $@"
{qb.Select}{qb.From}{joinChanges}
{qb.Where}{qb.OrderBy}
";
				query = SyncSqlQueryService.CommentQuery(query);
				List<Guid> ids = new List<Guid>();
				using (DataAccessCommand cmd = session.CreateSqlCommand(query))
				{
					qb.CopyParams(cmd.Parameters);
					using (DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							ids.Add(reader.GetValue<Guid>("SpreadingUnitId"));
						}
					}
				}
				if (Br.IsSuccess)
					session.Complete();
				return ids;
			}
		}

		/// <summary>
		/// Selects area ids under the sync filter; CompleteQuery then adapts the command for
		/// PV.ExcludedSPArea ids and the threshold, and the last returned id is saved for the next
		/// call.
		/// </summary>
		public List<Guid> GetDeletedSync(SyncFilter filter)
		{
			ExcludedSPAreaQueryBuilder qb = new ExcludedSPAreaQueryBuilder();
			// Unlike the other queries, keywords here are prefixed with "@".
			qb.KeywordsPrefix = "@";
			qb.Fields.Set("PV.ExcludedSPArea.Id");
			SetFilter(qb, filter);
			qb.Build();
			List<Guid> ids = new List<Guid>();
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
				{
					int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.SpreadingUnitBook, session.Connection as Connect, Br);
					qb.CopyParams(cmd.Parameters);
					SqlQueryService.CompleteQuery(cmd, "PV.ExcludedSPArea", "Id", threshold, null);
					using (DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							ids.Add(reader.GetValue<Guid>("Id"));
						}
					}
					SyncSqlQueryService.SaveLastEntityId(ids, threshold);
					if (Br.IsSuccess)
						session.Complete();
					return ids;
				}
			}
		}

		/// <summary>
		/// Inserts each area, then one parameter row per exclusion cause, each with a fresh Guid.
		/// The domain id is read once and shared by all rows. A null BadAbility is stored as null
		/// through the int? cast.
		/// </summary>
		public void Add(IEnumerable<ExcludedSPArea> areas)
		{
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			{
				string sqlInsertArea = @"INSERT INTO PV.ExcludedSPArea
    (Id, DomainId, MapObjectId, SpreadingUnitId, SPEKindId, BadAbilityId)
VALUES
    (@Id, @DomainId, @MapObjectId, @SpreadingUnitId, @SPEKindId, @BadAbilityId)";

				string sqlInsertAreaParameter = @"INSERT INTO PV.ExcludedSPAreaParameter
    (Id, DomainId, Distance, CauseBusinessKindId, ExcludedSPAreaId)
VALUES
    (@Id, @DomainId, @Distance, @CauseBusinessKindId, @ExcludedSPAreaId)";

				int domainId = SqlQueryService.GetCurrentDomainId(true);
				foreach (ExcludedSPArea area in areas)
				{
					using (DataAccessCommand cmd = session.CreateSqlCommand(sqlInsertArea))
					{
						cmd.ClearParams();
						cmd.SetParam("@Id", area.Id);
						cmd.SetParam("@DomainId", domainId);
						cmd.SetParam("@MapObjectId", area.MapObjectId);
						cmd.SetParam("@SpreadingUnitId", area.SpreadingUnitId);
						cmd.SetParam("@SPEKindId", area.SPEKindId);
						cmd.SetParam("@BadAbilityId", (int?)area.BadAbility);
						// Only the area insert carries the sync context; cause inserts do not.
						SyncSqlQueryService.UseContextInQuery(SyncConcept.SpreadingUnitBookConcept, cmd);
						cmd.ExecuteNonQuery();
						// The parameter command is created once per area and its parameters are
						// cleared before each cause, so no value leaks from the previous cause.
						using (DataAccessCommand cmdParameter = session.CreateSqlCommand(sqlInsertAreaParameter))
						{
							foreach (ExcludedSPAreaCause cause in area.ExclusionCauses)
							{
								cmdParameter.ClearParams();
								cmdParameter.SetParam("@Id", Guid.NewGuid());
								cmdParameter.SetParam("@DomainId", domainId);
								cmdParameter.SetParam("@Distance", cause.Distance);
								cmdParameter.SetParam("@CauseBusinessKindId", cause.ObjectKindId);
								cmdParameter.SetParam("@ExcludedSPAreaId", area.Id);
								cmdParameter.ExecuteNonQuery();
							}
						}
					}
				}
				if (Br.IsSuccess)
					session.Complete();
			}
		}

		/// <summary>
		/// Null or empty input returns. Map objects are inserted first, all under the sheet of the
		/// first item, then the areas that reference them by MapObjectId.
		/// </summary>
		public void Add(IList<ExcludedSPAreaMapObject> areas)
		{
			if (areas.IsNullOrEmpty())
				return;
			MapObjectDalService mapDal = new MapObjectDalService();
			mapDal.AddMapObjects(areas[0].MapObject.SheetId, areas.Select(item => item.MapObject).ToList(),
				Connect, Br, MapObjectTables.Spreading);
			Add(areas.Select(item => item.ExcludedSPArea));
		}
	}
}
