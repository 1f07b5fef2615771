/*
 * Reads, writes and deletes the operation-price filter setting, a single
 * IsFilteredOnUsedOperations flag stored per domain. A row belongs either to a third (ThirdId) or
 * to the domain level (ThirdId NULL). Saving first tries an UPDATE and falls back to an INSERT
 * when the UPDATE reports zero. Each operation runs in its own DataAccessSession, which is
 * completed only when the BusinessResult is still successful. The client-level bulk load and save
 * throw NotImplementedException.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;
using System;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Economic.Operation
{
    public class OperationPriceSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Returns a result whose Value is null when no row matches the scope. If several rows
        /// match, the last one read wins.
        /// </summary>
        public override BusinessResult<SettingsBase> LoadDataBaseSettings(PVContextLevel level, object param, Guid? thirdId, int domainId, Lanlavik.Progiciel.Data.Connect connect)
        {
            BusinessResult<SettingsBase> result = new BusinessResult<SettingsBase>();
            OperationPriceSettings operationPriceSetting = null;
            using (DataAccessSession<SqlDataExceptionHandler<OperationPriceSettings>> session = new DataAccessSession<SqlDataExceptionHandler<OperationPriceSettings>>(connect, result))
            {
                string sqlQueryWithAllClauses = @"SELECT OperationPriceFilterSettings.Id,
                                                              OperationPriceFilterSettings.IsFilteredOnUsedOperations
                                                       FROM PV.OperationPriceFilterSettings OperationPriceFilterSettings
                                                       WHERE OperationPriceFilterSettings.DomainId = @DomainId
                                                       AND OperationPriceFilterSettings.ThirdId ";

                // The third's row is read only at Account level with a thirdId. Any other
                // combination reads the domain-level row; for example, Account level with a null
                // thirdId reads the row where ThirdId IS NULL.
                if (level == PVContextLevel.Account && thirdId != null)
                {
                    sqlQueryWithAllClauses += "= @ThirdId;";
                }
                else
                {
                    sqlQueryWithAllClauses += "IS NULL;";
                }

                using (DataAccessCommand command = session.CreateSqlCommand(sqlQueryWithAllClauses))
                {
                    command.ClearParams();
                    command.SetParam("@DomainId", domainId);
                    // This condition must stay identical to the one that built the WHERE clause,
                    // so that @ThirdId is bound exactly when the SQL uses it.
                    if (level == PVContextLevel.Account && thirdId != null)
                    {
                        command.SetParam("@ThirdId", thirdId.Value);
                    }
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            operationPriceSetting = new OperationPriceSettings();
                            operationPriceSetting.SettingsId = reader.GetGuidValue("Id");
                            // The flag is stored as a nullable short. Only 1 gives true; NULL or
                            // any other value, such as 2, gives false.
                            if (reader.GetNullableValue<short>("IsFilteredOnUsedOperations") != null)
                            {
                                if (reader.GetNullableValue<short>("IsFilteredOnUsedOperations").Value == 1)
                                {
                                    operationPriceSetting.IsFilteredOnUsedOperations = true;
                                }
                                else
                                {
                                    operationPriceSetting.IsFilteredOnUsedOperations = false;
                                }
                            }
                            else
                            {
                                operationPriceSetting.IsFilteredOnUsedOperations = false;
                            }
                        }
                    }
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            result.Value = operationPriceSetting;
            return result;
        }

        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Lanlavik.Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Unlike loading, the scope here depends only on thirdId and not on level. A non-null
        /// thirdId always targets that third's row. The cast throws InvalidCastException if
        /// settings is not an OperationPriceSettings.
        /// </summary>
        public override BusinessResult SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Lanlavik.Progiciel.Data.Connect connect)
        {
            BusinessResult result = new BusinessResult();
            OperationPriceSettings operationPriceSettings = (OperationPriceSettings)settings;
            string sqlQueryWithAllClauses;
            using (DataAccessSession<SqlDataExceptionHandler<OperationPriceSettings>> session = new DataAccessSession<SqlDataExceptionHandler<OperationPriceSettings>>(connect, result))
            {
                int resCommand = 0;
                sqlQueryWithAllClauses = @"UPDATE PV.OperationPriceFilterSettings
                                                SET PV.OperationPriceFilterSettings.IsFilteredOnUsedOperations = @isFilteredOnUsedOperations
                                                WHERE PV.OperationPriceFilterSettings.DomainId = @DomainId
                                                AND PV.OperationPriceFilterSettings.ThirdId ";
                if (thirdId != null)
                {
                    sqlQueryWithAllClauses += " = @ThirdId;";
                }
                else
                {
                    sqlQueryWithAllClauses += "IS NULL;";
                }
                using (DataAccessCommand command = session.CreateSqlCommand(sqlQueryWithAllClauses))
                {
                    command.ClearParams();
                    // The domain comes from the domainId argument, so both the UPDATE and the
                    // INSERT write to the requested domain.
                    command.SetParam("@DomainId", domainId);
                    command.SetParam("@IsFilteredOnUsedOperations", operationPriceSettings.IsFilteredOnUsedOperations);
                    if (thirdId != null)
                    {
                        command.SetParam("@ThirdId", thirdId.Value);
                    }

                    // A result of zero from the UPDATE is taken to mean there is no row for this
                    // scope yet, and it triggers the INSERT below.
                    resCommand = command.ExecuteNonQuery().CommandResult;
                }

                if (resCommand == 0)
                {
                    // The new row takes its Id from SettingsId. ThirdId is bound as the nullable
                    // argument for both third-level and domain-level rows.
                    sqlQueryWithAllClauses = @"INSERT INTO PV.OperationPriceFilterSettings(Id, ThirdId, DomainId, IsFilteredOnUsedOperations)
                                                    VALUES(@Id, @ThirdId, @DomainId, @IsFilteredOnUsedOperations)";
                    using (DataAccessCommand command = session.CreateSqlCommand(sqlQueryWithAllClauses))
                    {
                        command.ClearParams();
                        command.SetParam("@Id", operationPriceSettings.SettingsId);
                        command.SetParam("@ThirdId", thirdId);
                        command.SetParam("@DomainId", domainId);
                        command.SetParam("@IsFilteredOnUsedOperations", operationPriceSettings.IsFilteredOnUsedOperations);
                        command.ExecuteNonQuery();
                    }
                }
                // A failure in either the UPDATE or the INSERT leaves the session uncompleted.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Lanlavik.Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes the rows of the listed thirds in the current domain, which comes from
        /// CreateDomainIdParameter rather than from an argument. Domain-level rows have ThirdId
        /// NULL, so they never match the IN list.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // A null businessResult is replaced by a local one so the session still has a result
            // to record into. Errors written to it are not visible to the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            using (DataAccessSession<SqlDataExceptionHandler<OperationPriceSettings>> session = new DataAccessSession<SqlDataExceptionHandler<OperationPriceSettings>>(connect, businessResult))
            {
                string sqlQueryWithAllClauses = @"DELETE FROM PV.OperationPriceFilterSettings
                                                             WHERE PV.OperationPriceFilterSettings.DomainId = @DomainId
                                                             AND PV.OperationPriceFilterSettings.ThirdId In (SELECT Id FROM @ThirdIds);";

                using (DataAccessCommand command = session.CreateSqlCommand(sqlQueryWithAllClauses))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The third ids are passed as a table parameter, and the query reads them from
                    // its Id column.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
                    command.ExecuteNonQuery();
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
}
