/*
 * Provides database access for "other supplies": each one is a PV.OtherSupply row holding a farm
 * group and domain, tied by SupplyId to a PV.Supply row that the base SupplyDalService manages.
 * The write methods share one pattern: open a new TransactionScope and a Connect, handle the base
 * supply part and the PV.OtherSupply row on that same connection, collect problems in a
 * BusinessResult, and call Complete only when no blocking violation remains, so any failure rolls
 * the whole batch back. LoadOtherSupplies builds its SQL text and its parameters in two parallel
 * passes over the same filter, so the two must be kept in step. It then enriches the rows with
 * supply details through SupplyDalService.LoadSupplies.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Right;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using System;
using System.Linq;
using System.Transactions;
using System.Collections.Generic;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Sync;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Threshold;

namespace Lanlavik.PV.Core.Supply.OtherSupply
{
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Common.Supply.OtherSupply;

    /// <summary>
    /// Data access for other supplies, built on SupplyDalService, which handles the shared supply
    /// part that every other supply is tied to through SupplyId.
    /// </summary>
    public class OtherSupplyDalService : SupplyDalService
    {
        #region Constructeur


        /// <summary>
        /// Builds the base service with SyncConcept.OtherSupply, and the write methods pass
        /// this.SyncConcept to the sync helpers.
        /// </summary>
        public OtherSupplyDalService()
            : base(SyncConcept.OtherSupply)
        {
        }
        #endregion

        #region Create methods

        /// <summary>
        /// Enregistrer des nouveaux autres fourniture
        /// </summary>
        public BusinessResult AddOtherSupplies(OtherSupplyCollection otherSupplies, OtherSupplyFilter otherSupplyFilter)
        {
            #region Check Params

            // Both arguments are required, and the filter is read below only to tell sync calls
            // from ordinary calls.
            ParameterHelper.CheckNullParameter(otherSupplies, "otherSupplies");
            ParameterHelper.CheckNullParameter(otherSupplyFilter, "otherSupplyFilter");
            // The flag passed here is true only when FilterInfoLevels is exactly Sync, not merely
            // when it contains the Sync bit.
            SyncSqlQueryService.CheckSyncNullParameter(otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            #endregion

            #region Init

            BusinessResult businessResult = new BusinessResult();
            BusinessResult tempBusinessResult;
            string insertQuery;
            // Reused for every item so that AddSupplies always receives a one-element collection.
            SupplyCollection tmpSupplies = new SupplyCollection();

            #endregion

            #region Create

            // The scope and the connection wrap the whole batch. Leaving without
            // transaction.Complete() rolls back every supply written so far.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope())
            using (Connect connect = new Connect())
            {
                connect.Open();

                insertQuery = @"INSERT INTO 
                                                PV.OtherSupply (SupplyId, FarmGroupId, DomainId) 
                                            VALUES 
                                                (@SupplyId, @FarmGroupId, @DomainId);";

                foreach (OtherSupply o in otherSupplies)
                {
                    if (o != null)
                    {
                        // The collection is cleared before each item so that supplies already
                        // added are not sent to AddSupplies again.
                        tmpSupplies.Clear();
                        tmpSupplies.Add(o);

                        // The base supply part is written first, on the same connection, and the
                        // PV.OtherSupply row inserted next reuses the same o.Id as its SupplyId.
                        tempBusinessResult = AddSupplies(tmpSupplies, connect);
                        businessResult.Merge(tempBusinessResult);

                        // businessResult accumulates across the loop. Once any item has a
                        // violation, later items still go through AddSupplies but skip their own
                        // PV.OtherSupply insert.
                        if (!businessResult.HasViolations())
                        {
                            try
                            {
                                using (SqlCommand cmd = connect.CreateSqlCommand(insertQuery))
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", o.Id));
                                    // FarmGroupId may be null, which stores a row that is not
                                    // attached to any farm group.
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", o.OtherSupplyDescription.FarmGroupId));
                                    // DomainId comes from SqlQueryService, not from the item, so
                                    // every row is written under the caller's current domain.
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    // Attaches this service's sync concept to the command before
                                    // it runs, as the other write commands in this class do.
                                    SyncSqlQueryService.UseContextInQuery(this.SyncConcept, cmd);

                                    cmd.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException exception)
                            {
                                // The SQL error is turned into violations on this item, and the
                                // loop stops. The transaction is then not completed, so the whole
                                // batch is rolled back.
                                new SqlDataExceptionHandlerOtherSupply().Analyze(exception, o, businessResult);
                                break;
                            }
                        }
                    }
                }

                // Commits only when no item and no base supply write produced a violation.
                if (!businessResult.HasViolations())
                {
                    transaction.Complete();
                }
            }

            #endregion

            return businessResult;
        }
        #endregion

        #region Reading methods

        /// <summary>
        /// Charger des autres fournitures en fonction de paramètres donnés
        /// </summary>
        /// <param name="otherSupplyFilter">Le filtre de lecture des autres fournitures</param>
        public static BusinessResult<OtherSupplyCollection> LoadOtherSupplies(OtherSupplyFilter otherSupplyFilter)
        {
            // Value stays null unless the query runs. Callers get an empty collection for no match
            // and null after a SQL error or a threshold overflow.
            BusinessResult<OtherSupplyCollection> businessResult = new BusinessResult<OtherSupplyCollection>() { Value = null };
            SupplyInfoLevels supplyInfoLevels = SupplyInfoLevels.Nothing;

            List<Guid> ids = new List<Guid>();
            // The current sync action decides which WHERE clause the sync path builds and whether
            // rows are enriched at all.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // In sync mode the row threshold is never enforced while reading. It is still read
            // below and passed to CompleteQuery and SaveLastEntityId.
            if ((otherSupplyFilter.FilterInfoLevels & FilterInfoLevels.Sync) == FilterInfoLevels.Sync)
            {
                otherSupplyFilter.RespectThreshold = false;
            }

            using (Connect connect = new Connect())
            {
                connect.Open();
                // The caller's function rights, read here, decide below which farm group
                // conditions are added to the query.
                FunctionManager functions = ComputeRightDalService.GetFunctions(connect, businessResult, false);

                #region Query

                // The @SELECT, @FROM and @WHERE markers are not plain SQL. They remain in the text
                // until SqlQueryService.CompleteQuery receives the command before it is executed.
                string query = @"
                    @SELECT
                        PV.OtherSupply.SupplyId, 
                        PV.Supply.Name,
                        PV.OtherSupply.FarmGroupId
                    @FROM
                        PV.OtherSupply 
                        INNER JOIN PV.Supply ON PV.OtherSupply.SupplyId = PV.Supply.Id ";

                // This branch handles non-sync reads. Every clause it appends needs a matching
                // parameter in the parameter pass below.
                if (otherSupplyFilter.FilterInfoLevels != FilterInfoLevels.Sync)
                {
                    query += " @WHERE PV.OtherSupply.DomainId = @DomainId ";


                    // Loading by explicit ids takes precedence, so OtherFilterSettings are ignored
                    // for Element and ListElement loads.
                    if (otherSupplyFilter.LoadingLevel == LoadingLevel.ListElement || otherSupplyFilter.LoadingLevel == LoadingLevel.Element)
                    {
                        query += " AND PV.OtherSupply.SupplyId IN (SELECT Id FROM @Ids)";
                    }
                    else if ((otherSupplyFilter.FilterInfoLevels & FilterInfoLevels.OtherFilter) == FilterInfoLevels.OtherFilter)
                    {
                        // The kind filter is applied only for a non-empty list, since an empty IN
                        // list would match nothing.
                        if (otherSupplyFilter.OtherFilterSettings.OtherSupplyKinds != null && otherSupplyFilter.OtherFilterSettings.OtherSupplyKinds.Count > 0)
                        {
                            query += " AND PV.Supply.SupplyKindId IN (SELECT id FROM @SupplyKindIds) ";
                        }

                        if (otherSupplyFilter.OtherFilterSettings.NameFiltering.IsNotNullOrEmpty())
                        {
                            // The value bound for @NameFiltering comes from
                            // CreateContainsStringParameter in the parameter pass.
                            query += " AND PV.Supply.Name LIKE @NameFiltering ";
                        }
                    }

                    if (otherSupplyFilter.DefaultFilterSettings != null)
                    {
                        if (otherSupplyFilter.DefaultFilterSettings.DisplayOnlyVisibleInList)
                        {
                            query += " AND PV.Supply.IsVisible = 1";
                        }

                        // Only the first farm group id is tested, so a list whose first entry is
                        // empty is handled like no farm group list at all.
                        if (otherSupplyFilter.DefaultFilterSettings.FarmGroupIds != null && !otherSupplyFilter.DefaultFilterSettings.FarmGroupIds.FirstOrDefault().IsNullOrEmpty())
                        {
                            // Rights on function "112" allow filtering by the listed farm groups.
                            // Rights on "111" also allow rows with no farm group, except when
                            // Recordeds data is requested. For example, with groups [g1], both
                            // rights and no Recordeds flag, rows in g1 or with a null FarmGroupId
                            // are returned.
                            if (functions.GetFunction("112") != null &&
                                functions.GetFunction("112").RightType != RightType.Nothing)
                            {
                                if (functions.GetFunction("111") != null &&
                                    functions.GetFunction("111").RightType != RightType.Nothing
                                    && (otherSupplyFilter.DataKinds & DataKinds.Recordeds) != DataKinds.Recordeds)
                                {
                                    query += " AND (PV.OtherSupply.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) OR PV.OtherSupply.FarmGroupId IS NULL)";
                                }
                                else
                                {
                                    query += " AND (PV.OtherSupply.FarmGroupId IN (SELECT Id FROM @FarmGroupIds))";
                                }
                            }
                            else if (functions.GetFunction("111") != null &&
                                        functions.GetFunction("111").RightType != RightType.Nothing)
                            {
                                query += " AND PV.OtherSupply.FarmGroupId IS NULL ";
                            }
                        }
                        else
                        {
                            // With no usable farm group list, only rows with no farm group can be
                            // shown, and only to a caller with rights on "111".
                            if (functions.GetFunction("111") != null &&
                                functions.GetFunction("111").RightType != RightType.Nothing)
                            {
                                query += " AND PV.OtherSupply.FarmGroupId IS NULL ";
                            }
                            else
                            {
                                // Without those rights the method returns an empty collection at
                                // once, without running any query or reading the threshold.
                                businessResult.Value = new OtherSupplyCollection();
                                return businessResult;
                            }
                        }
                    }

                }
                else if (syncAction != SyncAction.SelectLastEntityId)
                {
                    // A domain filter is applied when a sync action is under way or only used
                    // supplies are wanted.
                    if (syncAction != SyncAction.None || otherSupplyFilter.OnlyLoadUsed)
                    {
                        query += " @WHERE PV.OtherSupply.DomainId = @DomainId ";


                        if (otherSupplyFilter.SyncFilter != null)
                        {
                            // A null FarmGroupIds list adds no farm group condition. An empty list
                            // restricts the query to rows with no farm group. A filled list allows
                            // those rows plus the listed groups.
                            if (otherSupplyFilter.SyncFilter.FarmGroupIds != null)
                            {
                                if (otherSupplyFilter.SyncFilter.FarmGroupIds.Any())
                                {
                                    query += " AND (PV.OtherSupply.FarmGroupId IS NULL OR PV.OtherSupply.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)) ";
                                }
                                else
                                {
                                    query += " AND PV.OtherSupply.FarmGroupId IS NULL ";
                                }
                            }

                            if (otherSupplyFilter.SyncFilter.IdsToLoad != null && otherSupplyFilter.SyncFilter.IdsToLoad.Any())
                            {
                                query += " AND PV.OtherSupply.SupplyId IN (SELECT Id FROM @OtherSupplyIds) ";
                            }
                        }
                    }
                    else if (otherSupplyFilter.SyncFilter != null && otherSupplyFilter.SyncFilter.IdsToLoad != null && otherSupplyFilter.SyncFilter.IdsToLoad.Any())
                    {
                        query += " @WHERE PV.OtherSupply.SupplyId IN (SELECT Id FROM @OtherSupplyIds) ";
                    }
                }
                // The only-used clause is appended for every path that reaches here and reads
                // OnlyLoadUsed itself.
                query += LoadSupplyBaseService.GetOnlyUsedSupplies(otherSupplyFilter.OnlyLoadUsed, SupplyCategories.OtherSupply);

                query += " ;";

                #endregion

                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();

                        // This parameter pass mirrors the query-building branches above, so each
                        // table parameter is added only when its clause was appended.
                        if (otherSupplyFilter.FilterInfoLevels != FilterInfoLevels.Sync)
                        {
                            // Chained data is read under the domain id from
                            // CreateLanlavikDomainIdParameter instead of the caller's domain id.
                            if ((otherSupplyFilter.DataKinds & DataKinds.Chained) == DataKinds.Chained)
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                            }
                            else
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            }

                            if (otherSupplyFilter.LoadingLevel == LoadingLevel.ListElement || otherSupplyFilter.LoadingLevel == LoadingLevel.Element)
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", otherSupplyFilter.Ids));
                            }
                            else if ((otherSupplyFilter.FilterInfoLevels & FilterInfoLevels.OtherFilter) == FilterInfoLevels.OtherFilter)
                            {
                                if (otherSupplyFilter.OtherFilterSettings.OtherSupplyKinds != null && otherSupplyFilter.OtherFilterSettings.OtherSupplyKinds.Any())
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyKindIds", otherSupplyFilter.OtherFilterSettings.OtherSupplyKinds));
                                }

                                if (otherSupplyFilter.OtherFilterSettings.NameFiltering.IsNotNullOrEmpty())
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@NameFiltering", otherSupplyFilter.OtherFilterSettings.NameFiltering));
                                }
                            }

                            // The null-conditional operator lets a filter without
                            // DefaultFilterSettings skip the farm group parameter.
                            if (otherSupplyFilter.DefaultFilterSettings?.FarmGroupIds != null && !otherSupplyFilter.DefaultFilterSettings.FarmGroupIds.FirstOrDefault().IsNullOrEmpty())
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", otherSupplyFilter.DefaultFilterSettings.FarmGroupIds));
                            }
                        }
                        else if (syncAction != SyncAction.SelectLastEntityId)
                        {
                            if (otherSupplyFilter.SyncFilter != null)
                            {
                                if (otherSupplyFilter.SyncFilter.FarmGroupIds != null && otherSupplyFilter.SyncFilter.FarmGroupIds.Any())
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", otherSupplyFilter.SyncFilter.FarmGroupIds));
                                }

                                if (otherSupplyFilter.SyncFilter.IdsToLoad != null && otherSupplyFilter.SyncFilter.IdsToLoad.Any())
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OtherSupplyIds", otherSupplyFilter.SyncFilter.IdsToLoad));
                                }
                            }

                            // The condition matches the one that appended the sync domain clause,
                            // so @DomainId is bound exactly when that clause exists.
                            if (syncAction != SyncAction.None || otherSupplyFilter.OnlyLoadUsed)
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            }

                            if (otherSupplyFilter.OnlyLoadUsed)
                            {

                                // On this path, OnlyLoadUsed expects DefaultFilterSettings with at
                                // least one farm group id. The first id is bound as @FarmGroupId.
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", otherSupplyFilter.DefaultFilterSettings.FarmGroupIds[0]));
                            }
                        }

                        int? lastItem = null;
                        // The stock threshold is read for sync reads and for reads that ask for
                        // it. A violation while reading it ends the method at once.
                        if (otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync || (otherSupplyFilter != null && otherSupplyFilter.RespectThreshold))
                        {
                            BusinessResult tmpBusinessResult = new BusinessResult();

                            lastItem = ThresholdService.GetThresholdValue(ThresholdConcept.Stocks, connect, tmpBusinessResult);
                            businessResult.Merge(tmpBusinessResult);
                            if (businessResult.HasViolations())
                            {
                                return null;
                            }
                        }

                        // Rewrites the command for the PV.OtherSupply table keyed on SupplyId,
                        // using the threshold and the filter, before it is executed.
                        SqlQueryService.CompleteQuery(cmd, "PV.OtherSupply", "SupplyId", lastItem, otherSupplyFilter);

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // A fresh empty collection is set before reading, so a query with no
                            // rows returns an empty collection rather than null.
                            businessResult.Value = new OtherSupplyCollection();

                            while (dr.Read())
                            {
                                // The check runs before each row is added. With a threshold of
                                // 500, reading a 501st row drops the whole result and adds a
                                // blocking HasTooManyItems violation.
                                if (otherSupplyFilter.RespectThreshold && businessResult.Value.Count >= lastItem)
                                {
                                    businessResult.Value = null;
                                    businessResult.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Blocking);
                                    break;
                                }

                                OtherSupply item = new OtherSupply();
                                item.Id = SyncSqlQueryService.GetEntityId<Guid>(dr, "SupplyId");

                                // Only-used and last-id reads keep just the id. Full reads also
                                // fill the name and the farm group from the row.
                                if (syncAction != SyncAction.SelectLastEntityId && otherSupplyFilter.OnlyLoadUsed == false)
                                {
                                    item.SupplyDescription.Name = dr.GetStringFromDataReader("Name");
                                    item.OtherSupplyDescription.FarmGroupId = dr.GetNullableGuidFromDataReader("FarmGroupId");
                                }

                                // Only-used rows are collected without their ids being queued, so
                                // they are never enriched below.
                                if (otherSupplyFilter.OnlyLoadUsed)
                                {
                                    businessResult.Value.Add(item);
                                    continue;
                                }

                                businessResult.Value.Add(item);

                                // Last-id rows are kept for SaveLastEntityId, but their ids are
                                // not queued for enrichment.
                                if (syncAction == SyncAction.SelectLastEntityId)
                                {
                                    continue;
                                }

                                // Queued ids are loaded in one batch after the reader closes, not
                                // one query per row.
                                ids.Add(item.Id);
                            }

                            if (otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync)
                            {
                                // In sync mode lastItem was always read above, so .Value is set.
                                // The ids of the returned rows are then recorded through
                                // SaveLastEntityId.
                                SyncSqlQueryService.SaveLastEntityId<OtherSupply, Guid>(businessResult.Value, (item) => item.Id, lastItem.Value);
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    // The SQL error is analyzed into the same result. The method returns it with a
                    // null Value, which skips enrichment.
                    new SqlDataExceptionHandlerOtherSupply().Analyze(exception, businessResult);
                    // The result carrying the SQL error is returned without a value.
                    businessResult.Value = null;
                    return businessResult;
                }

                if (!businessResult.HasViolations() && businessResult.Value != null)
                {
                    // Enrichment runs for sync reads or when any info level was requested, and
                    // only when the read left no violation.
                    if (otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync || otherSupplyFilter.InfoLevels != OtherSupplyInfoLevels.Nothing)
                    {
                        if (ids.Any())
                        {
                            // Each requested info flag maps to one SupplyInfoLevels flag:
                            // Information to MinMax, plus Toxicity, RiskPhrases and SafetyPhrases.
                            // Sync requests all four.
                            if (otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync || (otherSupplyFilter.InfoLevels & OtherSupplyInfoLevels.Information) == OtherSupplyInfoLevels.Information)
                            {
                                supplyInfoLevels |= SupplyInfoLevels.MinMax;
                            }

                            if ((otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync) || ((otherSupplyFilter.InfoLevels & OtherSupplyInfoLevels.Toxicity) == OtherSupplyInfoLevels.Toxicity))
                            {
                                supplyInfoLevels |= SupplyInfoLevels.Toxicity;
                            }

                            if ((otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync) || ((otherSupplyFilter.InfoLevels & OtherSupplyInfoLevels.RiskPhrases) == OtherSupplyInfoLevels.RiskPhrases))
                            {
                                supplyInfoLevels |= SupplyInfoLevels.RiskPhrases;
                            }

                            if ((otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync) || ((otherSupplyFilter.InfoLevels & OtherSupplyInfoLevels.SafetyPhrases) == OtherSupplyInfoLevels.SafetyPhrases))
                            {
                                supplyInfoLevels |= SupplyInfoLevels.SafetyPhrases;
                            }

                            // All queued ids are loaded in a single call. Its violations are
                            // merged, so a partial failure still reaches the caller.
                            BusinessResult<SupplyCollection> tmpBusinessResult = SupplyDalService.LoadSupplies(ids, supplyInfoLevels);
                            businessResult.Merge(tmpBusinessResult);
                            SupplyCollection tmpSupplies = tmpBusinessResult.Value;

                            if (tmpSupplies != null)
                            {
                                // The dictionary lookup by id keeps the merge linear. ToDictionary
                                // throws if the loaded supplies contain the same id twice.
                                Dictionary<Guid, Supply> dicTmpSupplies = tmpSupplies.ToDictionary(item => item.Id);

                                foreach (OtherSupply os in businessResult.Value)
                                {
                                    // A loaded other supply with no matching supply keeps the
                                    // fields read from its own row.
                                    if (dicTmpSupplies.ContainsKey(os.Id))
                                    {
                                        Supply tmpSupply = dicTmpSupplies[os.Id];
                                        if (otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync || (otherSupplyFilter.InfoLevels & OtherSupplyInfoLevels.Information) == OtherSupplyInfoLevels.Information)
                                        {
                                            // The whole SupplyDescription is replaced, including
                                            // the name read from the row.
                                            os.SupplyDescription = tmpSupply.SupplyDescription;
                                        }
                                        if (otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync || (otherSupplyFilter.InfoLevels & OtherSupplyInfoLevels.Toxicity) == OtherSupplyInfoLevels.Toxicity)
                                        {
                                            os.ToxicityDescription = tmpSupply.ToxicityDescription;
                                        }
                                        if (otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync || (otherSupplyFilter.InfoLevels & OtherSupplyInfoLevels.RiskPhrases) == OtherSupplyInfoLevels.RiskPhrases)
                                        {
                                            os.RiskAndSafetyPhrasesDescription.RiskPhrases = tmpSupply.RiskAndSafetyPhrasesDescription.RiskPhrases;
                                        }
                                        if (otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync || (otherSupplyFilter.InfoLevels & OtherSupplyInfoLevels.SafetyPhrases) == OtherSupplyInfoLevels.SafetyPhrases)
                                        {
                                            os.RiskAndSafetyPhrasesDescription.SafetyPhrases = tmpSupply.RiskAndSafetyPhrasesDescription.SafetyPhrases;
                                        }
                                    }
                                }
                            }
                        }
                        else if ((otherSupplyFilter.InfoLevels & OtherSupplyInfoLevels.RiskPhrases) == OtherSupplyInfoLevels.RiskPhrases || (otherSupplyFilter.InfoLevels & OtherSupplyInfoLevels.SafetyPhrases) == OtherSupplyInfoLevels.SafetyPhrases || (otherSupplyFilter.InfoLevels & OtherSupplyInfoLevels.Toxicity) == OtherSupplyInfoLevels.Toxicity)
                        {
                            OtherSupply tempOtherSupply = new OtherSupply();
                            businessResult.EntitiesRef[tempOtherSupply].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Blocking, "Core.Supply.OtherSupply.Message.OtherSupplyFKSupply"); //Add Error
                        }
                    }
                }
            }

            return businessResult;
        }

        #endregion

        #region Update methods

        /// <summary>
        /// Mettre à jour les informations des autres fournitures présentes dans la liste
        /// </summary>
        /// <param name="otherSupplies">Les autres fournitures à mettre à jour</param>
        public BusinessResult UpdateOtherSupplies(OtherSupplyCollection otherSupplies, OtherSupplyFilter otherSupplyFilter)
        {
            #region Check Params

            // Both arguments are required, as in AddOtherSupplies.
            ParameterHelper.CheckNullParameter(otherSupplies, "otherSupplies");
            ParameterHelper.CheckNullParameter(otherSupplyFilter, "otherSupplyFilter");
            SyncSqlQueryService.CheckSyncNullParameter(otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            #endregion

            #region Init

            BusinessResult businessResult = new BusinessResult();
            BusinessResult tempBusinessResult;
            string updateQuery;
            SupplyInfoLevels otherInfoLevels = SupplyInfoLevels.Nothing;

            #endregion

            #region Update

            // If the call is not a sync call and no info level is requested, nothing is written
            // and an empty result is returned.
            if (otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync || otherSupplyFilter.InfoLevels != OtherSupplyInfoLevels.Nothing)
            {
                SupplyCollection tmpSupplies;

                using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope())
                {
                    using (Connect connect = new Connect())
                    {
                        connect.Open();

                        // Only FarmGroupId is stored here. The other supply fields are updated
                        // through the base service after the loop.
                        updateQuery = @"UPDATE 
                                                    PV.OtherSupply 
                                                SET
                                                    PV.OtherSupply.FarmGroupId = @FarmGroupId
                                                WHERE 
                                                    PV.OtherSupply.SupplyId = @SupplyId
                                                    AND PV.OtherSupply.DomainId = @DomainId;";


                        tmpSupplies = new SupplyCollection();

                        foreach (OtherSupply o in otherSupplies)
                        {
                            // Once a violation is recorded, the remaining items are skipped.
                            if (businessResult.HasViolations() == false && o != null)
                            {
                                #region QueryPart

                                try
                                {
                                    // The Description flag, or a sync call, rewrites the farm
                                    // group. Without it the row is only locked, so the base supply
                                    // update that follows still runs under the sync context.
                                    if (otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync || (otherSupplyFilter.InfoLevels & OtherSupplyInfoLevels.Description) == OtherSupplyInfoLevels.Description)
                                    {
                                        using (SqlCommand cmd = connect.CreateSqlCommand(updateQuery))
                                        {
                                            cmd.Parameters.Clear();
                                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", o.OtherSupplyDescription.FarmGroupId));
                                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", o.Id));
                                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                            SyncSqlQueryService.UseContextInQuery(this.SyncConcept, cmd);

                                            // Zero affected rows means no row with this id exists
                                            // in the caller's domain, and this is reported as a
                                            // blocking NotExistError on the item.
                                            if (cmd.ExecuteNonQuery() == 0)
                                            {
                                                businessResult.EntitiesRef[o].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Blocking, "Common.Message.ErrorEntityNotExist"); //Add Error
                                            }
                                        }
                                    }
                                    else
                                    {
                                        SyncSqlQueryService.LockRecordWithSyncContext(this.SyncConcept, "PV.OtherSupply", new List<TableKeyColumn>(){
                                                new TableKeyColumn(){Name = "SupplyId", Value = o.Id.ToString()}
                                            }, connect, businessResult);
                                    }
                                }
                                catch (SqlException exception)
                                {
                                    // The SQL error becomes violations on this item, and the loop
                                    // stops, so the transaction is later left uncommitted.
                                    new SqlDataExceptionHandlerOtherSupply().Analyze(exception, o, businessResult);
                                    break;
                                }

                                if (businessResult.HasViolations())
                                {
                                    break;
                                }
                                #endregion

                                // Only items whose own row was written or locked without error are
                                // passed on to the base supply update.
                                tmpSupplies.Add(o);
                            }
                        }

                        if (!businessResult.HasViolations())
                        {
                            if (otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync || otherSupplyFilter.InfoLevels != OtherSupplyInfoLevels.Nothing)
                            {
                                // The same info level to SupplyInfoLevels mapping as in
                                // LoadOtherSupplies selects which base supply parts UpdateSupplies
                                // writes.
                                if (otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync || (otherSupplyFilter.InfoLevels & OtherSupplyInfoLevels.Information) == OtherSupplyInfoLevels.Information)
                                {
                                    otherInfoLevels |= SupplyInfoLevels.MinMax;
                                }

                                if ((otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync) || ((otherSupplyFilter.InfoLevels & OtherSupplyInfoLevels.Toxicity) == OtherSupplyInfoLevels.Toxicity))
                                {
                                    otherInfoLevels |= SupplyInfoLevels.Toxicity;
                                }

                                if ((otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync) || ((otherSupplyFilter.InfoLevels & OtherSupplyInfoLevels.RiskPhrases) == OtherSupplyInfoLevels.RiskPhrases))
                                {
                                    otherInfoLevels |= SupplyInfoLevels.RiskPhrases;
                                }

                                if ((otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync) || ((otherSupplyFilter.InfoLevels & OtherSupplyInfoLevels.SafetyPhrases) == OtherSupplyInfoLevels.SafetyPhrases))
                                {
                                    otherInfoLevels |= SupplyInfoLevels.SafetyPhrases;
                                }

                                SupplyDalService supplyDalService = new SupplyDalService();
                                // The base update runs on the same connection and inside the same
                                // transaction scope, so a violation there also rolls back the farm
                                // group updates.
                                tempBusinessResult = supplyDalService.UpdateSupplies(tmpSupplies, otherInfoLevels, otherSupplyFilter.MergeLevel, connect);
                                businessResult.Merge(tempBusinessResult);
                            }
                        }
                    }

                    // Commits only if the rows and the base supplies were both updated without
                    // violations.
                    if (!businessResult.HasViolations())
                    {
                        transaction.Complete();
                    }
                }
            }

            #endregion

            return businessResult;
        }



        #endregion

        #region Delete methods

        /// <summary>
        /// Supprimer des autres fournitures en fonction des identifiants donnés
        /// </summary>
        /// <param name="otherSupplyIds">Les identifiants des autres fournitures à supprimer</param>
        public BusinessResult DeleteOtherSupplies(List<Guid> otherSupplyIds, OtherSupplyFilter otherSupplyFilter)
        {
            #region Check Params

            // Both arguments are required. The filter is used only for the sync null check.
            ParameterHelper.CheckNullParameter(otherSupplyIds, "otherSupplyIds");
            ParameterHelper.CheckNullParameter(otherSupplyFilter, "otherSupplyFilter");
            SyncSqlQueryService.CheckSyncNullParameter(otherSupplyFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            #endregion

            #region Init
            BusinessResult businessResult = new BusinessResult();
            BusinessResult tempBusinessResult;
            string deleteQueryOtherSupply = string.Empty;
            string updateQueryOtherSupply = String.Empty;

            // The requested ids are split into two lists: supplies still in use are hidden, and
            // unused ones are deleted.
            List<Guid> OtherSupplyToUpdate = new List<Guid>();
            List<Guid> OtherSupplyToDelete = new List<Guid>();

            OtherSupplyRuleService otherSupplyRuleService = new OtherSupplyRuleService();
            #endregion

            #region Delete

            // Only the first id is tested. An empty list gives FirstOrDefault a default Guid, and
            // in that case the method does nothing.
            if (!otherSupplyIds.FirstOrDefault().IsNullOrEmpty())
            {
                #region Query

                using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope())
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        foreach (Guid OtherSupplyId in otherSupplyIds)
                        {
                            OtherSupply obj = new OtherSupply();

                            obj.Id = OtherSupplyId;
                            // Each id is checked for use on the shared connection. UsingError
                            // sends it to the hide list, no violation sends it to the delete list,
                            // and any other violation returns at once without committing.
                            tempBusinessResult = otherSupplyRuleService.CheckOtherSupplyUsed(obj, connect);

                            if (tempBusinessResult.HasViolations(BusinessErrorKindsPV.EntityRef.UsingError))
                            {
                                OtherSupplyToUpdate.Add(OtherSupplyId);
                                // In-use supplies are reported as warnings only, so they do not
                                // stop the commit at the end.
                                businessResult.EntitiesRef[new OtherSupply() { Id = OtherSupplyId }].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Warning); //Add Error 
                            }

                            else if (tempBusinessResult.HasViolations() == false)
                            {
                                OtherSupplyToDelete.Add(OtherSupplyId);
                            }

                            else
                            {
                                businessResult.Merge(tempBusinessResult);
                                return businessResult;
                            }
                        }


                        #region cmd others to update
                        if (OtherSupplyToUpdate.Any())
                        {
                            // Every requested id is locked under the sync context, not only those
                            // being hidden. The first lock violation returns without committing.
                            foreach (Guid OtherSupplyId in otherSupplyIds)
                            {
                                BusinessResult tmpBusinessResult = new BusinessResult();
                                SyncSqlQueryService.LockRecordWithSyncContext(this.SyncConcept, "PV.OtherSupply", new List<TableKeyColumn>(){
                                        new TableKeyColumn(){Name = "SupplyId", Value = OtherSupplyId.ToString()}
                                    }, connect, tmpBusinessResult);

                                if (tmpBusinessResult.HasViolations())
                                {
                                    businessResult.Merge(tmpBusinessResult);
                                    return businessResult;
                                }
                            }

                            // In-use supplies are not deleted. Their PV.Supply rows are marked
                            // IsVisible = 0, which DisplayOnlyVisibleInList in LoadOtherSupplies
                            // filters out.
                            updateQueryOtherSupply = @" UPDATE PV.Supply 
                                                                        SET PV.Supply.IsVisible = 0
                                                                        WHERE PV.Supply.Id IN (SELECT Id FROM @OtherSupplyIds) 
                                                                        AND PV.Supply.DomainId = @DomainId;";

                            using (SqlCommand cmdSupplyToHide = connect.CreateSqlCommand(updateQueryOtherSupply))
                            {
                                cmdSupplyToHide.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmdSupplyToHide.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OtherSupplyIds", OtherSupplyToUpdate));
                                cmdSupplyToHide.ExecuteNonQuery();
                            }
                        }
                        #endregion


                        #region cmd to delete
                        if (OtherSupplyToDelete.Any())
                        {
                            // All unused ids are deleted in one statement, through a table
                            // parameter and limited to the caller's domain.
                            deleteQueryOtherSupply = @"   DELETE PV.OtherSupply 
                                                                FROM PV.OtherSupply 
                                                                WHERE PV.OtherSupply.SupplyId IN (SELECT Id FROM @OtherSupplyIds) 
                                                                AND PV.OtherSupply.DomainId = @DomainId;";

                            using (SqlCommand cmdOtherSupply = connect.CreateSqlCommand(deleteQueryOtherSupply))
                            {
                                cmdOtherSupply.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmdOtherSupply.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OtherSupplyIds", OtherSupplyToDelete));

                                SyncSqlQueryService.UseContextInQuery(this.SyncConcept, cmdOtherSupply);

                                cmdOtherSupply.ExecuteNonQuery();
                            }

                            // The PV.OtherSupply rows are removed first, and then the base
                            // supplies they reference through SupplyId are deleted on the same
                            // connection.
                            tempBusinessResult = DeleteSupplies(OtherSupplyToDelete, connect);
                            businessResult.Merge(tempBusinessResult);
                        }
                        #endregion

                        // Commits when every violation is a UsingError warning. For example, with
                        // ids [a, b], where a is in use and b is not, a is hidden, b is deleted,
                        // and the batch commits with one warning.
                        if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) == null || businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Any() == false)
                        {
                            transaction.Complete();
                        }
                    }
                    catch (SqlException exception)
                    {
                        // A SQL error is analyzed into the result. The transaction is not
                        // completed, so any hide or delete already run is rolled back.
                        new SqlDataExceptionHandlerOtherSupply().Analyze(exception, businessResult);
                    }
                }

                #endregion
            }
            #endregion

            return businessResult;
        }
        #endregion
    }
}
