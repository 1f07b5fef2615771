/*
 * Reads and writes supply batch number rows in the PV.SupplyBatchNumber table of the current
 * domain. Each method opens a DataAccessSession on the given connection and business result,
 * builds its SQL, and completes the session only when that result carries no violations or is
 * still a success. Bulk writes copy the input list into an in-memory SupplyBatchNumberTable and
 * pass it as a PV.SupplyBatchNumberTableType table parameter, so one statement handles the whole
 * list. Deletes remove the link rows in ActionSupply_SupplyBatchNumber and
 * ItemSupplyEntry_SupplyBatchNumber in the same batch as the batch numbers. The sync variants also
 * call SyncSqlQueryService so the sync machinery can see the command and the loaded ids.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.SupplyBatchNumber;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Sync;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.List.SupplyBatchNumber;

using SupplyBatchNumber = Lanlavik.PV.Common.List.SupplyBatchNumber.SupplyBatchNumber;
using Threshold = Lanlavik.PV.Common.Threshold;

public static class SupplyBatchNumberDalService
{
    /// <summary>
    /// Returns lightweight lookup rows (Id, Code, SupplyId, FarmGroupId) sorted by Code, selected
    /// by the filter's LoadingLevel. ByIds uses only the id list; the other levels may narrow by
    /// supply, farm group and, for ByFilterValue, by code.
    /// </summary>
    public static BusinessResult<List<LookupSupplyBatchNumber>> LoadSupplyBatchNumbers(LookupSupplyBatchNumberFilter filter, ConnectBase connect = null)
    {
        // The checks run before any session opens, and each one depends on the loading level:
        // IdsToLoad is required only for ByIds and FilterValue only for ByFilterValue.
        ParameterHelper.CheckNullParameter(filter, "LookupSupplyBatchNumberFilter");
        ParameterHelper.CheckNullParameter(filter.LoadingLevel, "loadingLevel");
        if (filter.LoadingLevel == LoadingLevel.ByIds)
        {
            ParameterHelper.CheckNullParameter(filter.IdsToLoad, "LookupSupplyBatchNumberIds");
        }
        if (filter.LoadingLevel == LoadingLevel.ByFilterValue)
        {
            ParameterHelper.CheckNullParameter(filter.FilterValue, "FilterValue");
        }

        var result = new BusinessResult<List<LookupSupplyBatchNumber>>();
        result.Value = new List<LookupSupplyBatchNumber>();

        // The session receives result, so SqlDataExceptionHandler can record SQL failures as
        // violations on it. Those violations decide whether Complete is called at the end.
        using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
        {
            const string query = @$"SELECT SBN.{nameof(LookupSupplyBatchNumber.Id)}, SBN.{nameof(LookupSupplyBatchNumber.Code)}, SBN.{nameof(LookupSupplyBatchNumber.SupplyId)}, SBN.{nameof(LookupSupplyBatchNumber.FarmGroupId)}
									 FROM PV.SupplyBatchNumber AS SBN
                                     WHERE SBN.{nameof(PhysicalBusinessEntity.DomainId)} = @DomainId ";
            // Clauses are appended to the base text, which already ends with the DomainId
            // condition, so each one starts with AND.
            string finalQuery = query;
            if (filter.LoadingLevel == LoadingLevel.ByIds)
            {
                // With ByIds, SupplyId, FarmGroupId and FilterValue are ignored even when set,
                // because every other clause is in the else branch.
                finalQuery += " AND SBN.Id in (SELECT Id FROM @Ids)";
            }
            else
            {
                // In the non-ByIds branch, supply and farm group clauses are added only for
                // non-empty values. With an empty SupplyId and a set FarmGroupId, the query ends
                // "... DomainId = @DomainId AND SBN.FarmGroupId = @FarmGroupId ORDER BY SBN.Code
                // ;".
                if (!filter.SupplyId.IsNullOrEmpty())
                {
                    finalQuery += " AND SBN.SupplyId = @SupplyId ";
                }
                if (!filter.FarmGroupId.IsNullOrEmpty())
                {
                    finalQuery += " AND SBN.FarmGroupId = @FarmGroupId ";
                }
                if (filter.LoadingLevel == LoadingLevel.ByFilterValue)
                {
                    // The pattern itself comes from CreateStartsWithStringParameter below; the SQL
                    // text only holds the LIKE placeholder.
                    finalQuery += " AND SBN.Code LIKE @FilterValue ";
                }
            }

            // The ORDER BY must be appended last, after every WHERE clause, or the appended AND
            // conditions would land after it.
            finalQuery += $" ORDER BY SBN.{nameof(LookupSupplyBatchNumber.Code)} ; ";

            try
            {
                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(finalQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));

                    if (filter.LoadingLevel == LoadingLevel.ByIds)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", filter.IdsToLoad));
                    }
                    else
                    {
                        // Both Guid parameters are attached in every non-ByIds case, even when the
                        // matching clause was not appended above. The parameter list is therefore
                        // a superset of the placeholders in the text.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", filter.FarmGroupId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", filter.SupplyId));
                        if (filter.LoadingLevel == LoadingLevel.ByFilterValue)
                        {
                            // This parameter is added under the same ByFilterValue condition that
                            // appended the LIKE clause, so the placeholder and its value stay
                            // paired.
                            command.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", filter.FilterValue));
                        }
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var lookupSupplyBatchNumber = new LookupSupplyBatchNumber();

                            // The column names read here are the same nameof values used in the
                            // SELECT list, so renaming a property changes both sides together.
                            lookupSupplyBatchNumber.Id = reader.GetGuidValue(nameof(lookupSupplyBatchNumber.Id));
                            lookupSupplyBatchNumber.Code = reader.GetStringValue(nameof(lookupSupplyBatchNumber.Code));
                            lookupSupplyBatchNumber.SupplyId = reader.GetGuidValue(nameof(lookupSupplyBatchNumber.SupplyId));
                            lookupSupplyBatchNumber.FarmGroupId = reader.GetGuidValue(nameof(lookupSupplyBatchNumber.FarmGroupId));

                            result.Value.Add(lookupSupplyBatchNumber);
                        }
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SqlException is caught. It is turned into violations on result rather than
                // rethrown, and any rows read before the failure stay in result.Value.
                new SqlDataExceptionHandler<LookupSupplyBatchNumber>().Analyze(exception, result);
            }
            // The session is left uncompleted when a SQL error or an earlier violation is on
            // result.
            if (!result.HasViolations())
            {
                dataAccessSession.Complete();
            }
        }

        return result;
    }
    
    /// <summary>
    /// Inserts every item as a new row stamped with the current domain, using one INSERT ... SELECT
    /// over a table parameter. An empty list returns a successful result without opening a session.
    /// </summary>
    public static BusinessResult Add(List<LookupSupplyBatchNumber> supplyBatchNumbers, ConnectBase connect = null)
    {
        var result = new BusinessResult();
        if (supplyBatchNumbers.Any())
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                const string query = @"INSERT INTO PV.SupplyBatchNumber (Id, DomainId, SupplyId, Code, FarmGroupId)
                                                                 SELECT Id, DomainId, SupplyId, Code, FarmGroupId
                                                                 FROM @supplyBatchNumberTable ; ";
                using (var supplyBatchNumberTable = SupplyBatchNumberTable.Create())
                {
                    // The domain id is read once and copied into every row, so the whole batch is
                    // written under one domain whatever the items hold.
                    var domainId = SqlQueryService.GetCurrentDomainId();
                    foreach (var supplyBatchNumber in supplyBatchNumbers)
                    {
                        var row = new SupplyBatchNumberTableData
                        {
                            Id = supplyBatchNumber.Id,
                            DomainId = domainId,
                            SupplyId = supplyBatchNumber.SupplyId,
                            Code = supplyBatchNumber.Code,
                            FarmGroupId = supplyBatchNumber.FarmGroupId,
                        };
                        SupplyBatchNumberTable.Insert(supplyBatchNumberTable, row);
                    }

                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        // The name and the type name must match the @supplyBatchNumberTable
                        // placeholder and the database table type whose columns the INSERT
                        // selects.
                        command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@supplyBatchNumberTable", "PV.SupplyBatchNumberTableType", supplyBatchNumberTable));
                        command.ExecuteNonQuery();
                    }
                }

                // Unlike the loads, completion here is gated on IsSuccess instead of
                // HasViolations.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Loads full SupplyBatchNumber entities, either for statistics (FilterInfoLevels other than
    /// Sync) or for synchronization (exactly Sync). In sync mode it also records the loaded ids
    /// through SyncSqlQueryService.
    /// </summary>
    public static BusinessResult<List<SupplyBatchNumber>> Load(FilterBase filter, ConnectBase connect = null)
    {
        ParameterHelper.CheckNullParameter(filter, "SupplyBatchNumberFilter");
        // The sync-parameter check tests the Sync bit with a mask, while the threshold and branch
        // choices below compare FilterInfoLevels for equality with Sync.
        SyncSqlQueryService.CheckSyncNullParameter((filter.FilterInfoLevels & FilterInfoLevels.Sync) == FilterInfoLevels.Sync);

        var result = new BusinessResult<List<SupplyBatchNumber>>();
        SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
        var thresholdValue = 0;
        // The threshold is fetched only when FilterInfoLevels is exactly Sync; otherwise it stays
        // 0 for CompleteQuery and SaveLastEntityId. Any violation from the lookup is merged into
        // result before the session opens.
        if (filter.FilterInfoLevels == FilterInfoLevels.Sync)
        {
            var thresholdValueResult = new BusinessResult();
            thresholdValue = Threshold.ThresholdService.GetThresholdValue(Threshold.ThresholdConcept.KnockOutLimit, (Progiciel.Data.Connect) connect, thresholdValueResult);
            result.Merge(thresholdValueResult);
        }

        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
        {
            const string query = @$"@SELECT SBN.{nameof(SupplyBatchNumber.Id)}, SBN.{nameof(SupplyBatchNumber.SupplyId)}, SBN.{nameof(SupplyBatchNumber.FarmGroupId)}, SBN.{nameof(SupplyBatchNumber.Code)}
                                     @FROM PV.SupplyBatchNumber SBN
                                     @WHERE SBN.DomainId = @DomainId ";
            var finalQuery = query;
            // The non-sync path narrows only by DefaultFilterSettings.FarmGroupIds and tolerates a
            // null DefaultFilterSettings. The sync path reads SyncFilter, which is dereferenced
            // without a null test.
            if (filter.FilterInfoLevels != FilterInfoLevels.Sync)
            {
                // recherche stats
                if (filter.DefaultFilterSettings is not null && !filter.DefaultFilterSettings.FarmGroupIds.IsNullOrEmpty())
                {
                    finalQuery += " AND SBN.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";
                }
            }
            else
            {
                if (filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
                {
                    finalQuery += " AND SBN.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";
                }
                if (filter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
                {
                    finalQuery += " AND SBN.Id IN (SELECT Id FROM @IdsToLoad)";
                }
            }

            using (DataAccessCommand command = session.CreateSqlCommand(finalQuery))
            {
                result.Value = new List<SupplyBatchNumber>();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // This block repeats the conditions used to build the text, so each table
                // parameter is added exactly when its IN (SELECT Id FROM ...) clause exists. Any
                // new clause above needs the same condition here.
                if (filter.FilterInfoLevels != FilterInfoLevels.Sync)
                {
                    // recherche stats
                    if (filter.DefaultFilterSettings is not null && !filter.DefaultFilterSettings.FarmGroupIds.IsNullOrEmpty())
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.DefaultFilterSettings.FarmGroupIds));
                    }
                }
                else
                {
                    if (filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.SyncFilter.FarmGroupIds));
                    }
                    if (filter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", filter.SyncFilter.IdsToLoad));
                    }
                }

                // CompleteQuery is given the table, alias, key column, threshold and filter after
                // the parameters are attached and before execution, so anything it appends to the
                // command is part of the executed query.
                SqlQueryService.CompleteQuery(command, "PV.SupplyBatchNumber", "SBN", "Id", thresholdValue, filter);

                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var supplyBatchNumber = new SupplyBatchNumber
                        {
                            Id = reader.GetValue<Guid>(nameof(SupplyBatchNumber.Id)),
                        };
                        // When the current sync action is Delete, only Id is read and Code,
                        // SupplyId and FarmGroupId keep their defaults. For example, a deleted row
                        // with Id g yields an entity carrying g and nothing else.
                        if (syncAction != SyncAction.Delete)
                        {
                            supplyBatchNumber.Code = reader.GetStringValue(nameof(SupplyBatchNumber.Code));
                            supplyBatchNumber.SupplyId = reader.GetValue<Guid>(nameof(SupplyBatchNumber.SupplyId));
                            supplyBatchNumber.FarmGroupId = reader.GetValue<Guid>(nameof(SupplyBatchNumber.FarmGroupId));
                        }

                        result.Value.Add(supplyBatchNumber);
                    }
                    // Runs inside the reader block once all rows are read, with the same threshold
                    // passed to CompleteQuery.
                    if (filter.FilterInfoLevels == FilterInfoLevels.Sync)
                    {
                        // store les informations sur les lignes supprimées (lors les tables sont de type SaneDataEntity)
                        SyncSqlQueryService.SaveLastEntityId(result.Value, item => item.Id, thresholdValue);
                    }
                }
            }

            // As with the lookup load, completion depends on the absence of violations, including
            // any merged from the threshold lookup.
            if (!result.HasViolations())
            {
                session.Complete();
            }
        }

        return result;
    }
    
    /// <summary>
    /// Does the same table-parameter INSERT as Add, but also calls UseContextInQuery on the
    /// command. Unlike Add, it requires the connection argument.
    /// </summary>
    public static BusinessResult AddSync(List<SupplyBatchNumber> supplyBatchNumbers, ConnectBase connect)
    {
        var result = new BusinessResult();
        if (supplyBatchNumbers.Any())
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                const string query = @"INSERT INTO PV.SupplyBatchNumber (Id, DomainId, SupplyId, Code, FarmGroupId)
                                                          SELECT Id, DomainId, SupplyId, Code, FarmGroupId
                                                          FROM @supplyBatchNumberTable ; ";
                using (var supplyBatchNumberTable = SupplyBatchNumberTable.Create())
                {
                    var domainId = SqlQueryService.GetCurrentDomainId();
                    foreach (var supplyBatchNumber in supplyBatchNumbers)
                    {
                        var row = new SupplyBatchNumberTableData
                        {
                            Id = supplyBatchNumber.Id,
                            DomainId = domainId,
                            SupplyId = supplyBatchNumber.SupplyId,
                            Code = supplyBatchNumber.Code,
                            FarmGroupId = supplyBatchNumber.FarmGroupId
                        };
                        SupplyBatchNumberTable.Insert(supplyBatchNumberTable, row);
                    }

                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@supplyBatchNumberTable", "PV.SupplyBatchNumberTableType", supplyBatchNumberTable));
                        // UseContextInQuery is applied after the table parameter is attached and
                        // before ExecuteNonQuery.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept.SupplyBatchNumber, command);
                        command.ExecuteNonQuery();
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Rewrites SupplyId, FarmGroupId and Code of existing rows from the input list. The Id and
    /// DomainId columns only serve to find the row.
    /// </summary>
    public static BusinessResult Update(List<SupplyBatchNumber> supplyBatchNumbers, ConnectBase connect)
    {
        var result = new BusinessResult();
        if (supplyBatchNumbers.Any())
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // The join on Id and DomainId means items whose Id is not in the table for the
                // current domain are skipped silently, and ExecuteNonQuery's count is not
                // inspected.
                const string query = @"UPDATE PV.SupplyBatchNumber
                                        SET SupplyId = SBNT.SupplyId,
                                            FarmGroupId = SBNT.FarmGroupId,
                                            Code = SBNT.Code
                                        FROM PV.SupplyBatchNumber
                                        INNER JOIN @supplyBatchNumberTable SBNT ON PV.SupplyBatchNumber.Id = SBNT.Id
                                            AND PV.SupplyBatchNumber.DomainId = SBNT.DomainId ; ";
                using (var supplyBatchNumberTable = SupplyBatchNumberTable.Create())
                {
                    var domainId = SqlQueryService.GetCurrentDomainId();
                    foreach (var supplyBatchNumber in supplyBatchNumbers)
                    {
                        // The row carries the current domain id, which the UPDATE join compares
                        // with the stored DomainId.
                        var row = new SupplyBatchNumberTableData
                        {
                            Id = supplyBatchNumber.Id,
                            DomainId = domainId,
                            SupplyId = supplyBatchNumber.SupplyId,
                            Code = supplyBatchNumber.Code,
                            FarmGroupId = supplyBatchNumber.FarmGroupId
                        };
                        SupplyBatchNumberTable.Insert(supplyBatchNumberTable, row);
                    }

                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@supplyBatchNumberTable", "PV.SupplyBatchNumberTableType", supplyBatchNumberTable));
                        SyncSqlQueryService.UseContextInQuery(SyncConcept.SupplyBatchNumber, command);
                        command.ExecuteNonQuery();
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Deletes the batch numbers with the given ids, together with their ActionSupply and
    /// ItemSupplyEntry link rows, in one batch. An empty list returns success without touching the
    /// database.
    /// </summary>
    public static BusinessResult Delete(List<Guid> ids, ConnectBase connect)
    {
        var result = new BusinessResult();
        if (ids.Any())
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // En plus de SupplyBatchNumber on supprime les liaisons ActionSupply_SupplyBatchNumber et ItemSupplyEntry_SupplyBatchNumber
                // Pas d'appel aux règles pour ça
                const string query = $@" DELETE PV.{nameof(SupplyBatchNumber)} 
                                      WHERE DomainId = @DomainId AND Id IN (SELECT Id FROM @Ids) ; ";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // @DomainId and @Ids are shared by all three DELETE statements that make up
                    // the final text.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
                    // UseContextInQuery is applied while CommandText still holds only the main
                    // DELETE. The link deletes are then put in front of whatever text is present
                    // at that point.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept.SupplyBatchNumber, command);

                    // Prefixing the link deletes makes them run first, so link rows pointing at
                    // these ids are removed before the batch numbers themselves.
                    command.CommandText = @" DELETE PV.ActionSupply_SupplyBatchNumber
                                                  WHERE DomainId = @DomainId AND SupplyBatchNumberId IN(SELECT Id FROM @Ids) ;
                                                  DELETE PV.ItemSupplyEntry_SupplyBatchNumber
                                                  WHERE DomainId = @DomainId AND SupplyBatchNumberId IN(SELECT Id FROM @Ids) ; " + command.CommandText;
                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        return result;
    }
    /// <summary>
    /// Deletes the batch numbers matching an exact farm group, supply and code, plus their
    /// ActionSupply, ItemSupplyEntry and EquipmentMaintenanceSupply links. It returns true when at
    /// least one batch number row was removed.
    /// </summary>
    public static BusinessResult<bool> Delete(Guid farmGroupId, Guid supplyId, string code, ConnectBase connect = null)
    {
        var result = new BusinessResult<bool>();
        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
        {
            // En plus de SupplyBatchNumber on supprime les liaisons ActionSupply_SupplyBatchNumber et ItemSupplyEntry_SupplyBatchNumber
            // Pas d'appel aux règles pour ça
            const string query = @$"   
DECLARE @Ids table (Id uniqueidentifier);
INSERT INTO @Ids
SELECT Id FROM PV.{nameof(SupplyBatchNumber)}
WHERE {nameof(SupplyBatchNumber.DomainId)} = @DomainId  AND {nameof(SupplyBatchNumber.FarmGroupId)} = @FarmGroupId AND {nameof(SupplyBatchNumber.SupplyId)} = @SupplyId AND {nameof(SupplyBatchNumber.Code)} = @Code ;                                

DELETE PV.ActionSupply_SupplyBatchNumber
WHERE DomainId = @DomainId AND {nameof(ActionSupply_SupplyBatchNumber.SupplyBatchNumberId)} IN (SELECT Id FROM @Ids);

DELETE PV.ItemSupplyEntry_SupplyBatchNumber
WHERE DomainId = @DomainId AND {nameof(ItemSupplyEntry_SupplyBatchNumber.SupplyBatchNumberId)} IN (SELECT Id FROM @Ids);

DELETE FROM PV.EquipmentMaintenanceSupply_SupplyBatchNumber
WHERE DomainId = @DomainId AND SupplyBatchNumberId IN (SELECT Id FROM @Ids);

DELETE PV.{nameof(SupplyBatchNumber)} 
WHERE DomainId = @DomainId AND Id IN (SELECT Id FROM @Ids);

IF (@@ROWCOUNT > 0)
    SELECT 1 ;
ELSE
    SELECT 0 ;
";

            // The SQL first captures the matching ids in the @Ids table variable, so all four
            // deletes work on the same set even after some rows are gone. @@ROWCOUNT is read right
            // after the last DELETE, so it counts batch number rows only, not links.
            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                // Code is matched with equality, not LIKE, so only an exact code selects a row.
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", code, false));

                using (var reader = command.ExecuteScalar())
                {
                    // The batch returns 1 or 0 as a scalar. For example, no row with that code
                    // gives SELECT 0 and Value false, and a missing scalar also gives false.
                    result.Value = reader.CommandResultAsInt.HasValue && reader.CommandResultAsInt.Value == 1;
                }
            }

            // The session is completed on success even when nothing matched and Value is false.
            if (result.IsSuccess)
            {
                session.Complete();
            }
        }

        return result;
    }

    /// <summary>
    /// Deletes every batch number belonging to the given supplies, with their ActionSupply and
    /// ItemSupplyEntry links.
    /// </summary>
    public static BusinessResult DeleteFromSupplyIds(List<Guid> supplyIds, ConnectBase connect)
    {
        var result = new BusinessResult();
        if (supplyIds.Any())
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // ActionSupply links are matched by their own SupplyId column, while
                // ItemSupplyEntry links are found through a join to SupplyBatchNumber on SupplyId.
                // That join needs the batch number rows to exist, so the main DELETE must stay
                // last.
                const string query = @$"DELETE PV.ActionSupply_SupplyBatchNumber
                                     WHERE DomainId = @DomainId AND {nameof(ActionSupply_SupplyBatchNumber.SupplyId)} IN (SELECT Id FROM @SupplyIds) ;
                                     DELETE PV.ItemSupplyEntry_SupplyBatchNumber
                                     FROM PV.{nameof(ItemSupplyEntry_SupplyBatchNumber)} ISESBN
                                     INNER JOIN PV.{nameof(SupplyBatchNumber)} SBN ON (ISESBN.{nameof(ItemSupplyEntry_SupplyBatchNumber.SupplyBatchNumberId)} = SBN.Id AND ISESBN.DomainId = SBN.DomainId)
                                     WHERE ISESBN.DomainId = @DomainId AND SBN.SupplyId IN (SELECT Id FROM @SupplyIds) ;
                                     DELETE PV.{nameof(SupplyBatchNumber)} 
                                     WHERE DomainId = @DomainId AND {nameof(SupplyBatchNumber.SupplyId)} IN (SELECT Id FROM @SupplyIds) ; ";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Deletes batch number rows whose FarmGroupId is in the list, scoped to the current domain.
    /// The SQL holds only this one DELETE.
    /// </summary>
    public static BusinessResult DeleteFromFarmGroupIds(List<Guid> farmGroupIds, ConnectBase connect = null)
    {
        var result = new BusinessResult();
        if (farmGroupIds.Any())
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // The same @FarmGroupIds name is used in the text and in the table parameter
                // below.
                const string query = @$"DELETE PV.{nameof(SupplyBatchNumber)} 
                                     WHERE DomainId = @DomainId AND {nameof(SupplyBatchNumber.FarmGroupId)} IN (SELECT Id FROM @FarmGroupIds) ; ";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Updates the given batch numbers, then folds any of them that duplicate another stored row
    /// into that row. A duplicate shares domain, supply, farm group and code but has a different
    /// Id.
    /// </summary>
    public static BusinessResult Merge(List<SupplyBatchNumber> supplyBatchNumbers, ConnectBase connect = null)
    {
        var result = new BusinessResult();
        if (supplyBatchNumbers.Any())
        {
            // The batch runs in a fixed order. Duplicate pairs are captured first; the items' own
            // rows are then updated; links are moved from the incoming ids to the existing ids;
            // and finally the incoming rows are deleted. For example, item a1 with code X matching
            // stored row e1 becomes the pair (a1, e1), a1's links move to e1, and a1 is deleted.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // si un JEU CA un code identique à une JEU existante on remplace les références par la JEU existante
                const string query = @"DECLARE @ExistingIds table (CurrentId uniqueidentifier, ExistingId uniqueidentifier) ;

                            INSERT INTO @ExistingIds
                            SELECT SBNT.Id, SBN.Id FROM PV.SupplyBatchNumber SBN
                            INNER JOIN @supplyBatchNumberTable SBNT ON SBN.Id <> SBNT.Id AND SBN.DomainId = SBNT.DomainId AND SBN.SupplyId = SBNT.SupplyId AND SBN.Code = SBNT.Code AND SBN.FarmGroupId = SBNT.FarmGroupId

                            UPDATE PV.SupplyBatchNumber
                            SET SupplyId = SBNT.SupplyId,
                                FarmGroupId = SBNT.FarmGroupId,
                                Code = SBNT.Code
                            FROM PV.SupplyBatchNumber SBN
                            INNER JOIN @supplyBatchNumberTable SBNT ON SBN.Id = SBNT.Id AND SBN.DomainId = SBNT.DomainId ;

                            UPDATE PV.ActionSupply_SupplyBatchNumber
                            SET SupplyBatchNumberId = E.ExistingId
                            FROM PV.ActionSupply_SupplyBatchNumber ASSBN
                            INNER JOIN @ExistingIds E ON E.CurrentId = ASSBN.SupplyBatchNumberId ;

                            UPDATE PV.ItemSupplyEntry_SupplyBatchNumber
                            SET SupplyBatchNumberId = E.ExistingId
                            FROM PV.ItemSupplyEntry_SupplyBatchNumber ISESBN
                            INNER JOIN @ExistingIds E ON E.CurrentId = ISESBN.SupplyBatchNumberId ;

                            DELETE PV.SupplyBatchNumber
                            WHERE DomainId = @DomainId AND Id IN (SELECT CurrentId FROM @ExistingIds) ;";
                // Duplicates are found from the incoming table values against other stored rows
                // before the UPDATE runs. An item that matches nothing is simply updated and kept.
                using (var supplyBatchNumberTable = SupplyBatchNumberTable.Create())
                {
                    var domainId = SqlQueryService.GetCurrentDomainId();
                    foreach (var supplyBatchNumber in supplyBatchNumbers)
                    {
                        var row = new SupplyBatchNumberTableData
                        {
                            Id = supplyBatchNumber.Id,
                            DomainId = domainId,
                            SupplyId = supplyBatchNumber.SupplyId,
                            Code = supplyBatchNumber.Code,
                            FarmGroupId = supplyBatchNumber.FarmGroupId
                        };
                        SupplyBatchNumberTable.Insert(supplyBatchNumberTable, row);
                    }

                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@supplyBatchNumberTable", "PV.SupplyBatchNumberTableType", supplyBatchNumberTable));
                        // @DomainId is needed only by the final DELETE of merged rows; the other
                        // statements take DomainId from the table parameter.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.ExecuteNonQuery();
                    }
                }

                // A failure in any step leaves result unsuccessful, and the session is then not
                // completed.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        return result;
    }
}
