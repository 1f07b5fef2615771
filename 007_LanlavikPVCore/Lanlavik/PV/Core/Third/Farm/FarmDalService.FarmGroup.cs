using System;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// The farm group of a farm, which the fertilizing services (the ferti history, the plans to update) and the
    /// cadastral plot rules read and no other part of <see cref="FarmDalService"/> holds.
    /// </summary>
    public partial class FarmDalService
    {
        /// <summary>
        /// Get a farm group.
        /// </summary>
        /// <param name="farmId">The farm id</param>
        /// <param name="connect">connect of database (null: a connection of its own)</param>
        /// <param name="businessResult">business result (null: SQL errors are only reported by the Guid.Empty answer)</param>
        /// <returns>Farm group Id; Guid.Empty when the farm is not in the current domain or the query fails</returns>
        public static Guid GetFarmGroupId(Guid farmId, Connect connect = null, BusinessResult businessResult = null)
        {
            ParameterHelper.CheckNullParameter(farmId, "farmId");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            Guid farmGroupId = Guid.Empty;

            const string SqlQueryStatement =
                @"  SELECT PV.Farm.FarmGroupId AS FarmGroupId
                                    FROM PV.Farm
                                    WHERE PV.Farm.DomainId = @DomainId
                                    AND PV.Farm.FarmId = @FarmId;";

            Connect connection = null;
            try
            {
                connection = DalHelper.GetConnectLocal(connect);

                using (SqlCommand sqlCommand = connection.CreateSqlCommand(SqlQueryStatement))
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));

                    using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        if (sqlDataReader.Read())
                        {
                            farmGroupId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "FarmGroupId");
                        }
                    }
                }
            }
            catch (SqlException sqlException)
            {
                new SqlDataExceptionHandlerFarm().Analyze(sqlException, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connection, connect);
            }

            return farmGroupId;
        }
    }
}
