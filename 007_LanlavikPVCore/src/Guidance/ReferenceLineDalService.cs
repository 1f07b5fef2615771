/*
 * Reads and writes reference lines in the PV.ReferenceLine table and keeps their map objects in
 * step through MapObjectDalService. Each write runs inside a TransactionScope and completes it
 * only when the BusinessResult holds no violations, so any violation rolls back the line rows and
 * the map object rows together. Loading builds its SQL from separate SELECT, FROM and WHERE
 * fragments. GetWhereQueryForLoading and GetParametersForLoadingQuery must stay in step, since
 * each parameter named in the WHERE text has to be added by the parameter method. When the filter
 * is at the Synchronization level, map object handling is skipped, and the sync context is applied
 * to every write command.
 */
using Lanlavik.Data;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Parcels.Plot;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using System.Transactions;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Guidance
{
	/// <summary>
	/// <c>Méthodes d'accès aux données des lignes de références en base de données.</c>
	/// </summary>
	public class ReferenceLineDalService
	{
		/// <summary>
		/// Concept tag passed to SyncSqlQueryService.UseContextInQuery on every insert, update and
		/// delete command in this class, so the sync layer can tell which entity each write
		/// concerns.
		/// </summary>
		public static SyncConcept SyncConcept => SyncConcept.ReferenceLine;


		/// <summary>
		///  Supprimer une liste de lignes de références à partir des données en base de données.
		/// </summary>
		/// <param name="deleteReferenceLinesMode">La manière dont on veut supprimer le RL</param>
		/// <param name="referenceLineIds">Les identifiants des RL à supprimer</param>
		/// <param name="guidanceIds">Les identifiants des guidages dont on veut supprimer les RL</param>
		/// <param name="connect">connection à la BDD transmis par les appelants</param>
		public BusinessResult DeleteReferenceLines(ReferenceLineFilter referenceLineFilter, List<Guid> guidanceIds, List<Guid> referenceLineIds, DeleteReferenceLinesMode deleteReferenceLinesMode, ConnectBase connect)
		{
			// The id list matching the chosen mode is required. The other list may be null,
			// because the switch below reads only the list for its own mode.
			if (deleteReferenceLinesMode == DeleteReferenceLinesMode.GuidanceId)
				ParameterHelper.CheckNullParameter(guidanceIds, "guidanceIds");

			if (deleteReferenceLinesMode == DeleteReferenceLinesMode.ReferenceLineIds)
				ParameterHelper.CheckNullParameter(referenceLineIds, "referenceLineIds");

			// Only in Synchronization mode does CheckSyncNullParameter get true. Its check applies
			// to the sync context used later by UseContextInQuery.
			SyncSqlQueryService.CheckSyncNullParameter(referenceLineFilter.FilterInfoLevels == FilterInfoLevels.Synchronization);

			var businessResult = new BusinessResult();
			// The scope option comes from the caller's connection, so a call made with an existing
			// connection can join the caller's transaction instead of opening its own.
			using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
			{
				var connectLocal = DalHelper.GetConnectLocal(connect);
				try
				{
					// Map object ids are read before the DELETE runs, because the rows that hold
					// them will no longer exist afterwards. With Undefined mode or an empty list
					// this returns an empty list.
					var referenceLineMapObjectsIds = GetReferenceLineMapObjectsIds(guidanceIds, referenceLineIds, deleteReferenceLinesMode, connectLocal);

					switch (deleteReferenceLinesMode)
					{
						case DeleteReferenceLinesMode.GuidanceId:
							// A null or empty guidance list skips the DELETE, so nothing is
							// removed and the scope can still complete.
							if (guidanceIds != null && guidanceIds.Any())
							{
								var deleteQuery = @"DELETE FROM PV.ReferenceLine
															WHERE PV.ReferenceLine.GuidanceId IN (SELECT Id FROM @GuidanceIds) 
															AND DomainId = @DomainId;";

								using (var deleteCommand = connectLocal.CreateSqlCommand(deleteQuery))
								{
									deleteCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
									deleteCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@GuidanceIds", guidanceIds));
									SyncSqlQueryService.UseContextInQuery(SyncConcept, deleteCommand);
									deleteCommand.ExecuteNonQuery();
								}
							}
							break;
						case DeleteReferenceLinesMode.ReferenceLineIds:
							if (referenceLineIds != null && referenceLineIds.Any())
							{
								// In this mode the DELETE also removes every line whose
								// RefLineAcquisitionId points at one of the given ids. A line that
								// was acquired from a deleted line therefore goes with it.
								var deleteQuery = @"DELETE FROM PV.ReferenceLine
															WHERE (PV.ReferenceLine.Id IN (SELECT Id FROM @referenceLineIds) 
                                                                OR PV.ReferenceLine.RefLineAcquisitionId IN (SELECT Id FROM @referenceLineIds))
															AND DomainId = @DomainId;";

								using (var deleteCommand = connectLocal.CreateSqlCommand(deleteQuery))
								{
									deleteCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
									deleteCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@referenceLineIds", referenceLineIds));
									SyncSqlQueryService.UseContextInQuery(SyncConcept, deleteCommand);
									deleteCommand.ExecuteNonQuery();
								}
							}
							break;
						// Undefined and any unknown mode run no DELETE. The transaction can still
						// complete, and the map object list collected above is then empty.
						case DeleteReferenceLinesMode.Undefined:
						default:
							break;
					}

					// Map objects are deleted only outside Synchronization. Map object ids
					// gathered from a GuidanceId or ReferenceLineIds delete are passed to
					// DeleteMapObjects on the same connection, so both deletions fall inside this
					// scope.
					if (referenceLineFilter == null || referenceLineFilter.FilterInfoLevels != FilterInfoLevels.Synchronization)
					{
						var mapObjectDalService = new MapObjectDalService();
						mapObjectDalService.DeleteMapObjects(referenceLineMapObjectsIds, connectLocal, businessResult, MapObjectTables.None);
					}

					// DeleteMapObjects reports problems through businessResult rather than by
					// throwing. Leaving the scope without Complete rolls back the line deletion as
					// well.
					if (!businessResult.HasViolations())
					{
						scope.Complete();
					}
				}
				catch (SqlException dbe)
				{
					//capture des violations levées par les triggers
					var analyzer = new SqlDataExceptionHandlerReferencePoint();
					// The SqlException is turned into violations on businessResult. Complete has
					// not been called on this path, so the scope rolls back.
					analyzer.Analyze(dbe, businessResult);
				}
				finally
				{
					// Presumably disposes the connection only when it was opened locally, given
					// that the caller's connect is passed alongside it.
					DalHelper.DisposeConnectLocal(connectLocal, connect);
				}
			}
			return businessResult;
		}
		/// <summary>
		/// Convenience overload with no connection; the full overload then gets its own connection
		/// from DalHelper.GetConnectLocal.
		/// </summary>
		public BusinessResult<ReferenceLineCollection> LoadReferenceLines(LoadingLevel level, List<Guid> ids, ReferenceLineFilter filter)
		{
			return LoadReferenceLines(level, ids, filter, null);
		}
		public BusinessResult<ReferenceLineCollection> LoadReferenceLines(LoadingLevel level, List<Guid> ids, ReferenceLineFilter filter,
			Progiciel.Data.Connect connect)
		{
			ParameterHelper.CheckNullParameter(filter, "filter");
			// Entities level needs the id list for the @ReferenceLineIds table parameter. The
			// other levels build their conditions from the filter instead.
			if (level == LoadingLevel.Entities) ParameterHelper.CheckNullParameter(ids, "ids");

			SyncSqlQueryService.CheckSyncNullParameter(
				filter.FilterInfoLevels == FilterInfoLevels.Synchronization);

			var businessResult = new BusinessResult<ReferenceLineCollection>();

			// Every column is aliased, and the reader below reads them by alias. Renaming an alias
			// here means renaming it in the GetXxxFromDataReader calls too.
			var selectQuery = "@SELECT PV.ReferenceLine.Id as ReferenceLineId,\r\n                                                        PV.ReferenceLine.Name as Name,\r\n                                                        PV.ReferenceLine.Comment as Comment,\r\n                                                        PV.ReferenceLine.MapObjectId as MapObjectId,\r\n                                                        PV.ReferenceLine.CurrentRefLine as CurrentRefLine,\r\n                                                        PV.ReferenceLine.Date as Date,\r\n                                                        PV.ReferenceLine.EquipmentWidth as EquipmentWidth,\r\n                                                        PV.ReferenceLine.RefLineAcquisitionId as RefLineAcquisitionId,\r\n                                                        PV.ReferenceLine.Mode as Mode,\r\n                                                        PV.ReferenceLine.PlotId as PlotId,\r\n                                                        PV.ReferenceLine.SequencingCount as SequencingCount,\r\n                                                        PV.ReferenceLine.SequencingFirstNumber as SequencingFirstNumber,\r\n                                                        PV.ReferenceLine.SequencingMode as SequencingMode,\r\n                                                        PV.ReferenceLine.SequencingOffset as SequencingOffset,\r\n                                                        PV.ReferenceLine.SequencingOneCount as SequencingOneCount,\r\n                                                        PV.ReferenceLine.SequencingToolOneWidth as SequencingToolOneWidth,\r\n                                                        PV.ReferenceLine.SequencingToolTwoWidth as SequencingToolTwoWidth,\r\n                                                        PV.ReferenceLine.SequencingTwoCount as SequencingTwoCount,\r\n                                                        PV.ReferenceLine.GuidanceId as GuidanceId ";

			// The FROM and WHERE fragments are appended in this order. CompleteQuery later
			// receives the table name and key column.
			selectQuery += GetFromQueryForLoading();
			selectQuery += GetWhereQueryForLoading(level, filter);

			ReferenceLineCollection referenceLines = new ReferenceLineCollection();
			ReferenceLine referenceLine;
			Connect connectLocal = null; //*< Connexion à la BD */

			connectLocal = DalHelper.GetConnectLocal(connect);
			try
			{
				using (SqlCommand queryCommand = connectLocal.CreateSqlCommand(selectQuery))
				{
					// Parameters are cleared before the full set is added, so that the set on the
					// command is exactly the one built for this filter and level.
					queryCommand.Parameters.Clear();

					queryCommand.Parameters.AddRange(GetParametersForLoadingQuery(filter, level, ids).ToArray());
					int threshold = 0;
					// When RespectThreshold is set, the ReferenceLine threshold is read first and
					// given to CompleteQuery. The same threshold value is later passed to
					// SaveLastEntityId in sync mode; without it, threshold stays 0.
					if (filter.RespectThreshold)
					{
						BusinessResult threshNumBusinessResult = new BusinessResult();
						threshold = ThresholdService.GetThresholdValue(ThresholdConcept.ReferenceLine, connectLocal, threshNumBusinessResult);

						businessResult.Merge(threshNumBusinessResult);
						if (businessResult.HasViolations())
						{
							// Returning here inside try still runs the finally block, so the local
							// connection is released. Value stays unset.
							return businessResult;
						}
						queryCommand.CompleteQuery("PV.ReferenceLine", "Id", threshold);
					}
					else
					{
						queryCommand.CompleteQuery("PV.ReferenceLine", "Id");
					}
					using (SqlDataReader queryReader = queryCommand.ExecuteReader())
					{
						while (queryReader.Read())
						{
							referenceLine = new ReferenceLine();
							referenceLine.Id = queryReader.GetEntityId<Guid>("ReferenceLineId");
							// For a sync Delete action only the Id is read, which leaves every
							// other property at its default.
							if (SyncSqlQueryService.GetSyncAction() != SyncAction.Delete)
							{
								referenceLine.Comment = queryReader.GetStringFromDataReader("Comment");
								referenceLine.Name = queryReader.GetStringFromDataReader("Name");
								referenceLine.MapObjectId = queryReader.GetGuidFromDataReader("MapObjectId");
								// CurrentRefLine is stored as a smallint and read with
								// GetSmallIntFromDataReader into IsCurrentRefLine; the insert and
								// update write it back with CreateSmallIntParameter.
								referenceLine.IsCurrentRefLine = queryReader.GetSmallIntFromDataReader("CurrentRefLine");
								referenceLine.Date = queryReader.GetDateFromDataReader("Date");
								referenceLine.EquipmentWidth = queryReader.GetDecimalFromDataReader("EquipmentWidth");
								referenceLine.RefLineAcquisitionId = queryReader.GetGuidFromDataReader("RefLineAcquisitionId");
								// Mode and SequencingMode are stored as int columns and cast to
								// their enums without a range check.
								referenceLine.Mode = (ReferenceLineMode)queryReader.GetIntFromDataReader("Mode");
								// PlotId and GuidanceId are read as nullable. A line may belong to
								// no plot, and a null GuidanceId marks a free line in the
								// attachment filter.
								referenceLine.PlotId = queryReader.GetNullableGuidFromDataReader("PlotId");
								referenceLine.SequencingCount = queryReader.GetIntFromDataReader("SequencingCount");
								referenceLine.SequencingFirstNumber = queryReader.GetIntFromDataReader("SequencingFirstNumber");
								referenceLine.SequencingMode = (SequencingMode)queryReader.GetIntFromDataReader("SequencingMode");
								referenceLine.SequencingOffset = queryReader.GetDecimalFromDataReader("SequencingOffset");
								referenceLine.SequencingOneCount = queryReader.GetIntFromDataReader("SequencingOneCount");
								referenceLine.SequencingToolOneWidth = queryReader.GetDecimalFromDataReader("SequencingToolOneWidth");
								referenceLine.SequencingToolTwoWidth = queryReader.GetDecimalFromDataReader("SequencingToolTwoWidth");
								referenceLine.SequencingTwoCount = queryReader.GetIntFromDataReader("SequencingTwoCount");
								referenceLine.GuidanceId = queryReader.GetNullableGuidFromDataReader("GuidanceId");
							}

							referenceLines.Add(referenceLine);
						}
						if (filter.FilterInfoLevels == FilterInfoLevels.Synchronization)
						{
							// In sync mode the collection records the last entity Id reached along
							// with the threshold, after every row has been read.
							referenceLines.SaveLastEntityId(item => item.Id, threshold);
						}
					}
				}
			}
			catch (SqlException dbe)
			{
				//capture des violations levées par les triggers
				var analyzer = new SqlDataExceptionHandlerReferencePoint();
				analyzer.Analyze(dbe, businessResult);
				// A SQL error returns the result with violations and no Value. A successful read
				// always sets Value, even when the collection is empty.
				return businessResult;
			}
			finally
			{
				DalHelper.DisposeConnectLocal(connectLocal, connect);
			}

			businessResult.Value = referenceLines;

			return businessResult;
		}

		/// <summary>
		/// Builds the parameter set matching GetWhereQueryForLoading branch for branch. A parameter
		/// named in the WHERE text but not added here makes SQL Server reject the query.
		/// </summary>
		public List<SqlParameter> GetParametersForLoadingQuery(ReferenceLineFilter filter, LoadingLevel level, List<Guid> ids)
		{
			var listSqlParameters = new List<SqlParameter>();
			// @DomainId is always added because every WHERE variant begins with the domain
			// condition.
			listSqlParameters.Add(SqlQueryService.CreateDomainIdParameter());
			// In sync mode only the farm group and ids-to-load tables are added, each only when
			// its list is non-empty, matching the sync branch of the WHERE builder.
			if (filter != null && filter.FilterInfoLevels == FilterInfoLevels.Synchronization)
			{
				if (filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
				{
					listSqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.SyncFilter.FarmGroupIds));
				}

				if (filter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
				{
					listSqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", filter.SyncFilter.IdsToLoad));
				}
			}
			else
			{
				if (filter?.DefaultFilterSettings != null)
				{
					if (!GuidHelper.IsNullOrEmpty(filter.DefaultFilterSettings.HarvestYearId))
					{
						listSqlParameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId",
							filter.DefaultFilterSettings.HarvestYearId));
					}
					else
					{
						// @HarvestYearId is always supplied when default settings exist, because the
						// default WHERE fragment always refers to it. An empty id then matches no plot.
						listSqlParameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId",
							Guid.Empty));
					}

					// @FarmIds is added even when there are no farms, because the default WHERE
					// fragment always refers to it. An empty table makes both farm subqueries
					// match nothing.
					if (filter.DefaultFilterSettings.FarmIds.IsNotNullOrEmpty())
					{
						listSqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds",
							filter.DefaultFilterSettings.FarmIds));
					}
					else
					{
						listSqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds",
							new List<Guid>()));
					}
				}

				// For Single, only ids[0] is used, so any further ids are ignored. Entities sends
				// the whole list as a table parameter.
				if (level == LoadingLevel.Single)
					listSqlParameters.Add(SqlQueryService.CreateGuidParameter("@ReferenceLineId", ids[0]));
				else if (level == LoadingLevel.Entities)
					listSqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@ReferenceLineIds", ids));
				else
				{
					// Other levels filter only by map objects and plots, and each table is added
					// only when its list is non-empty, as in the WHERE builder.
					if (filter != null && filter.MapFilter.MapObjectIds.IsNotNullOrEmpty())
					{
						listSqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@mapObjectIds", filter.MapFilter.MapObjectIds));
					}

					if (filter != null && filter.PlotIds.IsNotNullOrEmpty())
					{
						listSqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.PlotIds));
					}
				}

				// A non-null GuidanceIds list is added even when it is empty. The WHERE builder
				// then adds an IN clause that matches no row, so an empty list loads nothing
				// rather than everything.
				if (filter != null && filter.GuidanceIds != null)
				{
					listSqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@GuidanceIds", filter.GuidanceIds));
				}

			}
			return listSqlParameters;
		}

		/// <summary>
		/// Returns the WHERE fragment, which always starts with the domain condition and then adds
		/// AND clauses. Each parameter it names comes from GetParametersForLoadingQuery called with
		/// the same filter and level.
		/// </summary>
		public string GetWhereQueryForLoading(LoadingLevel level, ReferenceLineFilter filter)
		{
			var selectQuery = " @WHERE PV.ReferenceLine.DomainId = @DomainId ";
			if ((filter != null) && (filter.FilterInfoLevels == FilterInfoLevels.Synchronization))
			{
				if (filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
				{
					selectQuery += GetFarmGroupQueryForLoading();
				}

				if (filter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
				{
					selectQuery += " AND PV.ReferenceLine.Id IN (SELECT Id FROM @IdsToLoad)";
				}
			}
			else
			{
				// Default filtering for when we don't specify a synchrinisation filter
				if (filter?.DefaultFilterSettings != null)
				{
					// A line is kept when its plot lies in the chosen harvest year and farms, or
					// when its guidance is linked through PV.ActionSupport to a support whose plot
					// is in that year and those farms. The harvest year and farm conditions apply
					// on both sides of the OR.
					selectQuery += @" AND (
                                                        PV.ReferenceLine.PlotId IN (
                                                                                    SELECT PV.Plot.Id
                                                                                    FROM PV.Plot
                                                                                    WHERE PV.Plot.DomainId = @DomainId
                                                                                    AND PV.Plot.HarvestYearId = @HarvestYearId
                                                                                    AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds)
                                                                                    )
                                                        OR
                                                        PV.ReferenceLine.GuidanceId IN (
                                                                                        SELECT PV.ActionSupport.GuidanceId 
                                                                                        FROM PV.ActionSupport
                                                                                        INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
                                                                                        WHERE PV.ActionSupport.DomainId = @DomainId
                                                                                        AND PV.Plot.HarvestYearId = @HarvestYearId
                                                                                        AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds)
                                                                                        )
                                                        )";
				}
				// Level conditions narrow the default filter further. They are not an alternative
				// to it.
				if (level == LoadingLevel.Single)
					selectQuery += " AND PV.ReferenceLine.Id = @ReferenceLineId";
				else if (level == LoadingLevel.Entities)
					selectQuery += " AND PV.ReferenceLine.Id IN (SELECT Id FROM @ReferenceLineIds)";
				else
				{
					if (filter != null && filter.MapFilter.MapObjectIds.IsNotNullOrEmpty())
					{
						selectQuery += " AND PV.ReferenceLine.MapObjectId IN (SELECT id FROM @mapObjectIds)";
					}
					if (filter != null && filter.PlotIds.IsNotNullOrEmpty())
					{
						selectQuery += " AND PV.ReferenceLine.PlotId IN (SELECT id FROM @PlotIds)";
					}

				}
				// The test is for null, not empty, to match the parameter method: an empty
				// GuidanceIds list produces an IN over an empty table, so no line is returned.
				if (filter != null && filter.GuidanceIds != null)
				{
					selectQuery += " AND PV.ReferenceLine.GuidanceId IN (SELECT id FROM @GuidanceIds) ";
				}

			}

			// The attachment filter is applied after both branches, so in sync mode too a Free
			// filter keeps only lines with no guidance and Attached keeps only lines with one. Any
			// other value adds nothing.
			if (filter != null && filter.ReferenceLineAttachment == ReferenceLineAttachment.Free)
			{
				selectQuery += " AND PV.ReferenceLine.GuidanceId IS NULL ";
			}
			else if (filter != null && filter.ReferenceLineAttachment == ReferenceLineAttachment.Attached)
			{
				selectQuery += " AND PV.ReferenceLine.GuidanceId IS NOT NULL ";
			}
			return selectQuery;
		}

		public static string GetFarmGroupQueryForLoading()
		{
			return @"   AND (
                                                            PV.ReferenceLine.PlotId IN (
                                                                                        SELECT PV.Plot.Id
                                                                                        FROM PV.Plot
                                                                                        WHERE PV.Plot.DomainId = @DomainId
                                                                                        AND PV.Plot.FarmId IN ( SELECT FarmId 
                                                                                                                FROM PV.Farm 
                                                                                                                WHERE PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) 
                                                                                                                AND PV.Farm.DomainId = @DomainId
                                                                                                                )
                                                                                        )
                                                            OR
                                                            PV.ReferenceLine.GuidanceId IN (
                                                                                            SELECT PV.ActionSupport.GuidanceId 
                                                                                            FROM PV.ActionSupport
                                                                                            INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
                                                                                            WHERE PV.ActionSupport.DomainId = @DomainId
                                                                                            AND PV.Plot.FarmId IN ( SELECT FarmId 
                                                                                                                    FROM PV.Farm 
                                                                                                                    WHERE PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) 
                                                                                                                    AND PV.Farm.DomainId = @DomainId
                                                                                                                    )
                                                                                            )
                                                            )";
		}

		public string GetFromQueryForLoading()
		{
			// The left outer join keeps lines whose map object is missing. The domain is also
			// matched on the join, so only a map object in the line's own domain is joined.
			return @"   @FROM PV.ReferenceLine
                                    LEFT OUTER JOIN PV.MapObject ON (PV.ReferenceLine.MapObjectId = PV.MapObject.Id AND PV.MapObject.DomainId = PV.ReferenceLine.DomainId ) ";
		}

		/// <summary>
		/// Inserts the given lines, and first their map objects when addMapObjects is set outside
		/// Synchronization. It runs in one scope: the first SQL error on a line stops the loop, and
		/// no row is committed unless every step finished with no violation.
		/// </summary>
		public BusinessResult AddReferenceLines(ReferenceLineFilter referenceLineFilter, ReferenceLineCollection referenceLines, List<PVMapObject> mapObjects,
			Guid sheetId, bool addMapObjects, Connect connect)
		{
			ParameterHelper.CheckNullParameter(referenceLines, "referenceLines");
			// mapObjects is needed only when they will actually be added. In sync mode or with
			// addMapObjects false, it may be null.
			if (addMapObjects && referenceLineFilter.FilterInfoLevels != FilterInfoLevels.Synchronization)
				ParameterHelper.CheckNullParameter(mapObjects, "mapObjects");
			Connect connectLocal = null;

			SyncSqlQueryService.CheckSyncNullParameter(
				referenceLineFilter.FilterInfoLevels == FilterInfoLevels.Synchronization);

			var businessResult = new BusinessResult();
			try
			{
				using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
				{
					connectLocal = DalHelper.GetConnectLocal(connect);
					var query = @"INSERT INTO PV.ReferenceLine (Id, DomainId, Name, Comment, MapObjectId, CurrentRefLine, Date, EquipmentWidth, RefLineAcquisitionId,
                                                        Mode, PlotId, SequencingCount, SequencingFirstNumber, SequencingMode, SequencingOffset, SequencingOneCount,
                                                        SequencingToolOneWidth, SequencingToolTwoWidth, SequencingTwoCount,GuidanceId) 
                                            VALUES (@Id, @DomainId, @Name, @Comment, @MapObjectId, @CurrentRefLine, @Date, @EquipmentWidth, @RefLineAcquisitionId,
                                                        @Mode, @PlotId, @SequencingCount, @SequencingFirstNumber, @SequencingMode, @SequencingOffset, @SequencingOneCount,
                                                        @SequencingToolOneWidth, @SequencingToolTwoWidth, @SequencingTwoCount, @GuidanceId);";

					if (addMapObjects && referenceLineFilter.FilterInfoLevels != FilterInfoLevels.Synchronization)
					{
						// Map objects are written before the lines. AddMapObject also stamps the
						// business kind id for the sheet on each map object that a line refers to.
						businessResult.Merge(AddMapObject(referenceLines, mapObjects, sheetId, connectLocal));

						if (businessResult.HasViolations())
						{
							// Returning inside the using disposes the scope without Complete, so a
							// map object violation rolls back the whole call. The finally block
							// still releases the connection.
							return businessResult;
						}
					}

					foreach (ReferenceLine referenceLine in referenceLines)
					{
						// Null entries in the collection are skipped with no violation.
						if (referenceLine != null)
							try
							{
								using (var command = connectLocal.CreateSqlCommand(query))
								{
									// The command is new for each line, and the parameters are
									// cleared and then added again in full for each row.
									command.Parameters.Clear();
									command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
									command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", referenceLine.Id));
									command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", referenceLine.Name, false));
									command.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", referenceLine.Comment, false));
									command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", referenceLine.MapObjectId));
									command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@CurrentRefLine",
										referenceLine.IsCurrentRefLine));
									command.Parameters.Add(SqlQueryService.CreateDateParameter("@Date", referenceLine.Date));
									command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@EquipmentWidth", referenceLine.EquipmentWidth));
									command.Parameters.Add(SqlQueryService.CreateGuidParameter("@RefLineAcquisitionId",
										referenceLine.RefLineAcquisitionId));
									command.Parameters.Add(SqlQueryService.CreateIntParameter("@Mode", (int)referenceLine.Mode));
									command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PlotId", referenceLine.PlotId));
									command.Parameters.Add(SqlQueryService.CreateIntParameter("@SequencingCount", referenceLine.SequencingCount));
									command.Parameters.Add(SqlQueryService.CreateIntParameter("@SequencingFirstNumber",
										referenceLine.SequencingFirstNumber));
									command.Parameters.Add(SqlQueryService.CreateIntParameter("@SequencingMode",
										(int)referenceLine.SequencingMode));
									command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SequencingOffset",
										referenceLine.SequencingOffset));
									command.Parameters.Add(SqlQueryService.CreateIntParameter("@SequencingOneCount",
										referenceLine.SequencingOneCount));
									command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SequencingToolOneWidth",
										referenceLine.SequencingToolOneWidth));
									command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SequencingToolTwoWidth",
										referenceLine.SequencingToolTwoWidth));
									command.Parameters.Add(SqlQueryService.CreateIntParameter("@SequencingTwoCount",
										referenceLine.SequencingTwoCount));
									command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@GuidanceId", referenceLine.GuidanceId));
									SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
									command.ExecuteNonQuery();
								}
							}
							catch (SqlException dbe)
							{
								var analyzer = new SqlDataExceptionHandlerReferenceLine();
								// The error is attached to the failing line, and break stops
								// further inserts. The rows already inserted roll back because
								// Complete is skipped.
								analyzer.Analyze(dbe, referenceLine, businessResult);
								break;
							}
					}

					if (!businessResult.HasViolations())
					{
						scope.Complete();
					}
				}
			}
			catch (SqlException dbe)
			{
				//capture des violations levées par les triggers
				var analyzer = new SqlDataExceptionHandlerReferenceLine();
				// Catches SQL errors raised outside the per-line handler, such as those from map
				// object writes or from committing the scope.
				analyzer.Analyze(dbe, businessResult);
			}
			finally
			{
				DalHelper.DisposeConnectLocal(connectLocal, connect);
			}

			return businessResult;
		}

		/// <summary>
		/// Opération de remise à null des pointeurs de la barre MAJM
		/// </summary>
		/// <param name="referenceLineIds">Id du RL dont on veut utiliser les points MAJM</param>
		/// <param name="connect">Connexion</param>
		/// <returns>Violations</returns>
		public static BusinessResult ClearRefLineAcquisitionId(List<Guid> referenceLineIds, ConnectBase connect)
		{
			// A null list raises an error at once; an empty list runs an UPDATE that changes no
			// row.
			ParameterHelper.CheckNullParameter(referenceLineIds, "referenceLineIds");

			var businessResult = new BusinessResult();
			using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
			{
				var connectLocal = DalHelper.GetConnectLocal(connect);
				try
				{
					// Sets RefLineAcquisitionId to null on every line that points at one of the
					// given ids, which leaves the pointing lines in place. The ids given are the
					// acquisition-source lines, not the lines being changed.
					var query = @"  UPDATE PV.ReferenceLine
                                                           SET RefLineAcquisitionId = null
                                                         WHERE PV.ReferenceLine.RefLineAcquisitionId IN (SELECT Id FROM  @referenceLineIds)
                                                    AND PV.ReferenceLine.DomainId = @DomainId;";

					using (var command = connectLocal.CreateSqlCommand(query))
					{
						command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@referenceLineIds", referenceLineIds));
						command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
						command.ExecuteNonQuery();
					}

					if (!businessResult.HasViolations())
					{
						scope.Complete();
					}
				}
				catch (SqlException dbe)
				{
					//capture des violations levées par les triggers
					var analyzer = new SqlDataExceptionHandlerReferenceLine();
					analyzer.Analyze(dbe, businessResult);
				}
				finally
				{
					DalHelper.DisposeConnectLocal(connectLocal, connect);
				}
			}

			return businessResult;
		}

		/// <summary>
		/// Updates the lines and, outside Synchronization, their map objects. It always uses
		/// RequiresNew and a fresh Connect, so it commits or rolls back on its own, apart from any
		/// transaction the caller has open.
		/// </summary>
		public BusinessResult UpdateReferenceLines(ReferenceLineFilter referenceLineFilter, ReferenceLineCollection referenceLines, List<PVMapObject> mapObjects,
			Guid sheetId)
		{
			ParameterHelper.CheckNullParameter(referenceLines, "referenceLines");
			// Outside sync mode the map objects are required, because UpdateMapObjects below is
			// then always called.
			if (referenceLineFilter.FilterInfoLevels != FilterInfoLevels.Synchronization)
				ParameterHelper.CheckNullParameter(mapObjects, "mapObjects");

			SyncSqlQueryService.CheckSyncNullParameter(
				referenceLineFilter.FilterInfoLevels == FilterInfoLevels.Synchronization);

			var businessResult = new BusinessResult();
			using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
			{
				using (var connectLocal = new Connect())
				{
					connectLocal.Open();
					var query = @"  UPDATE PV.ReferenceLine SET
                                                        PV.ReferenceLine.Name = @Name,
                                                        PV.ReferenceLine.Comment = @Comment,
                                                        PV.ReferenceLine.MapObjectId = @MapObjectId,
                                                        PV.ReferenceLine.CurrentRefLine = @CurrentRefLine,
                                                        PV.ReferenceLine.Date = @Date,
                                                        PV.ReferenceLine.EquipmentWidth = @EquipmentWidth,
                                                        PV.ReferenceLine.RefLineAcquisitionId = @RefLineAcquisitionId,
                                                        PV.ReferenceLine.Mode = @Mode,
                                                        PV.ReferenceLine.PlotId = @PlotId,
                                                        PV.ReferenceLine.SequencingCount = @SequencingCount,
                                                        PV.ReferenceLine.SequencingFirstNumber = @SequencingFirstNumber,
                                                        PV.ReferenceLine.SequencingMode = @SequencingMode,
                                                        PV.ReferenceLine.SequencingOffset = @SequencingOffset,
                                                        PV.ReferenceLine.SequencingOneCount = @SequencingOneCount,
                                                        PV.ReferenceLine.SequencingToolOneWidth = @SequencingToolOneWidth,
                                                        PV.ReferenceLine.SequencingToolTwoWidth = @SequencingToolTwoWidth,
                                                        PV.ReferenceLine.SequencingTwoCount = @SequencingTwoCount,
                                                        PV.ReferenceLine.GuidanceId = @GuidanceId
                                                    WHERE PV.ReferenceLine.Id = @ReferenceLineId
                                                    AND PV.ReferenceLine.DomainId = @DomainId;";

					if (referenceLineFilter.FilterInfoLevels != FilterInfoLevels.Synchronization)
					{
						businessResult.Merge(UpdateMapObjects(referenceLines, mapObjects, sheetId, connectLocal));
						if (businessResult.HasViolations())
						{
							// A map object violation returns before any line UPDATE. The scope is
							// disposed without Complete, so the map object changes roll back too.
							return businessResult;
						}
					}

					foreach (ReferenceLine referenceLine in referenceLines)
					{
						try
						{
							using (var command = connectLocal.CreateSqlCommand(query))
							{
								SetUpdatingSqlParameters(referenceLine, command);
								SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
								// Zero affected rows means no line has this Id in the current
								// domain. A NotExistError violation is recorded for that line, the
								// loop goes on with the next one, and the scope will not complete.
								if (command.ExecuteNonQuery() == 0)
								{
									businessResult.EntitiesRef[referenceLine].Violations.Add(
										BusinessErrorKindsPV.EntityRef.NotExistError,
										BusinessViolationLevel.Error,
										"Common.Message.ErrorEntityNotExist");
								}
							}
						}
						catch (SqlException dbe)
						{
							var analyzer = new SqlDataExceptionHandlerReferenceLine();
							analyzer.Analyze(dbe, referenceLine, businessResult);
							// A SQL error records a violation for this line and stops the loop.
							// Since the catch is inside the loop, a SqlException from opening the
							// connection is not handled here.
							break;
						}
					}

					if (!businessResult.HasViolations())
					{
						scope.Complete();
					}
				}
			}
			return businessResult;
		}

		private void SetUpdatingSqlParameters(ReferenceLine referenceLine, SqlCommand updateReferenceLinesCommand)
		{
			updateReferenceLinesCommand.Parameters.Clear();
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ReferenceLineId", referenceLine.Id));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", referenceLine.Id));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", referenceLine.Name, false));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", referenceLine.Comment, false));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", referenceLine.MapObjectId));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@CurrentRefLine",
				referenceLine.IsCurrentRefLine));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@Date", referenceLine.Date));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@EquipmentWidth", referenceLine.EquipmentWidth));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@RefLineAcquisitionId",
				referenceLine.RefLineAcquisitionId));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Mode",
				(int)referenceLine.Mode));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PlotId", referenceLine.PlotId));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SequencingCount", referenceLine.SequencingCount));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SequencingFirstNumber",
				referenceLine.SequencingFirstNumber));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SequencingMode",
				(int)referenceLine.SequencingMode));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SequencingOffset",
				referenceLine.SequencingOffset));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SequencingOneCount",
				referenceLine.SequencingOneCount));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SequencingToolOneWidth",
				referenceLine.SequencingToolOneWidth));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SequencingToolTwoWidth",
				referenceLine.SequencingToolTwoWidth));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SequencingTwoCount",
				referenceLine.SequencingTwoCount));
			updateReferenceLinesCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@GuidanceId", referenceLine.GuidanceId));
		}

		/// <summary>
		/// Finds the business kind id for reference lines on the sheet's business kind and writes
		/// it into ObjectBusinessKindId on each caller map object that a line refers to. Map
		/// objects with no matching line are left unchanged.
		/// </summary>
		private BusinessResult UpdateObjectBusinessKind(ReferenceLineCollection referenceLines, List<PVMapObject> mapObjects, Guid sheetId, Progiciel.Data.Connect connect)
		{
			var _businessResult = new BusinessResult();

			// Each lookup stops at the first violation, so the map objects are changed only when
			// both lookups succeed.
			SheetBusinessKindKind sheetBusinessKindKind = SheetDalService.GetSheetBusinessKindKind(sheetId, connect, _businessResult);

			if (_businessResult.HasViolations())
			{
				return _businessResult;
			}

			Guid objectBusinessKind = MapObjectDalService.GetObjectBusinessKindId(ObjectKind.ReferenceLine, sheetBusinessKindKind, connect, _businessResult);

			if (_businessResult.HasViolations())
			{
				return _businessResult;
			}

			foreach (ReferenceLine referenceLine in referenceLines)
			{
				// Null lines, and lines with a null or empty MapObjectId, are skipped. A map
				// object id with no entry in mapObjects is passed over silently.
				if (referenceLine != null && !GuidHelper.IsNullOrEmpty(referenceLine.MapObjectId))
				{
					if (mapObjects.Find(mo => Equals(mo.Id, referenceLine.MapObjectId)) != null)
					{
						mapObjects.Find(mo => Equals(mo.Id, referenceLine.MapObjectId)).ObjectBusinessKindId = objectBusinessKind;
					}
				}
			}

			return _businessResult;
		}

		/// <summary>
		/// Utilisation de la méthode d'ajout d'objet spatial de CORE.MAP pour la liste de LR
		/// </summary>
		private BusinessResult AddMapObject(ReferenceLineCollection referenceLines, List<PVMapObject> mapObjects, Guid sheetId, Connect connect)
		{
			var _businessResult = new BusinessResult();
			_businessResult.Merge(UpdateObjectBusinessKind(referenceLines, mapObjects, sheetId, connect));

			if (_businessResult.HasViolations())
			{
				return _businessResult;
			}

			// Map objects are inserted only when the list has items and a sheet is given. With an
			// empty sheetId the business kind is still stamped but nothing is written, and no
			// violation is raised.
			if (mapObjects.Any() && !Equals(sheetId, Guid.Empty))
			{
				MapObjectDalService mapObjectDalService = new MapObjectDalService();
				mapObjectDalService.AddMapObjects(sheetId, mapObjects, connect, _businessResult, MapObjectTables.None);
				if (_businessResult.HasViolations())
				{
					return _businessResult;
				}
			}

			return _businessResult;
		}

		/// <summary>
		/// Stamps the business kind and then updates the map objects through MapObjectDalService on
		/// the caller's connection. Violations from that update are gathered in their own result
		/// and then merged.
		/// </summary>
		private BusinessResult UpdateMapObjects(ReferenceLineCollection referenceLines, List<PVMapObject> mapObjects, Guid sheetId, Progiciel.Data.Connect connect)
		{
			var _businessResult = new BusinessResult();
			var updBusinessResult = new BusinessResult();
			_businessResult.Merge(UpdateObjectBusinessKind(referenceLines, mapObjects, sheetId, connect));

			if (_businessResult.HasViolations())
			{
				return _businessResult;
			}

			// An empty list skips the map object update, but the business kind lookups above have
			// still run and may have added violations.
			if (mapObjects.Any())
			{
				MapObjectDalService mapObjectDalService = new MapObjectDalService();
				mapObjectDalService.UpdateMapObjects(mapObjects, sheetId, true, connect, updBusinessResult, MapObjectTables.None, true);
				_businessResult.Merge(updBusinessResult);
				if (_businessResult.HasViolations())
				{
					return _businessResult;
				}
			}
			return _businessResult;
		}

		/// <summary>
		/// Reads the map object ids of the lines a delete will remove, on the caller's connection.
		/// The mode chooses between selecting by guidance and selecting by line Id, and null or
		/// empty ids are dropped from the result.
		/// </summary>
		private List<Guid> GetReferenceLineMapObjectsIds(List<Guid> guidanceIds, List<Guid> referenceLineIds,
			DeleteReferenceLinesMode deleteReferenceLinesMode, ConnectBase connect)
		{
			string query;

			var mapObjectsIds = new List<Guid>();
			switch (deleteReferenceLinesMode)
			{
				case DeleteReferenceLinesMode.GuidanceId:
					if (guidanceIds != null && guidanceIds.Any())
					{
						query = @"SELECT PV.ReferenceLine.MapObjectId 
                                            FROM PV.ReferenceLine
                                            WHERE PV.ReferenceLine.GuidanceId IN (SELECT Id FROM @GuidanceIds)
                                            AND DomainId = @DomainId;";

						using (var loadCommand = connect.CreateSqlCommand(query))
						{
							loadCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							loadCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@GuidanceIds", guidanceIds));
							using (var loadReader = loadCommand.ExecuteReader())
							{
								while (loadReader.Read())
								{
									mapObjectsIds.Add(loadReader.GetGuidFromDataReader("MapObjectId"));
								}
							}
						}
					}
					break;
				case DeleteReferenceLinesMode.ReferenceLineIds:
					if (referenceLineIds != null && referenceLineIds.Any())
					{
						// This query matches on Id only. The DELETE in ReferenceLineIds mode also
						// removes lines whose RefLineAcquisitionId matches.
						query = @"SELECT PV.ReferenceLine.MapObjectId FROM PV.ReferenceLine
                                    WHERE PV.ReferenceLine.Id IN (SELECT Id FROM @referenceLineIds)
                                                    AND DomainId = @DomainId;";

						using (var loadCommand = connect.CreateSqlCommand(query))
						{
							loadCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							loadCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@referenceLineIds", referenceLineIds));
							using (var loadReader = loadCommand.ExecuteReader())
							{
								while (loadReader.Read())
								{
									mapObjectsIds.Add(loadReader.GetGuidFromDataReader("MapObjectId"));
								}
							}
						}
					}
					break;
				case DeleteReferenceLinesMode.Undefined:
				default:
					break;
			}

			// Null or empty map object ids are left out so that DeleteMapObjects is given only
			// real ids. For example, lines holding {A, empty, B} yield [A, B].
			return mapObjectsIds.Where(guid => !GuidHelper.IsNullOrEmpty(guid)).ToList();
		}

		/// <summary>
		/// Copies existing lines under new Ids and new map objects, optionally moving them to a
		/// plot and/or guidance. Value stays null if loading fails or finds nothing, and otherwise
		/// holds only the copies that were made.
		/// </summary>
		public BusinessResult<ReferenceLineCollection> CopyReferenceLines(List<Guid> referenceLineIdsToCopy, Guid? plotId, Guid? guidanceId, Connect connect)
		{
			ParameterHelper.CheckNullParameter(referenceLineIdsToCopy, "referenceLineIdsToCopy");

			var businessResult = new BusinessResult<ReferenceLineCollection>() { Value = null };
			ReferenceLineFilter referenceLineFilter = new ReferenceLineFilter();
			ReferenceLineCollection copyReferenceLines = new ReferenceLineCollection();

			// The threshold is turned off so that every requested id is loaded, not only the first
			// batch up to the threshold.
			referenceLineFilter.RespectThreshold = false;

			Connect connectLocal = null;
			try
			{
				connectLocal = DalHelper.GetConnectLocal(connect);

				// Entities level loads exactly the requested ids, on the same connection as the
				// copies below.
				BusinessResult<ReferenceLineCollection> referenceLinesBuss = LoadReferenceLines(
					LoadingLevel.Entities, referenceLineIdsToCopy, referenceLineFilter, connectLocal);

				if (referenceLinesBuss.IsSuccess && referenceLinesBuss.Value != null && referenceLinesBuss.Value.Any())
				{
					ReferenceLineCollection referenceLines = referenceLinesBuss.Value;
					var mapObjectDalService = new MapObjectDalService();

					foreach (ReferenceLine referenceLineToCopy in referenceLines)
					{
						BusinessResult businessResultLocal = new BusinessResult();

						// When a target plot is given, a line is copied only if its geometry
						// intersects the plot's geometry. For example, with two source lines of
						// which only one crosses the plot, a single copy is returned.
						if (plotId == null || HasReferenceLinePlotIntersection(referenceLineToCopy.MapObjectId,
								(Guid)plotId, connectLocal, businessResultLocal))
						{
							ReferenceLine copyReferenceLine = referenceLineToCopy.DeepCopy();
							// The copy gets a new Id and, below, a new MapObjectId so that the
							// source line and its geometry remain unchanged.
							copyReferenceLine.Id = Guid.NewGuid();

							if (plotId != null)
							{
								copyReferenceLine.PlotId = plotId;
							}

							if (guidanceId != null)
							{
								copyReferenceLine.GuidanceId = guidanceId;
							}

							// The new map object id is generated first and then given to
							// CopyMapObject, which copies the source geometry under it.
							copyReferenceLine.MapObjectId = Guid.NewGuid();

							mapObjectDalService.CopyMapObject(copyReferenceLine.MapObjectId,
								referenceLineToCopy.MapObjectId, connectLocal, businessResultLocal);

							businessResult.Merge(businessResultLocal);
							// The check is against the accumulated result. After the first
							// violation no later copy is added to the returned collection, though
							// copying continues for the remaining lines.
							if (!businessResult.HasViolations())
							{
								copyReferenceLines.Add(copyReferenceLine);
							}
						}
					}

					businessResult.Value = copyReferenceLines;
				}
			}
			finally
			{
				DalHelper.DisposeConnectLocal(connectLocal, connect);
			}

			return businessResult;
		}

		/// <summary>
		/// Loads the plot's map object and the line's map object, then tests whether their
		/// geometries intersect, using the bounding box of the intersection. First throws
		/// InvalidOperationException if the plot has no map object id entry.
		/// </summary>
		private static bool HasReferenceLinePlotIntersection(Guid rlMapObjectId, Guid plotId, Connect connect, BusinessResult businessResult)
		{
			var mapObjectPlotIds = PlotDalService.GetMapObjectsIds(
				new Guid[] { plotId }, connect, businessResult);

			var plotMapObject = MapObjectDalService.LoadMapObject(mapObjectPlotIds.First().MapObjectId, connect, businessResult, MapObjectTables.None);
			var rlMapObject = MapObjectDalService.LoadMapObject(rlMapObjectId, connect, businessResult, MapObjectTables.None);


			GeometryBase plotGeometry = GeometryBase.FromWKB(plotMapObject.Wkb, plotMapObject.SrsId);
			GeometryBase refLineGeometry = GeometryBase.FromWKB(rlMapObject.Wkb, rlMapObject.SrsId);

			// An intersection whose bounding box is empty means the geometries do not meet. A
			// shared point or segment counts as an intersection.
			return !((plotGeometry.Intersection(refLineGeometry)).Bounding.Empty);
		}

		/// <summary>
		/// Suppression des doublons des listes des lignes de références 
		/// </summary>
		/// <param name="referenceLines">Liste des lignes de références à analyser</param>
		/// <param name="connect">Connexion</param>
		/// <param name="businessResult">Résultat de l'analyse</param>
		public static void ExcludeDuplicateReferenceLines(ReferenceLineCollection referenceLines, Connect connect, BusinessResult businessResult)
		{
			var duplicateRLIds = new HashSet<Guid>();

			// Every line's map object is loaded in one call. The First lookups below throw
			// InvalidOperationException if any MapObjectId is not among the loaded objects.
			var mapObjects = MapObjectDalService.LoadMapObjects(referenceLines.Select(item => item.MapObjectId).ToList(),
				Guid.Empty, connect, businessResult, MapObjectTables.None);

			// Each ordered pair of distinct lines is compared, so the work grows with the square
			// of the line count.
			foreach (ReferenceLine rl1 in referenceLines)
			{
				var mapObject1 = mapObjects.First(item => (item.Id == rl1.MapObjectId));
				GeometryBase geometry1 = GeometryBase.FromWKB(mapObject1.Wkb, mapObject1.SrsId);

				foreach (ReferenceLine rl2 in referenceLines)
				{
					if (!(Equals(rl1.Id, rl2.Id)))
					{
						var mapObject2 = mapObjects.First(item => (item.Id == rl2.MapObjectId));
						GeometryBase geometry2 = GeometryBase.FromWKB(mapObject2.Wkb, mapObject2.SrsId);

						// The second line of a strictly equal pair is marked only when neither
						// line is already marked, so one line from each group survives. For lines
						// A, B, C with the same geometry in that order, A marks B and then C, and
						// A is kept.
						if (GeometryEquals.Strict(geometry1, geometry2) && !duplicateRLIds.Contains(rl1.Id) && !duplicateRLIds.Contains(rl2.Id))
						{
							duplicateRLIds.Add(rl2.Id);
						}
					}
				}
			}

			// The duplicates are removed from the caller's collection in place.
			referenceLines.RemoveAll(item => duplicateRLIds.Contains(item.Id));
		}

		/// <summary>
		/// Moves a sync filter onto the query builder. It first resets Ids, FarmGroupIds and
		/// MapObjectIds, so that nothing from an earlier use of the builder is kept.
		/// </summary>
		internal static void SetFilter(ReferenceLineQueryBuilder qb, SyncFilter filter)
		{
			qb.Ids = null;
			qb.FarmGroupIds = null;
			qb.MapObjectIds = null;

			if (filter.HaveFarmGroups)
			{
				qb.FarmGroupIds = filter.FarmGroupIds;
			}
			else
			{
				// Without farm groups the builder gets an empty list rather than null; Ids stays
				// null unless the filter has ids to load.
				qb.FarmGroupIds = new List<Guid>();
			}

			if (filter.HaveIdsToLoad)
			{
				qb.Ids = filter.IdsToLoad;
			}
		}
	}
}
