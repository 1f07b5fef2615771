/*
 * Builds and runs the SQL that loads operation lookup data for PV. GetLoadOperationQuery assembles
 * the main operation query text from a LookupOperationFilter, and
 * AddLoadOperationCommandParameters adds its parameters; the two branch on the same filter fields,
 * so each parameter the text names is added. The three Load helpers each read one kind of linked
 * data (supply kinds, thirds, equipments) for a set of operations given as an id-to-domain map,
 * and they append rows to a dictionary that the caller supplies, keyed by operation id.
 * LoadOperationKinds stands apart: it opens its own connection, expands activity codes into
 * separate parameters and turns SQL exceptions into the returned BusinessResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;


using Microsoft.Data.SqlClient;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Action.Support;

using Lanlavik.PV.Core.List.Operation;

using OperationThird = Lanlavik.PV.Common.List.Operation.OperationThird;

namespace Lanlavik.PV.Core.List
{
	/// <summary>
	/// [Backend service] Service used to load lookup lists for PV
	/// </summary>
	public partial class LoadListService : ServiceBase, ILoadListService, IServiceBase
	{
		#region Private methods

		/// <summary>
		/// Fills operationSupplyKindsDic with the supply kinds linked to each operation in
		/// domainIdsPerOperations. When the SupplyKind flag is not set, it returns a new successful
		/// result and leaves the dictionary untouched. Link rows must be in the operation's own
		/// domain, while the supply kind itself is read from the Lanlavik domain, with its name
		/// resolved through the resource lookup aliased as Name.
		/// </summary>
		private static BusinessResult LoadOperationSupplyKinds(LookupOperationFilter lookupOperationFilter, ConnectBase connect,
															   Dictionary<Guid, int> domainIdsPerOperations,
															   Dictionary<Guid, OperationSupplyKindCollection> operationSupplyKindsDic)
		{
			BusinessResult businessResult = new BusinessResult();

			// A bitwise test, so any filter that includes the SupplyKind bit passes; for example
			// SupplyKind | Third passes here and also in LoadOperationThirds.
			if ((lookupOperationFilter.OperationInfoLevels & OperationInfoLevel.SupplyKind) == OperationInfoLevel.SupplyKind)
			{
				// The session shares businessResult, and Complete is called further down only if
				// that result is still successful after reading.
				using (DataAccessSession<SqlDataExceptionHandlerOperation> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerOperation>(connect, businessResult))
				{
					//Load SuplierKind
					string loadOperationSupplyKindQuery = @"SELECT
																OperationIds.Value as OperationId,
																OPSK.SupplyKindId,
																" + SqlQueryService.GetResourceStringFromTarget("SK.NameResourceId", "Name") + @"
																FROM
																@OperationIds AS OperationIds 
																INNER JOIN PV.Operation_SupplyKind OPSK ON (OPSK.OperationId = OperationIds.Value AND OPSK.DomainId = OperationIds.DomainId)
																INNER JOIN PV_System.SupplyKind SK ON (SK.Id = OPSK.SupplyKindId AND SK.DomainId = @LanlavikDomainId)
																ORDER BY Name;";

					using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(loadOperationSupplyKindQuery))
					{
						command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
						// Each table row pairs an operation id with its domain, which lets the
						// join match link rows per operation domain instead of using one domain
						// for the whole set.
						command.Parameters.Add(SqlQueryService.CreateGuidPerDomainTableParameter("@OperationIds", domainIdsPerOperations));
						using (DataAccessReaderResult reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								Guid operationId = SqlQueryService.GetGuidFromDataReader(reader, "OperationId");
								// The first row for an operation creates its collection and later
								// rows are appended, so each collection keeps the ORDER BY Name
								// order. Only operations with at least one link get a key, and
								// rows are appended to any collection already present, so calling
								// this twice with the same dictionary adds the entries again.
								if (!operationSupplyKindsDic.ContainsKey(operationId))
								{
									operationSupplyKindsDic.Add(operationId, new OperationSupplyKindCollection() { new OperationSupplyKind() { Id = SqlQueryService.GetInt32FromDataReader(reader, "SupplyKindId"), Name = SqlQueryService.GetStringFromDataReader(reader, "Name") } });
								}
								else
								{
									operationSupplyKindsDic[operationId].Add(new OperationSupplyKind() { Id = SqlQueryService.GetInt32FromDataReader(reader, "SupplyKindId"), Name = SqlQueryService.GetStringFromDataReader(reader, "Name") });
								}
							}
						}
					}
					if (businessResult.IsSuccess)
					{
						dataAccessSession.Complete();
					}
				}
			}
			return businessResult;
		}

		private static BusinessResult LoadOperationThirds(LookupOperationFilter lookupOperationFilter, ConnectBase connect,
															   Dictionary<Guid, int> domainIdsPerOperations,
															   Dictionary<Guid, OperationThirdCollection> operationThirdsDic)
		{
			BusinessResult businessResult = new BusinessResult();

			if ((lookupOperationFilter.OperationInfoLevels & OperationInfoLevel.Third) == OperationInfoLevel.Third)
			{
				using (DataAccessSession<SqlDataExceptionHandlerOperation> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerOperation>(connect, businessResult))
				{

					//Load Third
					string loadOperationThirdQuery = @"SELECT
																OperationIds.Value as OperationId,
																OPT.ThirdId as ThirdId,
																T.Name
																FROM
																 @OperationIds AS OperationIds 
																INNER JOIN PV.Operation_Third OPT ON (OPT.OperationId = OperationIds.Value AND OPT.DomainId = OperationIds.DomainId)
																INNER JOIN PV.Third T ON (T.Id = OPT.ThirdId AND T.DomainId = OPT.DomainId)
																ORDER BY T.Name;";

					using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(loadOperationThirdQuery))
					{
						command.Parameters.Clear();
						command.Parameters.Add(SqlQueryService.CreateGuidPerDomainTableParameter("@OperationIds", domainIdsPerOperations));

						using (DataAccessReaderResult reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								Guid operationId = SqlQueryService.GetGuidFromDataReader(reader, "OperationId");
								// Same grouping as for supply kinds: a key exists only for
								// operations that have at least one third.
								if (!operationThirdsDic.ContainsKey(operationId))
								{
									operationThirdsDic.Add(operationId, new OperationThirdCollection() { new OperationThird() { Id = SqlQueryService.GetGuidFromDataReader(reader, "ThirdId"), Name = SqlQueryService.GetStringFromDataReader(reader, "Name") } });
								}
								else
								{
									operationThirdsDic[operationId].Add(new OperationThird() { Id = SqlQueryService.GetGuidFromDataReader(reader, "ThirdId"), Name = SqlQueryService.GetStringFromDataReader(reader, "Name") });
								}
							}
						}
					}
					if (businessResult.IsSuccess)
					{
						dataAccessSession.Complete();
					}

				}
			}
			return businessResult;
		}
		/// <summary>
		/// Fills operationEquipmentsDic with the equipments linked to each operation, ordered by
		/// name, when the Equipment flag is set; equipment, link row and operation all share one
		/// domain.
		/// </summary>
		private static BusinessResult LoadOperationEquipments(LookupOperationFilter lookupOperationFilter, ConnectBase connect,
													   Dictionary<Guid, int> domainIdsPerOperations,
													   Dictionary<Guid, OperationEquipmentCollection> operationEquipmentsDic)
		{
			BusinessResult businessResult = new BusinessResult();

			if ((lookupOperationFilter.OperationInfoLevels & OperationInfoLevel.Equipment) == OperationInfoLevel.Equipment)
			{
				using (DataAccessSession<SqlDataExceptionHandlerOperation> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerOperation>(connect, businessResult))
				{
					//Load Equipment
					string loadOperationEquipmentQuery = @"SELECT
																OperationIds.Value as OperationId,
																OPE.EquipmentId as EquipmentId,
																E.Name as Name                                                                        
																FROM
																@OperationIds AS OperationIds                                                                       
																INNER JOIN PV.Operation_Equipment OPE ON (OPE.OperationId = OperationIds.Value and OPE.DomainId = OperationIds.DomainId)
																INNER JOIN  PV.Equipment E ON ( E.Id = OPE.EquipmentId AND  E.DomainId=OPE.DomainId )
																ORDER BY Name;";
					using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(loadOperationEquipmentQuery))
					{
						command.Parameters.Clear();
						command.Parameters.Add(SqlQueryService.CreateGuidPerDomainTableParameter("@OperationIds", domainIdsPerOperations));

						using (DataAccessReaderResult reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								Guid operationId = SqlQueryService.GetGuidFromDataReader(reader, "OperationId");
								// A key is created on the first equipment row for an operation,
								// and later rows for that operation are appended in name order.
								if (!operationEquipmentsDic.ContainsKey(operationId))
								{
									operationEquipmentsDic.Add(operationId, new OperationEquipmentCollection() { new OperationEquipment() { Id = SqlQueryService.GetGuidFromDataReader(reader, "EquipmentId"), Name = SqlQueryService.GetStringFromDataReader(reader, "Name") } });
								}
								else
								{
									operationEquipmentsDic[operationId].Add(new OperationEquipment() { Id = SqlQueryService.GetGuidFromDataReader(reader, "EquipmentId"), Name = SqlQueryService.GetStringFromDataReader(reader, "Name") });
								}
							}
						}
					}
					if (businessResult.IsSuccess)
					{
						dataAccessSession.Complete();
					}
				}
			}
			return businessResult;
		}
		/// <summary>
		/// Adds the parameters for the text built by GetLoadOperationQuery from the same filter;
		/// the two must be used as a pair. The returned result can only carry an error from the
		/// Lanlavik domain lookup; otherwise it is a new, successful result.
		/// </summary>
		private static BusinessResult AddLoadOperationCommandParameters(LookupOperationFilter lookupOperationFilter, DataAccessCommand command)
		{
			BusinessResult businessResult = new BusinessResult();
			// Clearing first means the command holds only the parameters this filter needs, even
			// if it already had some.
			command.Parameters.Clear();

			// For Lanlavik-only data, @DomainId is the Lanlavik domain, and the lookup can record an
			// error in businessResult, which is returned. Otherwise it is the current domain.
			int domainId = (lookupOperationFilter.DataKinds == DataKinds.LANLAVIK) ? PVContextService.GetLanlavikDomain(out businessResult) : SqlQueryService.GetCurrentDomainId(true);

			command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
			command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

			// Filter loading matches the OP.Name LIKE @FilterValue clause; the value is built as a
			// starts-with pattern.
			if (lookupOperationFilter.LoadingLevel == LoadingLevel.Filter)
			{
				command.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupOperationFilter.FilterValue));
			}
			if (lookupOperationFilter.LoadingLevel == LoadingLevel.IdsToLoad)
			{
				// Null or empty ids are dropped. If every id is empty, the table is empty and the
				// OP.Id IN clause matches no operation.
				command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OperationIds", lookupOperationFilter.IdsToLoad.Where(ids => !GuidHelper.IsNullOrEmpty(ids))));
			}
			
			// Zero means no support-kind restriction, which is the same test the query text uses.
			if (lookupOperationFilter.SupportKindId != 0)
			{
				command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupportKindId", lookupOperationFilter.SupportKindId));
			}

			// The harvest year is always needed by the EXISTS clause. @FarmGroupIds is added only
			// when groups are given, because with none the query uses FarmGroupId IS NULL and
			// never names it.
			if (lookupOperationFilter.UsedActionOnly)
			{
				command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", lookupOperationFilter.HarvestYearId));

				if (lookupOperationFilter.FarmGroupIds.Count > 0)
				{
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", lookupOperationFilter.FarmGroupIds));
				}
			}
			return businessResult;
		}

		private static string GetLoadOperationQuery(LookupOperationFilter lookupOperationFilter)
		{
			// IsPostTreatment takes the value of the referenced Lanlavik operation when there is
			// one and falls back to the operation's own value otherwise.
			var query = @"SELECT
	OP.Id,
	OP.Name,
	OP.NationalId,
	OP.OperationKindId,
	OP.ZNTKindId,
	OP.SPEKindId,
	OP.IsHarvestVisible,
	OP.DisplayTarget,
	OP.DisplayDrenchVolume,
	OP.DisplayPMG,
	OP.IsVisible,
	OP.BurryingModeId,
	OP.BurryingDelayId,
	OP.MotivationId,
	OPK.SupportKindId,
	OP.Code,
	OP.CodeEventKind,
	OP.OperationOrder,
	OP.IsFertilizerQuantityVisible,
	OP.AspectId AS AspectId, " + SqlQueryService.GetResourceStringFromTarget("OPK.NameResourceId", "KindName") + @",
	OP.DomainId,
	OP.PMGDensityUnitId,
	OP.DrenchVolume,
    OP.DisplayBatchNumber,
    OP.IsDepreciable,
    OP.SiexCode,
    OP.FunctionnalRightId,
    ISNULL(OPN.IsPostTreatment, OP.IsPostTreatment) AS IsPostTreatment
FROM
	PV.Operation OP 
INNER JOIN
	PV_System.OperationKind OPK ON OP.OperationKindId = OPK.Id
LEFT OUTER JOIN
    PV.Operation OPN ON OP.NationalId = OPN.Id AND OPN.DomainId = @LanlavikDomainId
WHERE
	OPK.DomainId = @LanlavikDomainId
	AND
		(OP.DomainId = @DomainId ";

			// Full loading lists only visible operations. With UsedActionOnly, hidden ones are
			// kept if an action uses them; Filter and IdsToLoad do not check visibility for local
			// operations.
			if (lookupOperationFilter.LoadingLevel == LoadingLevel.Full && !lookupOperationFilter.UsedActionOnly)
			{
				query += " AND OP.IsVisible = 1 ";
			}
			if (lookupOperationFilter.LoadingLevel == LoadingLevel.IdsToLoad)
			{
				query += " AND OP.Id IN (SELECT Id FROM @OperationIds)";
			}
			
			if (lookupOperationFilter.SupportKindId != 0)
			{
				query += " AND OPK.SupportKindId = @SupportKindId";
			}

			// With Filter loading the parenthesis stays open so the Lanlavik alternative can be
			// ORed inside it; in that case it is closed further down.
			if (lookupOperationFilter.LoadingLevel != LoadingLevel.Filter)
			{
				query += " )";
			}
			// Example with DataKinds ALL and SupportKindId 3: the text reads (OP.DomainId =
			// @DomainId AND OPK.SupportKindId = @SupportKindId OR (OP.DomainId = @LanlavikDomainId
			// AND OP.IsVisible = 1 AND ... NOT IN (...)) ) AND OP.Name LIKE @FilterValue. AND
			// binds tighter than OR, so each domain keeps its own conditions. With any other
			// DataKinds only local operations are searched.
			if (lookupOperationFilter.LoadingLevel == LoadingLevel.Filter)
			{
				//Add LANLAVIK operation
				if (lookupOperationFilter.DataKinds == DataKinds.ALL)
				{
					// Lanlavik operations that a local operation already refers to through
					// NationalId are left out, so the local operation shows in their place instead
					// of both showing.
					query += " OR (OP.DomainId = @LanlavikDomainId AND OP.IsVisible = 1 ";

					if (lookupOperationFilter.SupportKindId != 0)
					{
						query += " AND OPK.SupportKindId = @SupportKindId ";
					}

					//Exclude operation with nationalId
					query += " AND OP.Id NOT IN (SELECT OPN.NationalId FROM PV.Operation OPN WHERE OPN.DomainId = @DomainId AND OPN.NationalId IS NOT NULL))";
				}
				// Closes the domain group, so the name filter applies to both local and Lanlavik
				// operations.
				query += " ) AND OP.Name LIKE @FilterValue";
				query += SqlQueryService.GetCollate();
			}

			// The EXISTS clause comes after the domain group, so it applies to Lanlavik operations
			// found by Filter too; the action itself must always be in @DomainId and the given
			// harvest year.
			if (lookupOperationFilter.UsedActionOnly)
			{
				query += @" AND EXISTS
							(
								SELECT 1
								FROM PV.Action A
								WHERE A.OperationId = OP.Id
								AND A.HarvestYearId = @HarvestYearId
								AND A.DomainId = @DomainId
							";

				// An empty FarmGroupIds does not mean every group: it keeps only actions with no
				// farm group.
				if (lookupOperationFilter.FarmGroupIds.Count > 0)
				{
					query += " AND A.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";
				}
				else
				{
					query += " AND A.FarmGroupId IS NULL";
				}

				query += " ) ";
			}

			// Only Full loading sets an order; for the other levels the row order is up to the
			// database.
			if (lookupOperationFilter.LoadingLevel == LoadingLevel.Full)
			{
				query += " ORDER BY OP.OperationOrder";
			}

			query += " ; ";

			return query;
		}

		/// <summary>
		/// Loads the operation kinds of the Lanlavik domain, optionally limited by activity codes
		/// and support kinds. It returns null when a SQL error occurs, and an empty collection when
		/// no rows match.
		/// </summary>
		public LookupOperationKindCollection LoadOperationKinds(LookupOperationKindFilter lookupOperationKindFilter, out BusinessResult businessResult)
		{
			LookupOperationKindCollection lookupOperationKinds = null;
			LookupOperationKind lookupOperationKind = null;

			businessResult = new BusinessResult();

			using (Connect connect = new Connect())
			{
				connect.Open();

				string loadOperationKindsQuery;

				// Without activity codes, kinds are read directly. With codes, the join to
				// OperationKind_Activity keeps kinds linked to at least one of the listed codes.
				if (string.IsNullOrEmpty(lookupOperationKindFilter.ActivityCodes))
				{
					loadOperationKindsQuery = @"SELECT
												PV_System.OperationKind.Id,
												" + SqlQueryService.GetResourceStringFromTarget() + @", PV_System.SupportKind.ResourceId 
											   FROM
												PV_System.OperationKind
												INNER JOIN PV_System.SupportKind ON PV_System.OperationKind.SupportKindId = PV_System.SupportKind.Id
											   WHERE
												PV_System.OperationKind.DomainId = @DomainId ";
				}
				else
				{
					loadOperationKindsQuery = @"SELECT
												PV_System.OperationKind.Id,
												" + SqlQueryService.GetResourceStringFromTarget() + @", PV_System.SupportKind.ResourceId 
											   FROM
												PV_System.OperationKind
												INNER JOIN PV_System.SupportKind ON PV_System.OperationKind.SupportKindId = PV_System.SupportKind.Id
												INNER JOIN PV_System.OperationKind_Activity ON PV_System.OperationKind.Id = PV_System.OperationKind_Activity.OperationKindId                                                    
											   WHERE
												PV_System.OperationKind_Activity.ActivityCode IN (@ActivityCodes)
												AND
												PV_System.OperationKind.DomainId = @DomainId ";
				}
				// SupportKinds.None means no restriction; any other value adds the table filter,
				// and its parameter is added below under the same test.
				if (lookupOperationKindFilter.SupportKinds != SupportKinds.None)
				{
					loadOperationKindsQuery += " AND PV_System.OperationKind.SupportKindId IN (SELECT Id FROM @SupportKinds) ";
				}
				loadOperationKindsQuery += "ORDER BY PV_System.OperationKind.Id ";
				loadOperationKindsQuery += ";";

				try
				{
					using (SqlCommand command = connect.CreateSqlCommand(loadOperationKindsQuery))
					{
						command.Parameters.Clear();
						// @DomainId is always the Lanlavik domain here, whatever the current domain
						// is.
						command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out businessResult)));

						// Example: "'A1', 'B2'" splits into "'A1'" and " 'B2'", which are trimmed
						// of spaces and then quotes to A1 and B2 and bound as @ActivityCode0 and
						// @ActivityCode1. The text IN (@ActivityCodes) then becomes IN
						// (@ActivityCode0, @ActivityCode1), so the codes are passed as values and
						// never written into the SQL.
						if (!string.IsNullOrEmpty(lookupOperationKindFilter.ActivityCodes))
						{
							string[] activityCodes = lookupOperationKindFilter.ActivityCodes.Split(',');
							List<string> activityCodeParameterNames = new List<string>();
							for (int index = 0; index < activityCodes.Length; index++)
							{
								string parameterName = "@ActivityCode" + index.ToString(CultureInfo.InvariantCulture);
								activityCodeParameterNames.Add(parameterName);
								command.Parameters.Add(new SqlParameter(parameterName, activityCodes[index].Trim().Trim('\'')));
							}
							command.CommandText = command.CommandText.Replace("@ActivityCodes", string.Join(", ", activityCodeParameterNames));
						}

						if (lookupOperationKindFilter.SupportKinds != SupportKinds.None)
						{
							// Each value returned by EnumHelperPV.StringListValuesOf for the
							// SupportKinds value is parsed as an invariant-culture integer; the
							// resulting list becomes the int table read by SELECT Id FROM
							// @SupportKinds.
							var supportKinds = EnumHelperPV.StringListValuesOf(lookupOperationKindFilter.SupportKinds).Select(item => Convert.ToInt32(item, CultureInfo.InvariantCulture)).ToList();
							command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupportKinds", supportKinds));
						}

						using (SqlDataReader reader = command.ExecuteReader())
						{
							lookupOperationKinds = new LookupOperationKindCollection();

							while (reader.Read())
							{
								lookupOperationKind = new LookupOperationKind();
								lookupOperationKind.Id = SqlQueryService.GetIntFromDataReader(reader, "Id");
								lookupOperationKind.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
								lookupOperationKind.ResourceId = SqlQueryService.GetStringFromDataReader(reader, "ResourceId");
								lookupOperationKinds.Add(lookupOperationKind);
							}
						}
					}
				}
				catch (SqlException exception)
				{
					// Only SqlException is caught here; any other exception propagates to the
					// caller. The error is recorded in businessResult and null is returned, and
					// leaving the using block closes the connection.
					SqlDataExceptionHandlerOperation sqlExceptionHandler = new SqlDataExceptionHandlerOperation();
					sqlExceptionHandler.Analyze(exception, businessResult);
					return null;
				}
			}
			return lookupOperationKinds;
		}
		#endregion
	}
}
