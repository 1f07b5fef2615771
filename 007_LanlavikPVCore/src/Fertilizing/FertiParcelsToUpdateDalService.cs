/*
 * Maintains PV.FertiParcelsToUpdate, a work list of farm and harvest-year pairs whose plot data
 * must be recomputed for fertilizing. MarkFertiParcelsToUpdate empties the table through
 * Delete(null) and then refills it from farms, harvest years and plots. Load reads back the
 * current domain's rows grouped by farm. The other deletes remove entries by farm and year pair,
 * by harvest year or by farm. Each method opens its own DataAccessSession and calls Complete only
 * while its BusinessResult still reports success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using System;
using System.Collections.Generic;
using System.Linq;
using SqlDataExceptionHandler = Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>;

namespace Lanlavik.PV.Core.Fertilizing
{
	/// <summary>
	/// Class FertiParcelsToUpdateDalService
	/// </summary>
	internal static class FertiParcelsToUpdateDalService
	{
		public static BusinessResult MarkFertiParcelsToUpdate()
		{
			// Passing null leaves the join out of Delete, so its DELETE has no filter and clears
			// every row of the table before the refill. If that step fails, its result is returned
			// and the insert is never attempted.
			BusinessResult result = Delete(null);

			if (!result.IsSuccess)
			{
				return result;
			}

			// The session reuses the result returned by Delete, so the caller gets one
			// BusinessResult covering both the clearing and the refill.
			using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
			{
				// The insert has no domain condition. It adds one row for each farm and harvest
				// year of the same domain whose YearId is at or after the current harvest year and
				// that has at least one plot for that farm and year. For example, a farm with
				// plots in the current and the next year gets two rows, and a later year without
				// plots gets none.
				string sqlCmd = @"
INSERT INTO PV.FertiParcelsToUpdate (FarmId, HarvestYearId, DomainId)
SELECT F.FarmId, HY.Id, F.DomainId FROM PV.Farm F
    INNER JOIN PV.HarvestYear HY ON HY.DomainId = F.DomainId
WHERE HY.YearId >= @YearId 
    AND EXISTS (SELECT 1 FROM PV.Plot P WHERE P.FarmId = F.FarmId AND P.HarvestYearId = HY.Id AND P.DomainId = F.DomainId)
;";
				using (DataAccessCommand sqlCommand = session.CreateSqlCommand(sqlCmd))
				{
					int currentYearId = FertilizingHelper.GetCurrentHarvestYear();
					sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@YearId", currentYearId));
					sqlCommand.ExecuteNonQuery();
					if (result.IsSuccess)
					{
						session.Complete();
					}
				}
			}

			return result;
		}

		public static BusinessResult<List<FertiParcelsToUpdate>> Load()
		{
			BusinessResult<List<FertiParcelsToUpdate>> result = new BusinessResult<List<FertiParcelsToUpdate>>();
			using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
			{
				string sqlCmd = @"
SELECT FarmId, HarvestYearId
FROM PV.FertiParcelsToUpdate
WHERE DomainId = @DomainId";
				using (DataAccessCommand sqlCommand = session.CreateSqlCommand(sqlCmd))
				{
					sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
					{
						List<FertiParcelsToUpdate> fertiParcelsList = new List<FertiParcelsToUpdate>();

						while (reader.Read())
						{
							Guid farmId = SqlQueryService.GetGuidFromDataReader(reader, "FarmId");
							// The query has no ORDER BY, so each row looks up its farm in the list
							// built so far rather than waiting for FarmId to change. Rows (F1,Y1),
							// (F2,Y1), (F1,Y2) give two entries: F1 with [Y1,Y2] and F2 with [Y1].
							FertiParcelsToUpdate fertiParcels = fertiParcelsList.FirstOrDefault(f => f.FarmId == farmId);
							if (fertiParcels == null)
							{
								fertiParcels = new FertiParcelsToUpdate
								{
									FarmId = farmId,
									HarvestYearIds = new List<Guid>()
								};
								fertiParcelsList.Add(fertiParcels);
							}
							fertiParcels.HarvestYearIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "HarvestYearId"));
						}

						// With no rows for the domain, Value is an empty list, not null.
						result.Value = fertiParcelsList;
					}
					if (result.IsSuccess)
					{
						session.Complete();
					}
				}
			}

			return result;
		}

		public static BusinessResult Delete(IList<Tuple<Guid, Guid>> harvestYearFarmIds)
		{
			BusinessResult result = new BusinessResult();
			using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
			{
				var sqlCmd = @"DELETE FPTU
FROM PV.FertiParcelsToUpdate FPTU";
				// Value1 is matched to HarvestYearId and Value2 to FarmId, so each tuple must be
				// (harvest year, farm), the order the service's Delete builds with Tuple.Create. A
				// null or empty list leaves the statement without a filter, and it then deletes
				// the whole table.
				if (harvestYearFarmIds.IsNotNullOrEmpty())
				{
					sqlCmd += @" 
INNER JOIN @HarvestYearFarmIds HarvestYearFarmIds
    ON FPTU.HarvestYearId = HarvestYearFarmIds.Value1 
    AND FPTU.FarmId = HarvestYearFarmIds.Value2";
				}

				using (DataAccessCommand sqlCommand = session.CreateSqlCommand(sqlCmd))
				{
					// The same test guards the parameter, so the SQL text and the parameter list
					// stay in step. A join on @HarvestYearFarmIds without a matching parameter
					// would not run.
					if (harvestYearFarmIds.IsNotNullOrEmpty())
					{
						sqlCommand.Parameters.Add(
							SqlQueryService.CreateNListParameter("@HarvestYearFarmIds", harvestYearFarmIds));
					}
					sqlCommand.ExecuteNonQuery();
					if (result.IsSuccess)
					{
						session.Complete();
					}
				}
			}
			return result;
		}


		internal static BusinessResult DeleteFromHarvestYears(List<Guid> harvestYearIds, ConnectBase connect)
		{
			ParameterHelper.CheckNullParameter(harvestYearIds, "harvestYearIds");
			BusinessResult result = new BusinessResult();
			// An empty list returns a success result without opening a session or touching the
			// database. A null list is first handed to ParameterHelper.CheckNullParameter.
			if (harvestYearIds.Count == 0)
			{
				return result;
			}
			// Unlike Delete, this statement is limited to the current domain.
			var sqlCmd = @"
DELETE FROM PV.FertiParcelsToUpdate
WHERE DomainId = @DomainId
AND HarvestYearId IN (SELECT Id FROM @HarvestYearIds)
";
			// connect is passed to the session so the caller supplies the connection.
			// DeleteFromFarms takes no such argument.
			using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(connect, result))
			{
				using (DataAccessCommand sqlCommand = session.CreateSqlCommand(sqlCmd))
				{
					sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
					sqlCommand.ExecuteNonQuery();
				}
				if (result.IsSuccess)
				{
					session.Complete();
				}
			}
			return result;
		}

		internal static BusinessResult DeleteFromFarms(List<Guid> farmIds)
		{
			ParameterHelper.CheckNullParameter(farmIds, "farmIds");
			BusinessResult result = new BusinessResult();
			if (farmIds.Count == 0)
			{
				return result;
			}
			var sqlCmd = @"
DELETE FROM PV.FertiParcelsToUpdate
WHERE DomainId = @DomainId
AND FarmId IN (SELECT Id FROM @FarmIds)
";
			using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(result))
			{
				using (DataAccessCommand sqlCommand = session.CreateSqlCommand(sqlCmd))
				{
					sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
					sqlCommand.ExecuteNonQuery();
				}
				if (result.IsSuccess)
				{
					session.Complete();
				}
			}
			return result;
		}
	}
}
