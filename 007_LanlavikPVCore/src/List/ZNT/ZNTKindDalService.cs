/*
 * Reads and writes ZNT kinds kept in two tables: PV.ZNTKind holds name, code and abbreviation, and
 * PV.ZNTKindVisibility holds a per-domain order and visibility keyed by ZNTKindId. Add and update
 * write both tables for each non-null item on one new connection inside a RequiresNew transaction,
 * and they commit only when the business result holds no violations. Delete hides kinds still
 * referenced by PV.Plot_ZNTKind and removes the others, visibility rows first. Load joins the two
 * tables for the current domain, and duplication copies the reference domain's visibility rows to
 * the current domain; both of these take a connect argument from the caller. SqlExceptions are
 * handed to SqlDataExceptionHandler with the BusinessResult instead of propagating.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.List.ZNT
{
    /// <summary>
    /// ZNTKind DAL service
    /// </summary>
    public class ZNTKindDalService
    {
        #region Public methods

        /// <summary>
        /// Add list of ZNT kind
        /// </summary>
        /// <param name="zntKinds">
        /// ZNT kinds to add
        /// </param>
        /// <param name="businessResult">
        /// Business result used for add (required)
        /// </param>
        public void AddZNTKinds(ZNTKindCollection zntKinds, BusinessResult businessResult)
        {
            // Only the collection is checked; null items inside it are skipped by the loop below.
            ParameterHelper.CheckNullParameter(zntKinds, nameof(zntKinds));

            // With no result from the caller, a local one is created so violations can still
            // decide the commit, but the caller cannot read them.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // RequiresNew gives these inserts a transaction of their own, independent of any
            // ambient one, so they commit or roll back together.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // Opened after the scope exists so its commands can enlist in it; the using
                // declaration disposes it at the end of the scope block.
                using var connect = new Connect();
                connect.Open();

                // Only these five columns are written; Distance and ZNTKindKindId, which
                // LoadZNTKinds reads back, are not set by this insert.
                string sqlZNTKindCommand = @"
INSERT INTO PV.ZNTKind (Id, DomainId, Name, Code, Abbreviation) 
VALUES (@Id, @DomainId, @Name, @Code, @Abbreviation);";

                // Each kind gets one visibility row for the domain supplied by
                // CreateDomainIdParameter, carrying its Order and IsVisible.
                string sqlZNTKindVisibilityCommand = @"
INSERT INTO PV.ZNTKindVisibility (ZNTKindId, DomainId, ZNTKindOrder, IsVisible)
VALUES (@ZNTKindId, @DomainId, @ZNTKindOrder, @IsVisible);";

                // Items are inserted in collection order, and both inserts for one kind run before
                // the next kind starts.
                foreach (ZNTKind zntKind in zntKinds)
                {
                    if (zntKind != null)
                    {
                        // The try covers both inserts, so a failure on either one lands in the
                        // same catch.
                        try
                        {
                            // create ZNTKind
                            using (SqlCommand sqlZNTKindCmd = connect.CreateSqlCommand(sqlZNTKindCommand))
                            {
                                sqlZNTKindCmd.Parameters.Clear();
                                // The Id comes from the caller and nothing here generates one, so
                                // every item must already carry its Guid.
                                sqlZNTKindCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", zntKind.Id));
                                sqlZNTKindCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlZNTKindCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", zntKind.Name));
                                sqlZNTKindCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", zntKind.Code));
                                sqlZNTKindCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Abbreviation", zntKind.Abbreviation));

                                sqlZNTKindCmd.ExecuteNonQuery();
                            }

                            // create ZNTKindVisibility
                            using (SqlCommand sqlZNTKindVisibilityCmd = connect.CreateSqlCommand(sqlZNTKindVisibilityCommand))
                            {
                                sqlZNTKindVisibilityCmd.Parameters.Clear();
                                sqlZNTKindVisibilityCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ZNTKindId", zntKind.Id));
                                sqlZNTKindVisibilityCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlZNTKindVisibilityCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ZNTKindOrder", zntKind.Order));
                                // The bool is stored through a short-typed parameter, matching how
                                // LoadZNTKinds reads it back with GetShortAsBoolFromDataReader.
                                sqlZNTKindVisibilityCmd.Parameters.Add(SqlQueryService.CreateShortWithBoolParameter("@IsVisible", zntKind.IsVisible));

                                sqlZNTKindVisibilityCmd.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            // The failing kind is passed so the handler can tie the error to that
                            // entity; break then abandons the rest, e.g. with kinds A, B, C and a
                            // failure on B, C is never attempted.
                            new SqlDataExceptionHandler<ZNTKind>().Analyze(sqlException, zntKind, businessResult);
                            break;
                        }
                    }
                }

                // if there are no violations, commit the transaction
                if (!businessResult.HasViolations())
                {
                    // Skipping Complete lets the scope roll back on dispose, undoing every insert
                    // of this call, including those for kinds that succeeded before a failure.
                    // Because the whole result is checked, violations already present on entry
                    // also block the commit.
                    transactionScope.Complete();
                }
            }
        }

        /// <summary>
        /// Delete entity ZNTKinds
        /// </summary>
        /// <param name="zntKindIds">list of deleted ZNTKinds</param>
        /// <param name="businessResult">
        /// Business result used for delete (required)
        /// </param>
        public void DeleteZNTKinds(List<Guid> zntKindIds, BusinessResult businessResult)
        {
            // A null list throws via the helper; an empty one passes and is handled by the count
            // check below.
            ParameterHelper.CheckNullParameter(zntKindIds, nameof(zntKindIds));

            string sqlCommand;
            // Collects the ids found referenced by plots; these are hidden instead of deleted.
            var usedZNTKindIds = new List<Guid>();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // With no ids, no connection or transaction is opened and the result is left
            // untouched.
            if (zntKindIds.Count > 0)
            {
                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using var connect = new Connect();
                    // The try wraps every step, so an SqlException anywhere skips Complete and the
                    // scope rolls back all earlier changes of this call.
                    try
                    {
                        connect.Open();

                        // get the used zntkinds
                        using (SqlCommand sqlCmd = connect.CreateSqlCommand(@"SELECT DISTINCT ZNTKindId
                                                                                        FROM PV.Plot_ZNTKind
                                                                                        WHERE PV.Plot_ZNTKind.ZNTKindId IN (SELECT id FROM @zntKindIds)
                                                                                        AND PV.Plot_ZNTKind.DomainId = @DomainId;"))
                        {
                            sqlCmd.Parameters.Clear();
                            // All ids go in one table-valued parameter, so a single query checks
                            // them; DISTINCT yields each used id once however many plots reference
                            // it.
                            sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@zntKindIds", zntKindIds));
                            sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            using (SqlDataReader dataReader = sqlCmd.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    var deletedZNTKind = new ZNTKind();
                                    deletedZNTKind.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "ZNTKindId");
                                    // A stub ZNTKind holding only the Id keys the UsingError
                                    // violation, giving the caller one error per referenced kind.
                                    businessResult.EntitiesRef[deletedZNTKind].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error);
                                    usedZNTKindIds.Add(deletedZNTKind.Id);
                                }
                            }
                        }

                        // Update the visibilty of zntkinds used by a plot
                        if (usedZNTKindIds.Count > 0)
                        {
                            // Referenced kinds stay in PV.ZNTKind but are hidden in this domain's
                            // list by setting IsVisible to 0.
                            using (SqlCommand sqlCmd = connect.CreateSqlCommand(@"UPDATE PV.ZNTKindVisibility
                                                                                             SET PV.ZNTKindVisibility.IsVisible = 0
                                                                                             WHERE PV.ZNTKindVisibility.ZNTKindId IN (SELECT id FROM @usedZNTIds)
                                                                                             AND PV.ZNTKindVisibility.DomainId = @DomainId;"))
                            {
                                sqlCmd.Parameters.Clear();
                                sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedZNTIds", usedZNTKindIds));
                                sqlCmd.ExecuteNonQuery();
                            }
                        }

                        // Except drops the referenced ids and also removes duplicates, e.g. {A, B,
                        // A, C} with B used gives {A, C}. Only the local reference is replaced;
                        // the caller's list is unchanged.
                        zntKindIds = zntKindIds.Except(usedZNTKindIds).ToList();

                        // If every requested id was referenced, nothing is deleted and only the
                        // hiding update above has run.
                        if (zntKindIds.Count > 0)
                        {
                            // delete from ZNTKindVisibility
                            sqlCommand = @"DELETE PV.ZNTKindVisibility
													FROM PV.ZNTKindVisibility
													WHERE PV.ZNTKindVisibility.ZNTKindId IN (SELECT Id FROM @zntKindIds) 
													AND DomainId = @DomainId;";
                            // Visibility rows are deleted before the kind rows they point to
                            // through ZNTKindId.
                            using (SqlCommand sqlCmd = connect.CreateSqlCommand(sqlCommand))
                            {
                                sqlCmd.Parameters.Clear();
                                sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@zntKindIds", zntKindIds));
                                sqlCmd.ExecuteNonQuery();
                            }

                            // delete ZNTKind
                            sqlCommand = @"DELETE PV.ZNTKind 
													FROM PV.ZNTKind 
													WHERE PV.ZNTKind.Id IN (SELECT Id FROM @zntKindIds) 
													AND DomainId = @DomainId;";
                            // Both deletes filter on DomainId, so ids whose rows carry another
                            // domain are left in place without any violation.
                            using (SqlCommand sqlCmd = connect.CreateSqlCommand(sqlCommand))
                            {
                                sqlCmd.Parameters.Clear();
                                sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@zntKindIds", zntKindIds));
                                sqlCmd.ExecuteNonQuery();
                            }
                        }

                        // if there are no "normal" violations, commit the transaction (use of non reference data are not considered as not « normal » violation here)
                        if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                        {
                            // UsingError is excluded from the count, so hidden kinds do not block
                            // the commit: for {A, B, C} with B used, B is hidden, A and C are
                            // deleted and the result carries one UsingError. Any other violation,
                            // including one present on entry, rolls back everything.
                            transactionScope.Complete();
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // No entity is passed here, only the exception and the result; Complete
                        // was not reached, so the scope rolls back.
                        new SqlDataExceptionHandler<ZNTKind>().Analyze(sqlException, businessResult);
                    }
                }
            }
        }

        /// <summary>
        /// Load all ZNTKinds
        /// </summary>
        /// <param name="displayOnlyVisibleInList">
        /// If set to <c>true</c> display only visible in list.
        /// </param>
        /// <param name="connect">Shared connect (required, nullable)</param>
        /// <param name="businessResult">Business result (required)</param>
        public ZNTKindCollection LoadZNTKinds(bool displayOnlyVisibleInList, Connect connect, BusinessResult businessResult)
        {
            // Kinds are reached through their visibility rows, so a kind with no visibility row
            // for the current domain is not returned.
            string sqlCommand = @"
SELECT 
    PV.ZNTKindVisibility.ZNTKindId,
    PV.ZNTKindVisibility.ZNTKindOrder,
    PV.ZNTKindVisibility.IsVisible,
    PV.ZNTKind.Name,
    PV.ZNTKind.Code,
    PV.ZNTKind.Abbreviation,
    PV.ZNTKind.DomainId,
    PV.ZNTKind.Distance,
    PV.ZNTKind.ZNTKindKindId

FROM PV.ZNTKindVisibility
    INNER JOIN PV.ZNTKind ON (PV.ZNTKind.Id = PV.ZNTKindVisibility.ZNTKindId)
WHERE PV.ZNTKindVisibility.DomainId = @DomainId ";
            // Only fixed text is appended and the domain still goes in as a parameter; with true
            // the tail reads "AND PV.ZNTKindVisibility.IsVisible = 1  ORDER BY
            // PV.ZNTKindVisibility.ZNTKindOrder;".
            if (displayOnlyVisibleInList)
            {
                sqlCommand += "AND PV.ZNTKindVisibility.IsVisible = 1 ";
            }
            sqlCommand += " ORDER BY PV.ZNTKindVisibility.ZNTKindOrder;";

            // Created outside the try, so rows read before an SqlException are still returned.
            var zntKinds = new ZNTKindCollection();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The scope option depends on the connect argument through DalHelper, unlike the
            // writes above, which always use RequiresNew.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // Every command here runs on connectToUse, which is released in finally by
                // DisposeConnectLocal together with the caller's connect, on success and on
                // SqlException alike.
                Connect connectToUse = DalHelper.GetConnectLocal(connect);

                try
                {
                    using (SqlCommand sqlCmd = connectToUse.CreateSqlCommand(sqlCommand))
                    {
                        // The filter uses the current domain id, so this returns the current
                        // domain's visibility and order.
                        int lanlavikDomainId = SqlQueryService.GetLanlavikDomainId();
                        sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        using (SqlDataReader dataReader = sqlCmd.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                var zntKind = new ZNTKind();
                                // Columns are read by name, so the order of the SELECT list does
                                // not matter.
                                zntKind.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "ZNTKindId");
                                zntKind.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                zntKind.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");
                                zntKind.Abbreviation = SqlQueryService.GetStringFromDataReader(dataReader, "Abbreviation");
                                zntKind.Order = SqlQueryService.GetIntFromDataReader(dataReader, "ZNTKindOrder");
                                zntKind.IsVisible = SqlQueryService.GetShortAsBoolFromDataReader(dataReader, "IsVisible");
                                // The DomainId read here is the kind's own, while the filter was
                                // on the visibility row, so a kind stored under the reference
                                // domain id and shown in a local domain gets 1, and a kind added
                                // in the local domain gets 0.
                                zntKind.IsReferential = (short)(SqlQueryService.GetIntFromDataReader(dataReader, "DomainId") == lanlavikDomainId ? 1 : 0);
                                zntKind.Distance = SqlQueryService.GetIntFromDataReader(dataReader, "Distance");
                                // The stored integer is cast directly, so a value with no matching
                                // ZntKindKind member is kept as that raw number.
                                zntKind.Kind = (ZntKindKind)SqlQueryService.GetIntFromDataReader(dataReader, "ZNTKindKindId");

                                zntKinds.Add(zntKind);
                            }
                        }

                        // Only the commit depends on the result; the rows are returned whether or
                        // not IsSuccess holds.
                        if (businessResult.IsSuccess)
                        {
                            transactionScope.Complete();
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // Not rethrown, so callers have to check the result to tell a failed read from
                    // an empty one.
                    new SqlDataExceptionHandler<ZNTKind>().Analyze(sqlException, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectToUse, connect);
                }
            }

            // Sorted by ZNTKindOrder; it may be empty, or partial after an SqlException.
            return zntKinds;
        }

        /// <summary>
        /// Update list of ZNT kind
        /// </summary>
        /// <param name="zntKinds">
        /// ZNT kinds to update
        /// </param>
        /// <param name="businessResult">
        /// Business result used for update (required)
        /// </param>
        public void UpdateZNTKinds(ZNTKindCollection zntKinds, BusinessResult businessResult)
        {
            // Only the collection is checked; null items are skipped in the loop.
            ParameterHelper.CheckNullParameter(zntKinds, nameof(zntKinds));

            // A null result is replaced by a local one so violations can still decide the commit,
            // though the caller cannot see them.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // As in AddZNTKinds, one RequiresNew transaction on a new connection covers every
            // item.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using var connect = new Connect();
                connect.Open();

                // Both updates filter on DomainId and ignore the affected row count, so an item
                // with no matching row is left unchanged and adds no violation.
                string sqlZNTKindCommand = @"UPDATE PV.ZNTKind SET Name = @Name, Code = @Code, Abbreviation = @Abbreviation WHERE Id = @Id AND DomainId = @DomainId;";
                string sqlZNTKindVisibilityCommand = @"UPDATE PV.ZNTKindVisibility SET ZNTKindOrder = @ZNTKindOrder, IsVisible = @IsVisible
                                                        WHERE PV.ZNTKindVisibility.ZNTKindId = @ZNTKindId and DomainId = @DomainId";

                // Each non-null item has its kind row updated, then its visibility row.
                foreach (ZNTKind zntKind in zntKinds)
                {
                    if (zntKind != null)
                    {
                        try
                        {
                            // update ZNTKind
                            using (SqlCommand sqlZNTKindCmd = connect.CreateSqlCommand(sqlZNTKindCommand))
                            {
                                sqlZNTKindCmd.Parameters.Clear();
                                sqlZNTKindCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlZNTKindCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", zntKind.Id));
                                sqlZNTKindCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", zntKind.Name));
                                sqlZNTKindCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", zntKind.Code));
                                sqlZNTKindCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Abbreviation", zntKind.Abbreviation));

                                sqlZNTKindCmd.ExecuteNonQuery();
                            }

                            // update ZNTKindVisibility
                            using (SqlCommand sqlZNTKindVisibilityCmd = connect.CreateSqlCommand(sqlZNTKindVisibilityCommand))
                            {
                                sqlZNTKindVisibilityCmd.Parameters.Clear();
                                sqlZNTKindVisibilityCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ZNTKindId", zntKind.Id));
                                sqlZNTKindVisibilityCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlZNTKindVisibilityCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ZNTKindOrder", zntKind.Order));
                                sqlZNTKindVisibilityCmd.Parameters.Add(SqlQueryService.CreateShortWithBoolParameter("@IsVisible", zntKind.IsVisible));

                                sqlZNTKindVisibilityCmd.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            // The first SqlException records the error against that kind and stops
                            // the loop; later items are not updated.
                            new SqlDataExceptionHandler<ZNTKind>().Analyze(sqlException, zntKind, businessResult);
                            break;
                        }
                    }
                }

                // if there are no violations, commit the transaction
                if (!businessResult.HasViolations())
                {
                    // Without Complete every update of this call is rolled back; violations
                    // already in the result on entry have the same effect.
                    transactionScope.Complete();
                }
            }
        }

        /// <summary>
        /// Duplicate ZNTKindVisibility for referentiel domain to local domain
        /// </summary>
        /// <param name="connect">
        /// Connect object
        /// </param>
        /// <param name="businessResult">
        /// Business result used for load (required, nullable)
        /// </param>
        public void DuplicateZNTKindVisibility(Connect connect, BusinessResult businessResult)
        {
            // Declared outside the try so finally can pass it on; it is still null there if
            // GetConnectLocal throws.
            Connect connectToUse = null;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The scope option depends on the connect argument through DalHelper, as in
            // LoadZNTKinds.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectToUse = DalHelper.GetConnectLocal(connect);

                    // Copies every visibility row of the reference domain into the domain supplied
                    // by CreateDomainIdParameter, keeping each kind's order and visibility. Rows
                    // already present for the target domain are not checked, so a second call
                    // inserts the same kind and domain pairs again.
                    string sqlCommand = @"INSERT INTO PV.ZNTKindVisibility 
                                                            (   IsVisible, 
                                                                ZNTKindId, 
                                                                ZNTKindOrder, 
                                                                DomainId
                                                            )
                                                    SELECT 
                                                                PV.ZNTKindVisibility.IsVisible,
                                                                PV.ZNTKindVisibility.ZNTKindId,
                                                                PV.ZNTKindVisibility.ZNTKindOrder,
                                                                @DomainId
                                                    FROM PV.ZNTKindVisibility
                                                    WHERE PV.ZNTKindVisibility.DomainId = @LanlavikDomainId;";

                    using (SqlCommand sqlZNTKindVisibilityCmd = connectToUse.CreateSqlCommand(sqlCommand))
                    {
                        sqlZNTKindVisibilityCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The reference domain id is bound under its own name so the same command
                        // can also bind @DomainId.
                        sqlZNTKindVisibilityCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        sqlZNTKindVisibilityCmd.ExecuteNonQuery();
                    }

                    // Complete does not consult the business result; it is reached whenever the
                    // insert does not throw.
                    transactionScope.Complete();
                }
                catch (SqlException sqlException)
                {
                    // Reaching the catch skips Complete, so the insert is rolled back.
                    new SqlDataExceptionHandler<ZNTKind>().Analyze(sqlException, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectToUse, connect);
                }
            }
        }
        #endregion
    }
}
