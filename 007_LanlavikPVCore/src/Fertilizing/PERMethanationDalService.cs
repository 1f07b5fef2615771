/*
 * Reads and writes PV.PERMethanation rows, each holding a harvest year, a farm, a methanation kind
 * id and the quantity, N and P figures. Every statement is limited to the current domain, and that
 * domain id is also the value stored on insert, so callers never pass one. Each method hands its
 * ConnectBase to its DataAccessSession. The write and delete methods check their argument with
 * ParameterHelper.CheckNullParameter first, and every method completes the session only while its
 * BusinessResult still reports success.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing.Methanation;
using SqlDataExceptionHandler = Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Class PERMethanationDalService.
    /// </summary>
    public static class PERMethanationDalService
    {
        #region PORTAL method Implementation
        public static BusinessResult<List<PERMethanation>> LoadPERMethanations(PERMethanationFilter filter, ConnectBase connect)
        {
            // Value starts as an empty list, so a query with no match returns an empty list rather
            // than null.
            BusinessResult<List<PERMethanation>> result = new BusinessResult<List<PERMethanation>> { Value = new List<PERMethanation>() };

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(connect, result))
            {
                string sqlCmd = @"SELECT  Id
                                        , HarvestYearId
                                        , FarmId
                                        , OFAGMethanationKindId
                                        , Quantity
                                        , N
                                        , P
                                FROM PV.PERMethanation
                                WHERE DomainId = @DomainId";

                // A null or empty HarvestYearId or FarmId leaves that condition out. The filter
                // object itself is dereferenced, so a null filter throws NullReferenceException.
                // For example, with only HarvestYearId set the text ends with "WHERE DomainId =
                // @DomainId AND HarvestYearId = @HarvestYearId ORDER BY OFAGMethanationKindId;".
                if (!filter.HarvestYearId.IsNullOrEmpty())
                    sqlCmd += " AND HarvestYearId = @HarvestYearId ";

                if (!filter.FarmId.IsNullOrEmpty())
                    sqlCmd += " AND FarmId = @FarmId ";

                sqlCmd += " ORDER BY OFAGMethanationKindId;";

                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(sqlCmd))
                {
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // These tests repeat the ones that built the text, so each placeholder in the
                    // query gets exactly one parameter. Changing one test without the other would
                    // leave a placeholder unbound or add an unused parameter.
                    if (!filter.HarvestYearId.IsNullOrEmpty())
                        sqlCommand.SetParam("@HarvestYearId", filter.HarvestYearId.Value);

                    if (!filter.FarmId.IsNullOrEmpty())
                        sqlCommand.SetParam("@FarmId", filter.FarmId.Value);

                    using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // One object is built per row in ORDER BY OFAGMethanationKindId order,
                            // so the list comes back sorted by kind id.
                            PERMethanation PERMethanation = new PERMethanation
                            {
                                Id = reader.GetGuidValue("Id"),
                                HarvestYearId = reader.GetGuidValue("HarvestYearId"),
                                FarmId = reader.GetGuidValue("FarmId"),
                                OFAGMethanationKindId = reader.GetValue<int>("OFAGMethanationKindId"),
                                Quantity = reader.GetValue<decimal>("Quantity"),
                                N = reader.GetValue<decimal>("N"),
                                P = reader.GetValue<decimal>("P")
                            };

                            result.Value.Add(PERMethanation);
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        public static BusinessResult AddPERMethanation(PERMethanation pERMethanation, ConnectBase connect)
        {
            // The Id is taken from the caller's object rather than generated here. DomainId comes
            // from the current domain, not from the object.
            ParameterHelper.CheckNullParameter(pERMethanation, "PERMethanation");

            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(connect, result))
            {
                string sqlCmd = @"  INSERT INTO PV.PERMethanation ( Id,
                                                                                    DomainId,
                                                                                    HarvestYearId,
                                                                                    FarmId,
                                                                                    OFAGMethanationKindId,
                                                                                    Quantity,
                                                                                    N,
                                                                                    P)
                                                    VALUES (@Id,
                                                            @DomainId,
                                                            @HarvestYearId,
                                                            @FarmId,
                                                            @OFAGMethanationKindId,
                                                            @Quantity,
                                                            @N,
                                                            @P);";

                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(sqlCmd))
                {
                    sqlCommand.SetParam("@Id", pERMethanation.Id);
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    sqlCommand.SetParam("@HarvestYearId", pERMethanation.HarvestYearId);
                    sqlCommand.SetParam("@FarmId", pERMethanation.FarmId);
                    sqlCommand.SetParam("@OFAGMethanationKindId", pERMethanation.OFAGMethanationKindId);
                    sqlCommand.SetParam("@Quantity", pERMethanation.Quantity);
                    sqlCommand.SetParam("@N", pERMethanation.N);
                    sqlCommand.SetParam("@P", pERMethanation.P);

                    sqlCommand.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        public static BusinessResult UpdatePERMethanation(PERMethanation pERMethanation, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(pERMethanation, "PERMethanation");

            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(connect, result))
            {
                // The statement rewrites every stored field except Id and DomainId, which only
                // select the row. The affected-row count is not read, so an Id with no row in the
                // current domain changes nothing and leaves the result as it was.
                string sqlCmd = @"UPDATE PV.PERMethanation SET 
                                                            HarvestYearId = @HarvestYearId,
                                                            FarmId = @FarmId,
                                                            OFAGMethanationKindId = @OFAGMethanationKindId,
                                                            Quantity = @Quantity,
                                                            N = @N,
                                                            P = @P
                                            WHERE PV.PERMethanation.DomainId = @DomainId
                                                AND PV.PERMethanation.Id = @Id";

                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(sqlCmd))
                {
                    // The parameters match the insert's, so an object loaded by
                    // LoadPERMethanations can be written back field for field.
                    sqlCommand.SetParam("@Id", pERMethanation.Id);
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    sqlCommand.SetParam("@HarvestYearId", pERMethanation.HarvestYearId);
                    sqlCommand.SetParam("@FarmId", pERMethanation.FarmId);
                    sqlCommand.SetParam("@OFAGMethanationKindId", pERMethanation.OFAGMethanationKindId);
                    sqlCommand.SetParam("@Quantity", pERMethanation.Quantity);
                    sqlCommand.SetParam("@N", pERMethanation.N);
                    sqlCommand.SetParam("@P", pERMethanation.P);

                    sqlCommand.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        public static BusinessResult DeletePERMethanations(IEnumerable<Guid> pERMethanationIds, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(pERMethanationIds, "PERMethanationIds");

            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(connect, result))
            {
                // The Ids travel as one Guid table parameter. An empty sequence matches no row,
                // and rows of another domain are excluded by the DomainId condition even if their
                // Id is listed.
                string sqlCmd = @"DELETE FROM PV.PERMethanation
                                            WHERE PV.PERMethanation.DomainId = @DomainId
                                                AND PV.PERMethanation.Id IN (SELECT Id FROM @PERMethanationIds)";

                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(sqlCmd))
                {
                    // The name given to CreateGuidTableParameter must match @PERMethanationIds in
                    // the SQL text.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PERMethanationIds", pERMethanationIds));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    sqlCommand.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

		/// <summary>
		/// connect defaults to null, and that null is what the session receives when the caller
		/// passes none.
		/// </summary>
		public static BusinessResult DeletePERMethanationsFromFarmIds(IEnumerable<Guid> farmIds, ConnectBase connect = null)
		{
			ParameterHelper.CheckNullParameter(farmIds, "farmIds");

			BusinessResult result = new BusinessResult();

			using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(connect, result))
			{
				// Removes every row of the current domain whose FarmId is in the list, whatever
				// its harvest year or kind. An empty list deletes nothing.
				string sqlCmd = @"DELETE FROM PV.PERMethanation
                                                WHERE PV.PERMethanation.DomainId = @DomainId
                                                AND PV.PERMethanation.FarmId IN (SELECT Id FROM @farmIds)";

				using (DataAccessCommand sqlCommand = session.CreateSqlCommand(sqlCmd))
				{
					// The parameter name @farmIds must match the lowercase name used in the SQL
					// text above.
					sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@farmIds", farmIds));
					sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

					sqlCommand.ExecuteNonQuery();
				}

				if (result.IsSuccess)
				{
					session.Complete();
				}
			}

			return result;
		}
		#endregion
	}
}
