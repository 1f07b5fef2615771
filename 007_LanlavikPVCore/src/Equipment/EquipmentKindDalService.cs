/*
 * Loads the equipment kinds of the current domain into a collection, giving each kind's id, its
 * image id and a name taken from a resource column that SqlQueryService builds. The query joins
 * kinds to their image rows on both kind id and domain id, so a kind with no image row in the same
 * domain is left out. The read runs inside a transaction scope whose option comes from the
 * caller's connection, and a local connection is obtained through DalHelper. A SqlException is
 * analyzed into the returned result rather than thrown.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Transactions;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Class permet de charger les informations à partir de la BD.
    /// </summary>
    public class EquipmentKindDalService
    {
        /// <summary>
        /// Returns the equipment kinds of the current domain, each with its image id and name; an
        /// empty collection when the domain has none. On a SqlException the result is analyzed into
        /// the BusinessResult that is returned, without a value.
        /// </summary>
        public BusinessResult<EquipmentKindCollection> LoadEquipmentKinds(EquipmentKindFilter equipmentKindFilter, Connect connect)
        {
            //check params
            ParameterHelper.CheckNullParameter(equipmentKindFilter, nameof(equipmentKindFilter));
            SyncSqlQueryService.CheckSyncNullParameter(equipmentKindFilter.FilterInfoLevels.Equals(PV.Common.BusinessFilter.FilterInfoLevels.Excalibur));

            BusinessResult<EquipmentKindCollection> businessResult = new BusinessResult<EquipmentKindCollection>();

            //local variables
            string commandText;
            SqlDataReader dataReader;            
            EquipmentKindCollection equipmentKindCollection = new EquipmentKindCollection();
            EquipmentKind equipmentKind;
            Connect connectLocal = null;
            // Created before the try block so the finally block can always dispose it; its option
            // follows the caller's connection, so the read joins that context rather than choosing
            // its own.
            var transactionScope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));

            try
            {
                //Ouvrir la connexion a la base de données
                connectLocal = DalHelper.GetConnectLocal(connect);
                commandText = $@"    SELECT PV_System.EquipmentKind.Id
                                                , PV.EquipmentKind_Image.ImageId
                                                , {SqlQueryService.GetResourceStringFromTarget()}    FROM PV_System.EquipmentKind
                                                INNER JOIN PV.EquipmentKind_Image ON (PV.EquipmentKind_Image.EquipmentKindId = PV_System.EquipmentKind.Id
                                                                                            AND PV.EquipmentKind_Image.DomainId = PV_System.EquipmentKind.DomainId)
                                                WHERE PV_System.EquipmentKind.DomainId = @LanlavikDomainId;";

                using (var dalCommand = connectLocal.CreateSqlCommand(commandText))
                {
                    #region Add parameters values to dalCommand
                    // Clearing first leaves the domain id as the command's only parameter.
                    dalCommand.Parameters.Clear();
                    dalCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    #endregion

                    #region Read database
                    using (dataReader = dalCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // A new object per row keeps every collection entry distinct.
                            equipmentKind = new EquipmentKind();

                            /** Id **/
                            equipmentKind.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                            equipmentKind.ImageId = SqlQueryService.GetGuidFromDataReader(dataReader, "ImageId");
                            equipmentKind.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");

                            equipmentKindCollection.Add(equipmentKind);
                        }
                    }
                    #endregion
                }

                //Returning result
                if (businessResult.IsSuccess)
                {
                    // Complete is reached only after every row has been read; disposing the scope
                    // without it leaves the transaction uncommitted.
                    transactionScope.Complete();
                }
            }
            catch (SqlException ex)
            {
                var sqlDataExceptionHandler = new SqlDataExceptionHandler<EquipmentKind>();
                sqlDataExceptionHandler.Analyze(ex, businessResult);
                // Returns with no Value set, so callers see only the analyzed error; the finally
                // block still runs before the method exits.
                return businessResult;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
                transactionScope?.Dispose();
            }

            // Reached only when no SqlException occurred; with no matching rows the value is an
            // empty collection, not null.
            businessResult.Value = equipmentKindCollection;
            return businessResult;
        }
    }
}
