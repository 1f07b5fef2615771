/*
 * Reads and writes rows of the PV.HarvestYear table for the current domain and, when years are
 * deleted, clears the many records that depend on them. The public instance methods add, load,
 * update and delete lists of years. Each opens its own RequiresNew TransactionScope and a fresh
 * connection, reports SQL errors and business rule outcomes into a BusinessResult, and completes
 * the scope only when that result allows it. Deletion first asks GetHarvestYearIdUsed which years
 * are still referenced, then hands the rest to DeleteHarvestYearLinkedConcepts, which runs a fixed
 * sequence of child deletes on the shared connection before the year rows themselves are removed.
 * The static lookups find the latest, previous, next or all earlier years by YearId order, on a
 * caller's connection or on one they obtain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Transactions;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Common.DalTools;

using System.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.List.HarvestYear
{
    /// <summary>
    /// Data access for harvest years. Almost every query here is limited to the current domain,
    /// through SqlQueryService.CreateDomainIdParameter or GetCurrentDomainId. The one exception is
    /// the sync DELETE_ELEMENTS load, which has no domain clause.
    /// </summary>
    public class HarvestYearDalService
    {
        /// <summary>
        /// Concept handed to SyncSqlQueryService.UseContextInQuery on each insert, update and
        /// delete command of PV.HarvestYear in this class.
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.HARVEST_YEAR;

        /// <summary>
        /// Ajoute une liste de HarvestYears à partir d'un objet HarvestYear
        /// </summary>
        /// <param name="harvestYears">Liste des HarvestYears à ajouter</param>
        /// <param name="harvestYearFilter">Filtre contenant les valeurs nécessaires à l'appel.</param>
        /// <param name="businessResult">Retourne un objet "BusinessResult" qui contient les Messages, Erreurs ou avertissements potentiels.</param>
        public void AddHarvestYears(IEnumerable<Lanlavik.PV.Common.List.HarvestYear.HarvestYear> harvestYears, Lanlavik.PV.Common.List.HarvestYear.HarvestYearFilter harvestYearFilter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(harvestYears, "harvestYears");
            ParameterHelper.CheckNullParameter(harvestYearFilter, "harvestYearFilter");
            SyncSqlQueryService.CheckSyncNullParameter(harvestYearFilter.FilterInfoLevels == FilterInfoLevels.DICO_DATA_SYNC);

            // Holds the ids of the years actually inserted. Only these get fertilizer component
            // data sets, so a year that is skipped as null, or never reached after an error, gets
            // none.
            List<Guid> addedHarvestYearIds = new List<Guid>();

            // A null result is replaced by a local one so violations can still be recorded. The
            // caller then cannot see them, but the commit decision below still depends on them.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // RequiresNew gives this insert batch a transaction of its own, independent of any
            // ambient one. Disposing the scope without Complete leaves the inserts uncommitted.
            using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect();

                try
                {
                    connect.Open();

                    // One statement text serves every year. DomainId comes from the current
                    // domain, not from the item, so the caller cannot insert into another domain.
                    string queryString = @"INSERT INTO PV.HarvestYear (Id,DomainId,YearId,IsVisible ) 
                                            VALUES (@Id, @DomainId, @YearId, @IsVisible);";


                    // Example with years A, B and C where B's insert raises a SqlException. A is
                    // inserted and its id recorded. The handler analyses the exception against B
                    // in businessResult and the loop stops, so C is never tried. If that analysis
                    // leaves a violation, the scope is not completed and A is not committed
                    // either.
                    foreach (Lanlavik.PV.Common.List.HarvestYear.HarvestYear harvestYear in harvestYears)
                    {
                        // Null entries are skipped silently and add no violation.
                        if (harvestYear != null)
                        {
                            try
                            {
                                using (SqlCommand cmd = connect.CreateSqlCommand(queryString))
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());

                                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@Id", harvestYear.Id));
                                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateIntParameter("@YearId", harvestYear.YearId));
                                    // IsVisible is cast to int for the shared int parameter
                                    // helper. LoadHarvestYears reads the same column back as a
                                    // small int.
                                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateIntParameter("@IsVisible", (int)harvestYear.IsVisible));

                                    // The sync context is attached to each command before it runs,
                                    // so every inserted row goes through it.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                                    cmd.ExecuteNonQuery();
                                }
                                // Add HarvestYear Id to harvestYearIds
                                addedHarvestYearIds.Add(harvestYear.Id);

                            }


                            catch (SqlException ex)
                            {
                                SqlDataExceptionHandlerHarvestYear sqlHandler = new SqlDataExceptionHandlerHarvestYear();
                                sqlHandler.Analyze(ex, harvestYear, businessResult);
                                // break ends the whole loop at the first SQL failure, so the
                                // remaining years are not attempted in this call.
                                break;
                            }
                        }
                    }

                    // In DICO_DATA_SYNC mode only the year rows are written. Otherwise the
                    // component data sets are created on the same connection, inside this same
                    // transaction.
                    if (harvestYearFilter.FilterInfoLevels != FilterInfoLevels.DICO_DATA_SYNC)
                    {
                        // HarvestYear Components
                        // ----------------------
                        FertilizerDalService fertilizerDalService = new FertilizerDalService();

                        // This also runs when the loop stopped early, using only the ids inserted
                        // before the failure. Its violations are merged in, so they can block the
                        // commit as well.
                        BusinessResult businessResultTemp = fertilizerDalService.CreateHarvestYearComponentDataSets(addedHarvestYearIds, null, connect);

                        businessResult.Merge(businessResultTemp);
                    }

                    //---
                    // Finish the transaction
                    if (!businessResult.HasViolations())
                    {
                        // Completing is the only path to a commit. A violation from an insert,
                        // from the component creation, or one already present in the caller's
                        // businessResult leaves the whole batch uncommitted.
                        transaction.Complete();
                    }
                }
                finally
                {
                    // The connection is disposed whether or not an exception escaped. A non-SQL
                    // exception, or a SqlException raised outside the per-item try, propagates
                    // after this and the scope is disposed without Complete.
                    connect?.Dispose();
                }
            }
        }

        /// <summary>
        /// Renvoi une liste de HarvestYears.
        /// </summary>
        /// <param name="harvestYearIds">Liste des HarvestYears à renvoyer.</param>
        /// <param name="harvestYearFilter">Filtre contenant les valeurs nécessaires à l'appel et contenant les options d'accès à la BDD.</param>
        /// <param name="businessResult">Retourne un objet "BusinessResult" qui contient les Messages, Erreurs ou avertissements potentiels.</param>
        /// <returns>Renvoie une liste de HarvestYears</returns>
        public HarvestYearCollection LoadHarvestYears(List<Guid> harvestYearIds, Lanlavik.PV.Common.List.HarvestYear.HarvestYearFilter harvestYearFilter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(harvestYearFilter, "harvestYearFilter");
            SyncSqlQueryService.CheckSyncNullParameter(harvestYearFilter.FilterInfoLevels == FilterInfoLevels.DICO_DATA_SYNC);

            // Outside sync mode a loading level is required. An id list is required only when that
            // level lacks the FULL flag, which is what lets GetHarvestYear(int) pass null ids with
            // FULL.
            if (harvestYearFilter.FilterInfoLevels != FilterInfoLevels.DICO_DATA_SYNC)
            {
                ParameterHelper.CheckNullParameter(harvestYearFilter.LoadingLevel, "loadingLevel");
                if ((harvestYearFilter.LoadingLevel & LoadingLevel.FULL) != LoadingLevel.FULL)
                {
                    ParameterHelper.CheckNullParameter(harvestYearIds, "harvestYearIds");
                }
            }

            // Stays null if the query fails. On success it is a collection, which is empty when no
            // row matches.
            HarvestYearCollection result = null;

            Lanlavik.PV.Common.List.HarvestYear.HarvestYear resultItem;

            // The sync action is read once and steers both the SQL text built below and which
            // columns are filled from each row.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect();

                try
                {
                    connect.Open();

                    // The main keywords carry an @ marker, and the clauses appended below keep
                    // that style. CompleteQuery receives the finished command, with table
                    // PV.HarvestYear and key column Id, before it executes.
                    string queryString = @"@SELECT PV.HarvestYear.Id,
                                                PV.HarvestYear.YearId,
                                                PV.HarvestYear.IsVisible
                                            @FROM PV.HarvestYear ";

                    if (harvestYearFilter.FilterInfoLevels != FilterInfoLevels.DICO_DATA_SYNC)
                    {
                        // Normal loads are limited to the current domain. Visibility and id
                        // filters are then added with AND.
                        queryString += " @WHERE PV.HarvestYear.DomainId = @DomainId ";

                        // When DefaultFilterSettings is null, or does not ask for visible years
                        // only, hidden years are returned as well.
                        if (harvestYearFilter.DefaultFilterSettings != null && harvestYearFilter.DefaultFilterSettings.DisplayOnlyVisibleInList)
                        {
                            queryString += " AND PV.HarvestYear.IsVisible = 1 ";
                        }

                        // Only the exact LIST level filters by ids. FULL or any other level
                        // returns every year of the domain that passes the visibility rule, and
                        // harvestYearIds is ignored.
                        if (harvestYearFilter.LoadingLevel == LoadingLevel.LIST)
                        {
                            queryString += " AND PV.HarvestYear.Id IN (SELECT Id FROM @HarvestYearIds) ";
                        }

                        // Rows come back in ascending YearId order, oldest year first.
                        queryString += " @ORDER BY YearId;";
                    }
                    else if (syncAction != SyncAction.DELETE_ELEMENTS)
                    {
                        // Sync loads other than DELETE_ELEMENTS are limited to the domain. When
                        // the sync filter names ids, they are narrowed further to those ids. A
                        // DELETE_ELEMENTS load adds no clause at all.
                        queryString += " @WHERE PV.HarvestYear.DomainId = @DomainId ";
                        if (harvestYearFilter.SyncFilter != null && harvestYearFilter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
                        {
                            if (syncAction != SyncAction.NONE)
                            {
                                queryString += " AND ";
                            }
                            else
                            {
                                queryString += " @WHERE ";
                            }
                            queryString += " PV.HarvestYear.Id IN (SELECT Id FROM @HarvestYearIds) ";
                        }

                    }

                    try
                    {
                        using (SqlCommand cmd = connect.CreateSqlCommand(queryString))
                        {
                            cmd.Parameters.Clear();
                            // The domain parameter is added in exactly the cases where a @DomainId
                            // clause was appended above, which is every case except a sync
                            // DELETE_ELEMENTS load.
                            if (syncAction != SyncAction.DELETE_ELEMENTS)
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            }

                            // The id table parameter mirrors the id filters built above. It is
                            // added at LIST level outside sync, or when a non-delete sync load has
                            // a non-empty IdsToLoad.
                            if (harvestYearFilter.FilterInfoLevels != FilterInfoLevels.DICO_DATA_SYNC)
                            {
                                if (harvestYearFilter.LoadingLevel == LoadingLevel.LIST)
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                                }
                            }
                            else if (syncAction != SyncAction.DELETE_ELEMENTS && harvestYearFilter.SyncFilter != null && harvestYearFilter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearFilter.SyncFilter.IdsToLoad));
                            }

                            // Runs on the finished command, after every parameter is added and
                            // before the reader opens.
                            Lanlavik.PV.Common.DalTools.SqlQueryService.CompleteQuery(cmd, "PV.HarvestYear", "Id");
                            result = new HarvestYearCollection();

                            using (SqlDataReader dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    // Each row becomes one new item. No de-duplication is done
                                    // here.
                                    resultItem = new Common.List.HarvestYear.HarvestYear();

                                    resultItem.Id = SyncSqlQueryService.GetEntityId<System.Guid>(dr, "Id");

                                    // For DELETE_ELEMENTS only Id is filled, and YearId and
                                    // IsVisible keep their defaults. This matches the query, which
                                    // has no domain filter in that case.
                                    if (syncAction != SyncAction.DELETE_ELEMENTS)
                                    {
                                        resultItem.YearId = SqlQueryService.GetIntFromDataReader(dr, "YearId");
                                        resultItem.IsVisible = SqlQueryService.GetSmallIntFromDataReader(dr, "IsVisible");
                                    }

                                    result.Add(resultItem);
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        SqlDataExceptionHandlerHarvestYear sqlHandler = new SqlDataExceptionHandlerHarvestYear();
                        sqlHandler.Analyze(ex, businessResult);
                        // Returning from inside the using leaves the scope uncompleted. The caller
                        // gets null, and the handler's analysis is in businessResult.
                        return null;
                    }
                }
                finally
                {
                    // The connection is disposed before the completion check below, which looks
                    // only at businessResult.
                    connect?.Dispose();
                }

                //---
                // Finish the transaction
                if (!businessResult.HasViolations())
                {
                    // Even this read is completed only when businessResult has no violation,
                    // including any the caller had already put there before the call.
                    transaction.Complete();
                }
            }

            // Null after a handled SQL error, otherwise the loaded collection.
            return result;
        }

        /// <summary>
        /// Met à jour les données d'une liste de HarvestYears.
        /// </summary>
        /// <param name="harvestYears">Une liste de HarvestYears à modifier.</param>
        /// <param name="harvestYearFilter">Filtre contenant les valeurs nécessaires à l'appel.</param>
        /// <param name="businessResult">Retourne un objet "BusinessResult" qui contient les Messages, Erreurs ou avertissements potentiels.</param>
        public void UpdateHarvestYears(HarvestYearCollection harvestYears, Lanlavik.PV.Common.List.HarvestYear.HarvestYearFilter harvestYearFilter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(harvestYears, "harvestYears");
            ParameterHelper.CheckNullParameter(harvestYearFilter, "harvestYearFilter");
            SyncSqlQueryService.CheckSyncNullParameter(harvestYearFilter.FilterInfoLevels == FilterInfoLevels.DICO_DATA_SYNC);

            // Collects the ids of years being hidden. They are gathered before each update runs,
            // so a year is listed even when its own update then fails or matches no row.
            List<Guid> hYearHiddenList = new List<Guid>();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect();

                try
                {
                    connect.Open();

                    // Both IsVisible and YearId are overwritten from the item. The Id and DomainId
                    // pair selects the row, so an id from another domain matches nothing.
                    string queryString = @"UPDATE PV.HarvestYear
                                                SET IsVisible = @IsVisible,
                                                YearId = @YearId
                                                WHERE Id = @Id
                                                AND DomainId = @DomainId
                                                ;";

                    foreach (Lanlavik.PV.Common.List.HarvestYear.HarvestYear harvestYear in harvestYears)
                    {
                        if (harvestYear != null)
                        {
                            // An IsVisible of 0 marks the year as hidden. Any other value is
                            // treated as visible and is not reported.
                            if (harvestYear.IsVisible == 0)
                            {
                                hYearHiddenList.Add(harvestYear.Id);
                            }
                            try
                            {
                                using (SqlCommand cmd = connect.CreateSqlCommand(queryString))
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", harvestYear.Id));
                                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int?)harvestYear.IsVisible));
                                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@YearId", harvestYear.YearId));

                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                                    // Zero affected rows means no year with this id exists in the
                                    // current domain. A blocking NotExistError is then attached to
                                    // that item and the loop moves on to the next one.
                                    if (cmd.ExecuteNonQuery() == 0)
                                    {
                                        var entityRef = businessResult.EntitiesRef[harvestYear];
                                        entityRef.Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Blocking,
                                                        "Common.Message.ErrorEntityNotExist");
                                    }

                                }
                            }
                            catch (SqlException ex)
                            {

                                SqlDataExceptionHandlerHarvestYear sqlHandler = new SqlDataExceptionHandlerHarvestYear();
                                sqlHandler.Analyze(ex, harvestYear, businessResult);
                                // As in AddHarvestYears, the first SQL failure stops the loop.
                                // Years after it are neither updated nor, if hidden, listed.
                                break;
                            }
                        }
                    }

                    // The default filter settings service receives the hidden ids with the flag
                    // false, while the delete path passes true. Its violations are merged in and
                    // count toward the commit decision.
                    if (hYearHiddenList.Count > 0)
                    {
                        BusinessResult businessResultTemp = new BusinessResult();
                        // HarvestYear is being hidden
                        // --------------------------

                        DefaultFilterSettingsDalService.HarvestYearDeletedOrHidden(hYearHiddenList, false, businessResultTemp);
                        businessResult.Merge(businessResultTemp);
                    }

                    //---
                    // Finish the transaction
                    if (!businessResult.HasViolations())
                    {
                        // Any NotExistError, SQL violation or settings violation blocks the commit
                        // of every update in the batch, not only the one that failed.
                        transaction.Complete();
                    }
                }

                finally
                {
                    // The connection is released before the scope is disposed. The scope commits
                    // only if Complete was reached above.
                    connect?.Dispose();
                }
            }

        }

        /// <summary>
        /// Supprime une ou plusieurs HarvestYears.
        /// </summary>
        /// <param name="harvestYearIds">liste d'ID des HarvestYears à supprimer.</param>
        /// <param name="harvestYearFilter">Filtre contenant les valeurs nécessaires à l'appel.</param>
        /// <param name="businessResult">Retourne un objet "BusinessResult" qui contient les Messages, Erreurs ou avertissements potentiels.</param>
        public void DeleteHarvestYears(List<Guid> harvestYearIds, Lanlavik.PV.Common.List.HarvestYear.HarvestYearFilter harvestYearFilter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(harvestYearIds, "harvestYearIds");
            ParameterHelper.CheckNullParameter(harvestYearFilter, "harvestYearFilter");
            SyncSqlQueryService.CheckSyncNullParameter(harvestYearFilter.FilterInfoLevels == FilterInfoLevels.DICO_DATA_SYNC);

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // An empty list returns at once, before any transaction or connection is opened.
            if (!harvestYearIds.Any())
            {
                return;
            }

            // Here the connection is owned by a using block rather than a finally. SQL errors are
            // caught around the whole sequence, including the linked deletes.
            using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                try
                {
                    connect.Open();

                    // get all harvestYears ids used
                    List<Guid> harvestYearIdsUsed = GetHarvestYearIdUsed(harvestYearIds, businessResult, connect);

                    // Deletion happens only when at least one requested year is unreferenced.
                    // Example with ids A, B and C where B is still used by a plot: used is [B],
                    // and 1 < 3, so A and C are cleaned and deleted while B stays with its
                    // UsingError. If all three are used, nothing is deleted.
                    if (harvestYearIdsUsed == null || harvestYearIdsUsed.Count < harvestYearIds.Count)
                    {
                        // remove all harvestyears used
                        List<Guid> unusedHarvestYearIds = harvestYearIds.Except(harvestYearIdsUsed).ToList();
                        // Dependent records go first, on the same connection and transaction,
                        // before the year rows they point to are removed.
                        DeleteHarvestYearLinkedConcepts(harvestYearFilter, businessResult, unusedHarvestYearIds, connect);

                        // delete HarvestYear
                        // ------------------

                        string queryString = @"DELETE PV.HarvestYear 
                                                        FROM PV.HarvestYear 
                                                        WHERE PV.HarvestYear.Id IN (SELECT Id FROM @unusedHarvestYearIds) 
                                                        AND DomainId = @DomainId;";

                        // The DELETE reuses the unused list and the current domain, so rows of
                        // another domain stay untouched even if their ids were passed in.
                        using (SqlCommand cmd = connect.CreateSqlCommand(queryString))
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedHarvestYearIds", unusedHarvestYearIds));

                            Lanlavik.PV.Common.Sync.SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                            cmd.ExecuteNonQuery();
                        }

                        // Runs after the delete, so the latest harvest year is read from the years
                        // that remain. When no harvest year is left in the domain, an empty Guid
                        // is used.
                        businessResult.Merge(SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept.STOCK_SUPPLY, "PV.StockSupply", new List<TableKeyColumn> { new TableKeyColumn { Name = "HarvestYearId", Value = GetLastHarvestYearId(connect).Value.ToString() } }, connect));

                    }

                    // The commit ignores UsingError, so years that are kept because they are used
                    // do not stop the other deletions from committing. Any other violation,
                    // blocking or not, prevents the commit. When every year was used, the scope
                    // still completes with only UsingErrors.
                    if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null && businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                    {
                        transaction.Complete();
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException ex)
                {
                    SqlDataExceptionHandlerHarvestYear sqlHandler = new SqlDataExceptionHandlerHarvestYear();
                    sqlHandler.Analyze(ex, businessResult);
                    // A SQL error anywhere aborts the sequence without completing, so neither the
                    // dependent deletes nor the year rows are committed.
                    return;
                }
            }
        }

        /// <summary>
        /// Removes, for the given years, the records of other concepts that reference them, in a
        /// fixed order on the caller's connection. Each step either writes into businessResult
        /// through a BR-style property or returns a result that is merged. Several later steps
        /// check businessResult before running, so an early failure skips some steps but not all.
        /// </summary>
        private void DeleteHarvestYearLinkedConcepts(Lanlavik.PV.Common.List.HarvestYear.HarvestYearFilter harvestYearFilter, BusinessResult businessResult, List<Guid> unusedHarvestYearIds, Lanlavik.Progiciel.Data.Connect connect)
        {
            // Maintenance records are removed first. The DAL object reports straight into
            // businessResult through BR.
            Core.Equipment.EquipmentMaintenanceDAL maintenanceDAL = new Equipment.EquipmentMaintenanceDAL
            {
                Connect = connect,
                BR = businessResult
            };

            maintenanceDAL.DeleteFromHarvestYearIds(unusedHarvestYearIds);

            // Removes the fertilizer component data sets of the years, the same kind of data
            // AddHarvestYears creates for each new year.
            businessResult.Merge(new Lanlavik.PV.Core.Supply.Fertilizer.FertilizerDalService().DeleteFertilizerComponentDataSets(null, unusedHarvestYearIds, connect));

            BusinessResult subResult = new BusinessResult();
            // Some services fill a fresh subResult that is then merged, so their violations still
            // reach businessResult.
            new Lanlavik.PV.Core.Fertilizing.AverageLivestock.AverageLivestockDalService().DeleteAverageLivestocksFromHarvestYear(unusedHarvestYearIds, connect, subResult);
            businessResult.Merge(subResult);


            /* Delete the export history associated with the harvest years */
            DeleteExportHistory(businessResult, unusedHarvestYearIds, connect);

            /* Delete the effluent stocks */
            subResult = new BusinessResult();
            // Effluent stocks follow the same pattern, with a fresh subResult merged afterwards.
            new Lanlavik.PV.Core.Fertilizing.EffluentStock.EffluentStockDalService().DeleteEffluentStocksFromHarvestYear(unusedHarvestYearIds, connect, subResult);
            businessResult.Merge(subResult);

            // Update the settings default filter harvest year to NULL
            // --------------------------------------------------------

            subResult = new BusinessResult();
            // The deleted years are passed with the flag true, while UpdateHarvestYears passes
            // false for hidden years.
            DefaultFilterSettingsDalService.HarvestYearDeletedOrHidden(unusedHarvestYearIds, true, subResult);
            businessResult.Merge(subResult);

            // Delete advices related to harvest years
            subResult = Lanlavik.PV.Core.Advice.AdviceDalService.DeleteAdvices(
                new Common.Advice.AdviceFilter()
                {
                    FilterInfoLevels = harvestYearFilter.FilterInfoLevels
                },
                null,
                unusedHarvestYearIds,
                connect
                );
            // Advices are deleted by year, with a filter that carries only the caller's info
            // level.
            businessResult.Merge(subResult);

            // Delete all the supply entries associated with the current harvest year.
            // -----------------------------------------------------------------
            var brSupplyEntryIds = GetHarvestYearConceptIds("PV.SupplyEntry", "Id", "HarvestYearId", unusedHarvestYearIds, connect);
            // The id lookup's own result is merged before its ids are used, and the delete runs
            // only when ids were found. Harvest prices, free guidance, invoices, PERs and fodders
            // follow the same pattern.
            businessResult.Merge(brSupplyEntryIds);
            if (brSupplyEntryIds.Value.IsNotNullOrEmpty())
            {
                Core.Economic.Supply.SupplyEntryDalService.Delete(brSupplyEntryIds.Value, businessResult, connect);
            }

            // Delete all the stock supplies associated with the harvest year
            // -----------------------------------------------------
            businessResult.Merge(Core.Economic.Supply.StockPriceSupplyDalService.DeleteStockSuppliesFromHarvest(connect, unusedHarvestYearIds));


            // Delete the stock supplies prices associated with the harvest year
            // -----------------------------------------------------
            businessResult.Merge(Core.Economic.Supply.StockPriceSupplyDalService.DeleteSupplyPricesFromConcept(unusedHarvestYearIds, "HarvestYearId", connect));

            // Delete the HarvestPrice's associated with the harvest year
            //
            // -----------------------------------------------------
            var brHarvestPriceIds = GetHarvestYearConceptIds("PV.HarvestPrice", "Id", "HarvestYearId", unusedHarvestYearIds, connect);
            // Harvest price ids are read from PV.HarvestPrice and then deleted through the price
            // harvest service.
            businessResult.Merge(brHarvestPriceIds);
            if (brHarvestPriceIds.Value.IsNotNullOrEmpty())
            {
                subResult = Core.Economic.Harvest.StockPriceHarvestDalService.DeletePriceHarvests(brHarvestPriceIds.Value, connect);
                businessResult.Merge(subResult);
            }

            // Delete the OperationPrice's associated with the harvest year
            //
            // -----------------------------------------------------
            businessResult.Merge(Core.Economic.Operation.OperationPriceDalService.DeleteFromConcept(unusedHarvestYearIds, "HarvestYearId", connect));

            // Delete the EquipmentPrice's associated with the harvest year
            // -----------------------------------------------------
            Core.Economic.Equipment.EquipmentPriceDalService.DeleteEquipmentPricesFromHarvestYear(unusedHarvestYearIds, connect, businessResult);

            // Delete the OtherCreditCosts's associated with the harvest year
            // -----------------------------------------------------
            businessResult.Merge(Core.Economic.OtherCreditCost.OtherCreditCostDalService.DeleteFromHarvestYear(unusedHarvestYearIds, connect));

            //FreeGuidance
            //
            // -----------------------------------------------------
            var brFreeGuideIds = GetHarvestYearConceptIds("PV.FreeGuidance", "FreeGuideId", "HarvestYearId", unusedHarvestYearIds, connect);
            // Free guidance is found through its FreeGuideId column rather than Id.
            businessResult.Merge(brFreeGuideIds);
            if (brFreeGuideIds.Value.IsNotNullOrEmpty())
            {
                // The guidance filter copies the sync filter and info level from the caller's
                // filter, so the guidance delete runs in the same mode as this one.
                subResult = new Core.Guidance.GuidanceDalService().DeleteGuidances(
                    new Common.Guidance.GuidanceFilter()
                    {
                        SyncFilter = harvestYearFilter.SyncFilter,
                        FilterInfoLevels = harvestYearFilter.FilterInfoLevels
                    },

                    brFreeGuideIds.Value, connect);
                businessResult.Merge(subResult);
            }

            // Delete the SIE's and MapObjects associated with the harvest year
            // -----------------------------------------------------
            businessResult.Merge(DeleteLinkedConceptWithMapObject(unusedHarvestYearIds, "PV.SIE", connect));

            // Delete the ZDH and MapObjects associated with the harvest year
            // -----------------------------------------------------
            DeleteZDH(unusedHarvestYearIds, connect, businessResult);

            // Delete the OAD's later delete cascade is too slow!!!!!
            // -----------------------------------------------------
            businessResult.Merge(DeleteOADValidatings(unusedHarvestYearIds, connect));


            // Delete Sna's
            DeleteSna(connect, businessResult, unusedHarvestYearIds);


            // Delete effluent stock synthesis
            subResult = new BusinessResult();
            // The effluent stock synthesis is removed separately from the effluent stocks deleted
            // earlier.
            Core.Fertilizing.EffluentStock.EffluentStockSynthesisDalService.DeleteFromHarvestYearIds(unusedHarvestYearIds, connect, subResult);
            businessResult.Merge(subResult);

            // Delete OAD FarmstarCodes
            businessResult.Merge(Core.Fertilizing.OADDalService.DeleteFarmstarCodesFromHarvestYears(unusedHarvestYearIds, connect));

            // Delete OAD PhytoValidatings
            businessResult.Merge(Core.Parcels.Plot.OAD.OADPhytoValidatingDalService.DeleteOADPhytoValidatingsFromHarvestYears(unusedHarvestYearIds, connect));

            // Delete HarvestInvoice
            var brHarvestInvoiceIds = GetHarvestYearConceptIds("PV.HarvestInvoice", "Id", "HarvestYearId", unusedHarvestYearIds, connect);
            // Invoice ids are read first. The invoice service then deletes by id and writes into
            // businessResult itself.
            businessResult.Merge(brHarvestInvoiceIds);
            if (brHarvestInvoiceIds.Value.IsNotNullOrEmpty())
            {
                Core.Economic.Harvest.HarvestInvoiceDalService.Delete(brHarvestInvoiceIds.Value, connect, businessResult);
            }

            // Delete the Fertilizer default values
            // ----------------------------
            businessResult.Merge(Core.Fertilizing.FertiDefaultValuesDalService.DeleteFromHarvestYears(unusedHarvestYearIds, connect));

            // Delete the PERs
            // ----------------------------
            var brFarmPERids = GetHarvestYearConceptIds("PV.FarmPER", "Id", "HarvestYearId", unusedHarvestYearIds, connect);
            businessResult.Merge(brFarmPERids);
            if (brFarmPERids.Value.IsNotNullOrEmpty())
            {
                // The farm service deletes the PERs by their own ids and reports into
                // businessResult.
                Core.Third.Farm.FarmDalService.DeleteFarmPERs(connect, brFarmPERids.Value, businessResult);
            }

            // Delete the fodders
            // ----------------------------
            var brFodderIds = GetHarvestYearConceptIds("PV.Fodder", "Id", "HarvestYearId", unusedHarvestYearIds, connect);
            businessResult.Merge(brFodderIds);
            if (brFodderIds.Value.IsNotNullOrEmpty())
            {
                // Fodders are deleted only when the lookup returned ids, and the service's result
                // is merged.
                businessResult.Merge(Core.Fertilizing.Fodder.FodderDalService.DeleteFodders(brFodderIds.Value, connect));
            }

            // Delete the EquipmentRepartition
            if (!businessResult.HasViolations())
            {
                // This group runs only while businessResult has no violation at all, so any
                // earlier failure skips the repartition work.
                Core.Equipment.EquipmentRepartitionDAL equipmentRepartitionDAL = new Core.Equipment.EquipmentRepartitionDAL()
                {
                    BR = businessResult,
                    Connect = connect
                };

                // Repartitions are loaded before they are deleted, so the equipment they named can
                // still be recomputed afterwards.
                var repartitions = equipmentRepartitionDAL.LoadFromHarvestYearIds(unusedHarvestYearIds);
                if (businessResult.IsSuccess)
                {

                    equipmentRepartitionDAL.DeleteFromHarvestYears(unusedHarvestYearIds);

                }
                // The simulation runs only when both the load and the delete left businessResult
                // successful.
                if (businessResult.IsSuccess)
                {
                    // Each piece of equipment is simulated once, because of Distinct, even when
                    // several repartitions pointed to it.
                    businessResult.Merge(Core.Equipment.EquipmentDalService.SimulateEquipmentUpdates(repartitions.Select(item => item.EquipmentId).Distinct(), connect));
                }
            }

            // The Farmtrack, FarmBenefit and parcels-to-update steps each recheck for violations,
            // so a failure in one skips those that follow. The IE unsubscription, economic
            // validation, stock validation and tracker steps below have no such check here.
            if (!businessResult.HasViolations())
            {
                // Delete Farmtrack settings
                businessResult.Merge(Core.Farmtrack.FarmtrackDal.DeleteSettingsFromHarvestYear(unusedHarvestYearIds, connect));
            }


            // The transfer invoice DAL reports into businessResult through BR and runs only while
            // it is successful.
            if (businessResult.IsSuccess)
            {
                Core.Economic.Supply.TransferInvoice.TransferInvoiceDAL transferInvoiceDAL = new Core.Economic.Supply.TransferInvoice.TransferInvoiceDAL()
                {
                    BR = businessResult,
                    Connect = connect
                };

                transferInvoiceDAL.DeleteFromHarvestYearIds(unusedHarvestYearIds);
            }

            if (!businessResult.HasViolations())
            {
                // Delete FarmBenefit
                businessResult.Merge(Core.Third.Farm.FarmBenefitDalService.DeleteFarmBenefitsFromHarvestYear(unusedHarvestYearIds, connect));
            }

            if (!businessResult.HasViolations())
            {
                // Delete Fertilizing Parcels To Update
                businessResult.Merge(Core.Fertilizing.FertiParcelsToUpdateDalService.DeleteFromHarvestYears(unusedHarvestYearIds, connect));
            }

            // Delete IE unsubscriptions associated with harvest years
            businessResult.Merge(Core.Import.IEUnsubscriptionElementDalService.DeleteFromHarvestYearIds(unusedHarvestYearIds, connect));

            //Delete Economic Validation for the harvest years
            Engine.Economic.EconomicDalService.DeleteEconomicValidationFromHarvestYears(unusedHarvestYearIds, connect, businessResult);

            //Delete stock supply validation for the harvest years
            Engine.Economic.Stock.StockEngine.DeleteStockSupplyValidationFromHarvestYears(unusedHarvestYearIds, connect, businessResult);

            //Trackers
            new Core.Action.Tracker.TrackerDal
            {
                // The tracker DAL, which closes the sequence, reports into businessResult through
                // its BusinessResult property.
                Connect = connect,
                BusinessResult = businessResult,
            }.DeleteFromHarvestYears(unusedHarvestYearIds);
        }

        /// <summary>
        /// Deletes the export history associated with the harvest years
        /// </summary>
        /// <param name="br"></param>
        /// <param name="unusedHarvestYearIds"></param>
        /// <param name="connect"></param>
        private static void DeleteExportHistory(BusinessResult br, List<Guid> unusedHarvestYearIds, Progiciel.Data.Connect connect)
        {
            // Skips the whole step when an earlier step already failed.
            if (!br.IsSuccess)
            {
                return;
            }

            Core.Export.ExportHistory.Loader.ExportHistoryLoader exportHistoryLoader = new Core.Export.ExportHistory.Loader.ExportHistoryLoader();

            exportHistoryLoader.BR = br;
            exportHistoryLoader.Connect = connect;
            // Only ids are loaded, because the deleter needs nothing but the export history ids.
            exportHistoryLoader.LoadOnlyId = true;
            exportHistoryLoader.HarvestYearIds = unusedHarvestYearIds;
            exportHistoryLoader.Execute();

            // The deleter runs only when the load succeeded and found at least one entry.
            if (exportHistoryLoader.BR.IsSuccess
                && exportHistoryLoader.Result.Count > 0)
            {
                Core.Export.ExportHistory.Deleter.ExportHistoryDeleter exportHistoryDeleter = new Core.Export.ExportHistory.Deleter.ExportHistoryDeleter
                {
                    BR = br,
                    Connect = connect,
                    ExportHistoryIds = exportHistoryLoader.Result.Select(item => item.Id)
                };

                exportHistoryDeleter.Execute();
            }
        }

        /// <summary>
        /// Deletes the OAD validating rows of the years in a DataAccessSession over the given
        /// connection. Its result is separate from the caller's, so it must be merged, as
        /// DeleteHarvestYearLinkedConcepts does.
        /// </summary>
        private static BusinessResult DeleteOADValidatings(List<Guid> harvestYearIds, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(harvestYearIds, "harvestYearIds");

            string queryString;
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandlerHarvestYear> session = new DataAccessSession<SqlDataExceptionHandlerHarvestYear>(connect, result))
            {
                queryString = @"  DELETE FROM PV.OADValidating
                            WHERE PV.OADValidating.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)
                            AND DomainId = @DomainId;";

                using (Lanlavik.Data.SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(queryString))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                    cmd.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    // The session is marked complete only when result is successful.
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Works for any table with Id, MapObjectId, HarvestYearId and DomainId columns. It is
        /// called here with PV.SIE.
        /// </summary>
        private static BusinessResult DeleteLinkedConceptWithMapObject(List<Guid> harvestYearIds, string bddTableName, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(harvestYearIds, "harvestYearIds");
            ParameterHelper.CheckNullParameter(bddTableName, "bddTableName");

            string queryString;
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandlerHarvestYear> session = new DataAccessSession<SqlDataExceptionHandlerHarvestYear>(connect, result))
            {
                // Select all the Sie Ids and their MapObjectId
                // -----------------------------------------------------
                queryString = @"  SELECT Id, MapObjectId 
                            FROM {0}
                            WHERE HarvestYearId IN (SELECT Id FROM @HarvestYearIds)
                            AND DomainId = @DomainId";

                // The table name is inserted with string.Format, while the year ids and the domain
                // stay parameters.
                queryString = string.Format(CultureInfo.InvariantCulture, queryString, bddTableName);

                List<Guid> conceptIds, mapObjectIds;

                using (Lanlavik.Data.SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(queryString))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));

                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult dr = cmd.ExecuteReader())
                    {
                        // Map object ids are read in the same pass as the concept ids, before
                        // those rows are deleted, because afterwards nothing links the map objects
                        // to the years any more.
                        conceptIds = new List<Guid>();
                        mapObjectIds = new List<Guid>();

                        while (dr.Read())
                        {
                            conceptIds.Add(dr.GetGuidValue("Id"));
                            mapObjectIds.Add(dr.GetGuidValue("MapObjectId"));
                        }
                    }
                }

                // Delete all the Ids from the concepts table
                // ------------------------------------------
                if (!conceptIds.IsNullOrEmpty())
                {
                    // The second delete targets the ids just read, not the years again.
                    queryString = @"  DELETE FROM {0}
                            WHERE Id IN (SELECT Id FROM @Ids)
                            AND DomainId = @DomainId;";

                    queryString = string.Format(CultureInfo.InvariantCulture, queryString, bddTableName);

                    using (Lanlavik.Data.SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(queryString))
                    {
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", conceptIds));

                        cmd.ExecuteNonQuery();
                    }
                }

                // Delete all MapObjects associated to the deleted concepts
                // -----------------------------------------------------
                if (!mapObjectIds.IsNullOrEmpty())
                {
                    Core.Map.MapObjectDalService daMapObject = new Core.Map.MapObjectDalService();
                    // Map objects are deleted through their own service, on the session's
                    // connection, and report into the same result.
                    daMapObject.DeleteMapObjects(mapObjectIds, session.Connection as Lanlavik.Progiciel.Data.Connect, result);
                }

                // The concept rows and map objects are committed together, and only when all of
                // these steps left result successful.
                if (result.IsSuccess)
                {
                    session.Complete();
                } // END - if (result.IsSuccess)
            }

            return result;
        }

        private static void DeleteSna(Lanlavik.Progiciel.Data.Connect connect, BusinessResult br, List<Guid> harvestYearIds)
        {
            // Does nothing once businessResult already holds a violation.
            if (br.HasViolations())
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                Core.Map.SNA.SnaDalService snaDalService = new Core.Map.SNA.SnaDalService();

                snaDalService.Connect = session.Connection as Lanlavik.Progiciel.Data.Connect;
                snaDalService.Br = br;

                Common.Map.SNA.SnaFilter snaFilter = new Common.Map.SNA.SnaFilter();
                snaFilter.DefaultFilterSettings = new Common.Settings.DefaultFilterSettings();
                // FarmGroupIds and FarmIds stay null on the single shared filter, and only
                // HarvestYearId changes per pass. For years A and B, Delete runs twice, first with
                // A and then with B.
                snaFilter.DefaultFilterSettings.FarmGroupIds = null;
                snaFilter.DefaultFilterSettings.FarmIds = null;
                foreach (var harvestYearId in harvestYearIds)
                {
                    snaFilter.DefaultFilterSettings.HarvestYearId = harvestYearId;
                    snaDalService.Delete(snaFilter);
                }

                // The session is completed only if every per-year delete left br successful.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        private static void DeleteZDH(List<Guid> harvestYearIds, Progiciel.Data.Connect connect, BusinessResult br)
        {
            // Like DeleteSna, this does nothing once br has a violation. Unlike it, it opens no
            // session.
            if (br.HasViolations())
            {
                return;
            }

            FilterBase zdhFilter = new FilterBase();
            zdhFilter.DefaultFilterSettings = new Common.Settings.DefaultFilterSettings();
            zdhFilter.DefaultFilterSettings.FarmGroupIds = null;
            zdhFilter.DefaultFilterSettings.FarmIds = null;

            // Each year's result is merged into br, and later years are still processed after one
            // of them fails.
            foreach (var harvestYearId in harvestYearIds)
            {
                zdhFilter.DefaultFilterSettings.HarvestYearId = harvestYearId;
                br.Merge(Core.Map.ZDH.ZDHDalService.Delete(zdhFilter, (Lanlavik.Data.ConnectBase)connect));
            }
        }

        /// <summary>
        /// Returns the subset of the given ids that any of the listed tables references in the
        /// current domain. CadastralPlot counts as both a starting and an ending year. Example: for
        /// ids A and B, where a cadastral plot ends in B, the result is [B]. Runs on the caller's
        /// open connection and opens no transaction of its own.
        /// </summary>
        internal static List<Guid> GetHarvestYearIdUsed(List<Guid> harvestYearIds, BusinessResult businessResult, Progiciel.Data.Connect connect)
        {
            List<Guid> usedHarvestYearIds;
            string queryString =
        @"WITH HarvestYearReferences AS (
        SELECT HarvestYearId
        FROM PV.Plot
        WHERE DomainId = @DomainId
    UNION ALL
        SELECT HarvestYearId
        FROM PV.Islet
        WHERE DomainId = @DomainId
    UNION ALL
        SELECT StartingHarvestYearId AS HarvestYearId
        FROM PV.CadastralPlot
        WHERE DomainId = @DomainId
    UNION ALL
        SELECT EndingHarvestYearId AS HarvestYearId
        FROM PV.CadastralPlot
        WHERE DomainId = @DomainId
    UNION ALL
        SELECT HarvestYearId
        FROM PV.EquipmentMaintenance
        WHERE DomainId = @DomainId
    UNION ALL
        SELECT HarvestYearId
        FROM PV.EquipmentPurchase
        WHERE DomainId = @DomainId
    UNION ALL
        SELECT HarvestYearId
        FROM PV.PERMethanation
        WHERE DomainId = @DomainId
    UNION ALL
        SELECT HarvestYearId
        FROM PV.FarmLaborTeamComposition
        WHERE DomainId = @DomainId
    UNION ALL
        SELECT HarvestYearId
        FROM PV.FarmOAD
        WHERE DomainId = @DomainId
)
SELECT id AS HarvestYearId
FROM @HarvestYearListIds
WHERE id IN (SELECT HarvestYearId FROM HarvestYearReferences);";

            using (SqlCommand queryCommand = connect.CreateSqlCommand(queryString))
            {
                queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The candidate ids are sent as a table parameter, and only those found among the
                // references come back.
                queryCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearListIds", harvestYearIds));

                using (SqlDataReader reader = queryCommand.ExecuteReader())
                {
                    // The result is an empty list, not null, when no year is referenced.
                    usedHarvestYearIds = new List<Guid>();

                    while (reader.Read())
                    {
                        // Creer un item pour tous les harvestYears concernes.
                        //
        Common.List.HarvestYear.HarvestYear harvestYearFound = new Common.List.HarvestYear.HarvestYear();
                        // Each referenced year becomes a temporary entity holding only its Id. It
                        // serves as the key for a NotBlocking UsingError in businessResult.
                        harvestYearFound.Id = SqlQueryService.GetGuidFromDataReader(reader, "HarvestYearId");
                        businessResult.EntitiesRef[harvestYearFound].Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.NotBlocking);

                        usedHarvestYearIds.Add(harvestYearFound.Id);
                    }
                }
            }
            return usedHarvestYearIds;
        }

        /// <summary>
        /// Get all the Ids of a table linked to the harvest year 
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="idName"></param>
        /// <param name="harvestYearIdName"></param>
        /// <param name="harvestYearIds"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        private BusinessResult<List<Guid>> GetHarvestYearConceptIds(string tableName, string idName, string harvestYearIdName, List<Guid> harvestYearIds, Progiciel.Data.Connect connect)
        {
            ParameterHelper.CheckNullParameter(tableName, nameof(tableName));
            ParameterHelper.CheckNullParameter(idName, nameof(idName));
            ParameterHelper.CheckNullParameter(harvestYearIdName, nameof(harvestYearIdName));
            ParameterHelper.CheckNullParameter(harvestYearIds, nameof(harvestYearIds));

            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();

            // DalHelper picks both the scope option and the connection to use from connect. The
            // same pair is handed to DisposeConnectLocal after the read.
            using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(PV.Common.DalTools.DalHelper.GetTransactionScopeOption(connect)))
            {
                Lanlavik.Progiciel.Data.Connect connectLocal = PV.Common.DalTools.DalHelper.GetConnectLocal(connect);

                // The table and column names are joined into the SQL text as given, while the year
                // ids and the domain are parameters. The id column is aliased Id so the reader
                // always reads one fixed name.
                string queryString = @"SELECT " + idName + @" as Id
                                    FROM " + tableName + @"
                                    WHERE " + tableName + "." + harvestYearIdName + @" IN (SELECT Id FROM @HarvestYearIds)
                                    AND " + tableName + @".DomainId = @DomainId;";

                List<Guid> resultItems = new List<Guid>();

                using (SqlCommand cmd = connectLocal.CreateSqlCommand(queryString))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Ids are collected in reader order, without de-duplication.
                            resultItems.Add(SqlQueryService.GetGuidFromDataReader(dr, "Id"));
                        }
                    }
                }

                // If a transaction has been locally created, dispose the used connection.
                PV.Common.DalTools.DalHelper.DisposeConnectLocal(connectLocal, connect);

                //---
                // Close the eventually created transaction
                if (!result.HasViolations())
                {
                    transaction.Complete();
                }

                // Value is set even when no id was found, so callers can test it with
                // IsNotNullOrEmpty.
                result.Value = resultItems;
            }

            return result;
        }

        /// <summary>
        /// Retourne la dernière HarvestYear
        /// </summary>
        /// <param name="connect">connection pour la requete</param>
        /// <returns>HarvestYears</returns>
        public static BusinessResult<Guid> GetLastHarvestYearId(Lanlavik.Progiciel.Data.Connect connect)
        {
            // The latest year is the one with the highest YearId in the domain. Of 2022, 2023 and
            // 2024, the 2024 row is returned.
            string queryString = @"SELECT top 1 Id
                  FROM PV.HarvestYear
                  where PV.HarvestYear.DomainId = @DomainId
                  order by YearId DESC";

            BusinessResult<Guid> result = new BusinessResult<Guid>();

            using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(PV.Common.DalTools.DalHelper.GetTransactionScopeOption(connect)))
            {
                Lanlavik.Progiciel.Data.Connect connectLocal = PV.Common.DalTools.DalHelper.GetConnectLocal(connect);

                try
                {
                    using (SqlCommand queryCommand = connectLocal.CreateSqlCommand(queryString))
                    {
                        queryCommand.Parameters.Clear();
                        queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // ExecuteScalar returns null when the domain has no harvest year, and
                        // the value is then left as an empty Guid.
                        object lastHarvestYearId = queryCommand.ExecuteScalar();
                        if (lastHarvestYearId is Guid)
                        {
                            result.Value = (Guid)lastHarvestYearId;
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // A SQL error is recorded in the result instead of being thrown. The value is
                    // then not assigned, and the scope is not completed.
                    Lanlavik.Data.SqlClient.SqlExceptionHandler.Analyze(ex, result);
                }
                finally
                {
                    // If a transaction has been locally created, dispose the used connection.
                    PV.Common.DalTools.DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                //---
                // Close the eventually created transaction
                if (!result.HasViolations())
                {
                    // Completion runs after the local connection has been released in the finally
                    // block.
                    transaction.Complete();
                }
            }


            return result;
        }

        /// <summary>
        /// Retourne l'HarvestYears pointé par HarvestYearId. -1
        /// </summary>
        /// <param name="harvestYearId">L'id de l'HarvestYear pour lquelle il faut retourner l'HarvestYear -1.</param>
        /// <param name="connect">connection pour la requete</param>
        /// <returns>HarvestYears -1</returns>
        public static BusinessResult<Guid?> GetPreviousHarvestYearId(Guid harvestYearId, Lanlavik.Progiciel.Data.Connect connect)
        {
            // The subquery gives the YearId of the given year, and the outer query takes the
            // highest smaller one. With years 2021, 2022 and 2024 and the 2024 id, the result is
            // the 2022 id. When no earlier year exists, or the id is not in the domain, no row is
            // found and the null from ExecuteScalar gives a null value.
            string queryString = @"SELECT  TOP 1 Id      
                                                    FROM PV.HarvestYear
                                                    WHERE PV.HarvestYear.DomainId = @DomainId
                                                    AND PV.HarvestYear.YearId < (SELECT YearId FROM PV.HarvestYear
                                                    WHERE PV.HarvestYear.DomainId = @DomainId AND
                                                    PV.HarvestYear.Id = @HarvestYearId)
                                                    ORDER BY YearId Desc";

            BusinessResult<Guid?> result = new BusinessResult<Guid?>();

            using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(PV.Common.DalTools.DalHelper.GetTransactionScopeOption(connect)))
            {
                Lanlavik.Progiciel.Data.Connect connectLocal = PV.Common.DalTools.DalHelper.GetConnectLocal(connect);

                try
                {
                    using (SqlCommand queryCommand = connectLocal.CreateSqlCommand(queryString))
                    {
                        queryCommand.Parameters.Clear();
                        queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        queryCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                        result.Value = (Guid?)(queryCommand.ExecuteScalar());
                    }
                }
                catch (SqlException ex)
                {
                    // SQL errors become violations in the result, and the value is left
                    // unassigned.
                    Lanlavik.Data.SqlClient.SqlExceptionHandler.Analyze(ex, result);
                }
                finally
                {
                    // If a transaction has been locally created, dispose the used connection.
                    PV.Common.DalTools.DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                //---
                // Close the eventually created transaction
                if (!result.HasViolations())
                {
                    transaction.Complete();
                }
            }


            return result;
        }

        /// <summary>
        /// Retourne l'HarvestYears pointé par HarvestYearId. +1
        /// </summary>
        /// <param name="harvestYearId">L'id de l'HarvestYear pour lquelle il faut retourner l'HarvestYear +1.</param>
        /// <param name="connect">connection pour la requete</param>
        /// <returns>HarvestYears +1</returns>
        public static BusinessResult<Guid?> GetNextHarvestYearId(Guid harvestYearId, Lanlavik.Progiciel.Data.Connect connect = null)
        {
            // Mirror of GetPreviousHarvestYearId: it takes the lowest YearId above the given one.
            // With years 2021, 2022 and 2024 and the 2022 id, the result is the 2024 id. The value
            // is null when the given year is the latest or is not found.
            string queryString = @"SELECT
                                TOP 1 Id      
                            FROM
                                PV.HarvestYear
                            WHERE
                                PV.HarvestYear.DomainId = @DomainId
                                AND
                                PV.HarvestYear.YearId > (SELECT YearId FROM PV.HarvestYear
                                                        WHERE PV.HarvestYear.DomainId = @DomainId AND
                                                        PV.HarvestYear.Id = @HarvestYearId)
                            ORDER BY YearId ";

            BusinessResult<Guid?> result = new BusinessResult<Guid?>();

            // connect defaults to null here, and DalHelper then supplies both the scope option and
            // the local connection.
            using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(PV.Common.DalTools.DalHelper.GetTransactionScopeOption(connect)))
            {
                Lanlavik.Progiciel.Data.Connect connectLocal = PV.Common.DalTools.DalHelper.GetConnectLocal(connect);

                try
                {
                    using (SqlCommand queryCommand = connectLocal.CreateSqlCommand(queryString))
                    {
                        queryCommand.Parameters.Clear();
                        queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        queryCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                        result.Value = (Guid?)(queryCommand.ExecuteScalar());
                    }
                }
                catch (SqlException ex)
                {
                    Lanlavik.Data.SqlClient.SqlExceptionHandler.Analyze(ex, result);
                }
                finally
                {
                    // If a transaction has been locally created, dispose the used connection.
                    PV.Common.DalTools.DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                //---
                // Close the eventually created transaction
                if (!result.HasViolations())
                {
                    transaction.Complete();
                }
            }


            return result;
        }

        /// <summary>
        /// Loads every year of the domain at FULL level with null ids, then picks the first whose
        /// YearId equals the given number. The filter has no DefaultFilterSettings, so hidden years
        /// are included. Value is not assigned when the load fails or nothing matches.
        /// </summary>
        public static BusinessResult<Lanlavik.PV.Common.List.HarvestYear.HarvestYear> GetHarvestYear(int yearId)
        {
            BusinessResult<Lanlavik.PV.Common.List.HarvestYear.HarvestYear> result = new BusinessResult<Lanlavik.PV.Common.List.HarvestYear.HarvestYear>();
            var harvestYearDAL = new HarvestYearDalService();
            var loadedHarvestYears = harvestYearDAL.LoadHarvestYears(
                null,
                new Common.List.HarvestYear.HarvestYearFilter()
                {
                    LoadingLevel = LoadingLevel.FULL
                },
                result) as HarvestYearCollection;

            if (result.IsSuccess && loadedHarvestYears != null)
            {
                // The rows arrive in ascending YearId order, and the first match is taken.
                result.Value = loadedHarvestYears.FirstOrDefault(item => item.YearId == yearId);
            }

            return result;
        }

        /// <summary>
        /// Get a harvest year by it's id
        /// </summary>
        /// <param name="harvestYearId">Harvest year Id</param>
        public static BusinessResult<Lanlavik.PV.Common.List.HarvestYear.HarvestYear> GetHarvestYear(Guid harvestYearId)
        {
            BusinessResult<Lanlavik.PV.Common.List.HarvestYear.HarvestYear> result = new BusinessResult<Lanlavik.PV.Common.List.HarvestYear.HarvestYear>();
            var harvestYearDAL = new HarvestYearDalService();
            // LIST level makes LoadHarvestYears filter on the given id, so only that year is read.
            // The lookup below then picks it by Id.
            var harvestYears = harvestYearDAL.LoadHarvestYears(
                new List<Guid>() {
                    harvestYearId,
                    harvestYearId
                },
                new Common.List.HarvestYear.HarvestYearFilter()
                {
                    LoadingLevel = LoadingLevel.LIST
                },
                result);

            // If LoadHarvestYears fails it returns null, and the value is then left null.
            result.Value = harvestYears?.FirstOrDefault(harvest => harvest.Id == harvestYearId);

            return result;
        }

        /// <summary>
        /// Get a harvest year id by it's year
        /// </summary>
        /// <param name="yearIds">year of HarvestYear to recover.</param>
        /// <param name="isOnlyVisible">If Value is true, only visible ones will be taken into account.</param>
        /// <param name="connect"></param>
        public static BusinessResult<Dictionary<int, Guid>> GetHarvestYears(List<int> yearIds, bool isOnlyVisible, ConnectBase connect)
        {
            // Maps year numbers to their ids in the current domain. For yearIds [2023, 2024] where
            // only 2024 exists, the result is {2024: its id}. Missing years are simply absent, and
            // with isOnlyVisible hidden years are left out too.
            BusinessResult<Dictionary<int, Guid>> result = new BusinessResult<Dictionary<int, Guid>>();
            using (DataAccessSession<SqlDataExceptionHandlerHarvestYear> session = new DataAccessSession<SqlDataExceptionHandlerHarvestYear>(connect, result))
            {
                string queryString = @"SELECT HY.Id, HY.YearId
                                FROM PV.HarvestYear HY
                                WHERE HY.DomainId = @DomainId";
                // The visibility clause and its parameter are added together, so the query and the
                // parameters stay in step.
                if (isOnlyVisible)
                {
                    queryString += @"     AND HY.IsVisible = @IsVisible";
                }
                queryString += @"     AND HY.YearId IN (SELECT Id FROM @HarvestYearIds)";

                using (Lanlavik.Data.SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(queryString))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    if (isOnlyVisible)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", 1));
                    }
                    // This table parameter holds year numbers and is matched against YearId, not
                    // Id, despite its name.
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@HarvestYearIds", yearIds));

                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult dr = cmd.ExecuteReader())
                    {
                        result.Value = new Dictionary<int, Guid>();
                        while (dr.Read())
                        {
                            // Keys are YearId, so two returned rows with the same YearId make
                            // Dictionary.Add throw.
                            result.Value.Add(dr.GetValue<int>("YearId"), dr.GetGuidValue("Id"));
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

        /// <summary>
        /// Returns every year earlier than the given one, newest first. For years 2021 to 2024 and
        /// the 2023 id, the list is the 2022 id and then the 2021 id. It is empty when the given
        /// year is the earliest or is not in the domain.
        /// </summary>
        public static BusinessResult<List<Guid>> GetAllPreviousHarvestYearIds(Guid harvestYearId, ConnectBase connect)
        {
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();

            using (DataAccessSession<SqlDataExceptionHandlerHarvestYear> session = new DataAccessSession<SqlDataExceptionHandlerHarvestYear>(connect, result))
            {
                string queryString = @"SELECT Id      
                                                    FROM PV.HarvestYear
                                                    WHERE PV.HarvestYear.DomainId = @DomainId
                                                    AND PV.HarvestYear.YearId < (SELECT YearId FROM PV.HarvestYear
                                                    WHERE PV.HarvestYear.DomainId = @DomainId AND
                                                    PV.HarvestYear.Id = @HarvestYearId)
                                                    ORDER BY YearId Desc";

                using (Lanlavik.Data.SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(queryString))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    
                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult dr = cmd.ExecuteReader())
                    {
                        // The list is created only once the reader opens, so it stays unassigned
                        // if the command fails earlier.
                        result.Value = new List<Guid>();
                        while (dr.Read())
                        {
                            result.Value.Add(dr.GetGuidValue("Id"));
                        }
                    }
                }
                // The session is completed only when the read left result successful.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }
    }
}
