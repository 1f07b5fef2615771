/*
 * Reads and writes specifications in SQL Server, together with their linked records: the
 * fertilisation ceiling, the active-substance restrictions, the consented farm groups and the
 * excluded crops. Each public method opens a DataAccessSession on the given connection, merges
 * every error into a BusinessResult, and calls Complete only while that result is still
 * successful. Nested helpers receive session.Connection, so a whole call works through one
 * session. The load path builds a query with SpecificationQueryBuilder, maps each row with
 * ReadSpecification, then fills the child data through LoadFertiCeilingsAndRestrictionsAndConsents
 * and LoadExcludedCrops. Writes store the specification row first and its children after it, while
 * Delete removes the children before the row. Every hand-written query is restricted to the
 * current DomainId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Lanlavik.Data.SqlClient;
using Lanlavik.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Fertilizing.FertiCeiling;
using Lanlavik.Rights;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Threshold;

using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Stateless static class. Each method receives a ConnectBase and passes session.Connection on
    /// to the helpers it calls, so any nested write or read works through the caller's session
    /// instead of its own.
    /// </summary>
    public static class SpecificationDalService
    {
        #region Add Update

        /// <summary>
        /// Inserts each specification row, then its fertilisation ceiling, its active-substance
        /// restrictions and, only when addConsentedFarmGroupIds is true, its consented farm groups.
        /// After the loop, one MergeExcludedCrops call stores the excluded crops for the whole
        /// collection. For an empty collection only MergeExcludedCrops runs, and it returns at once
        /// because no specification is listed.
        /// </summary>
        public static BusinessResult Add(SpecificationCollection specificationCollection, bool addConsentedFarmGroupIds, ConnectBase connect)
        {
            // Rejects a null collection before any session is opened, so no database work starts
            // on bad input.
            ParameterHelper.CheckNullParameter(specificationCollection, nameof(specificationCollection));

            BusinessResult result = new BusinessResult();

            // DomainId is not taken from the specification object. It is bound from the current
            // domain context, so every inserted row belongs to the caller's domain.
            const string query =
                " INSERT INTO PV.Specification (Id, Name, SpecificationParcelCreateMode, IsVisible, CompanyId, DomainId, SubscriptionId, SubscriptionCode) \r\n" +
                "                                VALUES (@Id, @Name, @SpecificationParcelCreateMode, @IsVisible, @CompanyId, @DomainId, @SubscriptionId, @SubscriptionCode) ; ";

            using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
            {
                // Taken once per call, so every consent row written by this batch carries the same
                // timestamp, whichever specification it belongs to.
                DateTime now = DateTime.UtcNow;

                // The loop does not stop when a child call fails. Later specifications are still
                // attempted, but the failed result keeps the session from being completed at the
                // end.
                foreach (Common.Parcels.Plot.Specification.Specification specification in specificationCollection)
                {
                    // A new command is created for each specification, so parameters are bound
                    // fresh and none carries over from the previous row.
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.SetParam("@Id", specification.Id);
                        command.SetParam("@Name", specification.Name);
                        // The enum is stored as its integer value, and ReadSpecification casts
                        // that integer back. The numeric values of SpecificationParcelCreateMode
                        // must therefore stay stable.
                        command.SetParam("@SpecificationParcelCreateMode", (int)specification.SpecificationParcelCreateMode);
                        command.SetParam("@IsVisible", specification.IsVisible);
                        command.SetParam("@CompanyId", specification.CompanyId);
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@SubscriptionId", specification.SubscriptionId);
                        command.SetParam("@SubscriptionCode", specification.SubscriptionCode);

                        // Attaches the Specification sync context to the command before it runs.
                        // Update and Delete do the same before touching PV.Specification.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept.Specification, command);

                        command.ExecuteNonQuery();
                    }

                    // AddFertiCeilings accepts only a collection, so the single ceiling is wrapped
                    // in a one-element FertiCeilingCollection.
                    if (specification.FertiCeiling != null)
                    {
                        PV.Common.Fertilizing.FertiCeiling.FertiCeilingCollection fertiCeilingCol = new PV.Common.Fertilizing.FertiCeiling.FertiCeilingCollection();
                        fertiCeilingCol.Add(specification.FertiCeiling);

                        result.Merge(FertiCeilingDalService.AddFertiCeilings(fertiCeilingCol, session.Connection));
                    }

                    // Restrictions are written only when the property is not null. A null property
                    // writes nothing for that specification.
                    if (specification.ActiveSubstanceRestrictions != null)
                    {
                        result.Merge(ActiveSubstanceRestrictionDalService.Add(specification.ActiveSubstanceRestrictions, session.Connection));
                    }

                    // Both conditions must hold. A specification with consent ids is still skipped
                    // when the caller passes addConsentedFarmGroupIds = false.
                    if (specification.ConsentedFarmGroupIds != null && addConsentedFarmGroupIds)
                    {
                        result.Merge(Lanlavik.PV.Core.Parcels.CollabPlatformDalService.AddMultipleFarmGroups(specification.Id, specification.ConsentedFarmGroupIds, now, session.Connection));
                    }
                }

                // Runs once for the whole collection after every row has been inserted.
                // Specifications whose ExcludedCrops is null are ignored inside
                // MergeExcludedCrops.
                result.Merge(MergeExcludedCrops(specificationCollection, session.Connection));

                // Completed only if the insert and every merged child result succeeded. Any
                // failure leaves the session uncompleted.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// The flags in specificationInfoLevel choose which parts are rewritten. Basic updates the
        /// row itself. FertiCeiling, ActiveSubstanceRestriction and PlatformConsent each delete the
        /// stored child rows for the specification and insert the current ones. A child property
        /// that is null leaves its stored rows untouched, even when its flag is set.
        /// </summary>
        public static BusinessResult Update(SpecificationCollection specificationCollection, SpecificationInfoLevel specificationInfoLevel, ConnectBase connect)
        {
            // Rejects a null collection before any session is opened.
            ParameterHelper.CheckNullParameter(specificationCollection, nameof(specificationCollection));

            BusinessResult result = new BusinessResult();
            const string specificationUpdateQuery =
                " UPDATE PV.Specification SET\r\n" +
                "                                    Name = @Name,\r\n" +
                "                                    SpecificationParcelCreateMode = @SpecificationParcelCreateMode,\r\n" +
                "                                    IsVisible = @IsVisible,\r\n" +
                "                                    CompanyId = @CompanyId,\r\n" +
                "                                    SubscriptionId = @SubscriptionId,\r\n" +
                "                                    SubscriptionCode = @SubscriptionCode,\r\n" +
                "                                    PlatformLinkingUTCDate = @PlatformLinkingUTCDate\r\n" +
                "                                WHERE Id = @Id\r\n" +
                "                                AND DomainId = @DomainId ; ";

            using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
            {
                // Returning inside the using block disposes the session without calling Complete,
                // so no update is attempted once the session reports a failure.
                if (!result.IsSuccess)
                {
                    return result;
                }

                // One timestamp is shared by every consent row this call writes.
                DateTime now = DateTime.UtcNow;
                foreach (Common.Parcels.Plot.Specification.Specification specification in specificationCollection)
                {
                    // HasFlag tests the single bit. Combined values such as Basic | FertiCeiling
                    // run several of the branches below for the same specification.
                    if (specificationInfoLevel.HasFlag(SpecificationInfoLevel.Basic))
                    {
                        using (DataAccessCommand command = session.CreateSqlCommand(specificationUpdateQuery))
                        {
                            command.SetParam("@Id", specification.Id);
                            command.SetParam("@Name", specification.Name);
                            command.SetParam("@SpecificationParcelCreateMode", (int)specification.SpecificationParcelCreateMode);
                            command.SetParam("@IsVisible", specification.IsVisible);
                            command.SetParam("@CompanyId", specification.CompanyId);
                            command.SetParam("@SubscriptionId", specification.SubscriptionId);
                            command.SetParam("@SubscriptionCode", specification.SubscriptionCode);
                            // The WHERE clause matches both Id and the current DomainId, so an Id
                            // belonging to another domain updates zero rows without raising an
                            // error.
                            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            // PlatformLinkingUTCDate is written only by this UPDATE. The INSERT in
                            // Add does not set it.
                            command.SetParam("@PlatformLinkingUTCDate", specification.PlatformLinkingUTCDate);

                            SyncSqlQueryService.UseContextInQuery(SyncConcept.Specification, command);

                            command.ExecuteNonQuery();
                        }
                    }

                    // The stored ceiling is replaced in two steps: every ceiling for this
                    // specification Id is deleted, then the one on the object is added. The result
                    // holds exactly the in-memory ceiling.
                    if (specification.FertiCeiling != null && specificationInfoLevel.HasFlag(SpecificationInfoLevel.FertiCeiling))
                    {
                        // Delete
                        result.Merge(FertiCeilingDalService.DeleteFertiCeilingsFromSpecificationIds(new HashSet<Guid>() { specification.Id }, session.Connection));

                        // Add
                        PV.Common.Fertilizing.FertiCeiling.FertiCeilingCollection fertiCeilingCol = new PV.Common.Fertilizing.FertiCeiling.FertiCeilingCollection();
                        // The ceiling is wrapped in a collection because AddFertiCeilings takes
                        // one.
                        fertiCeilingCol.Add(specification.FertiCeiling);

                        result.Merge(FertiCeilingDalService.AddFertiCeilings(fertiCeilingCol, session.Connection));
                    }

                    // Same delete-then-add pattern for the restrictions, keyed on this
                    // specification's Id. An empty but non-null collection leaves the
                    // specification with no restrictions.
                    if (specification.ActiveSubstanceRestrictions != null && specificationInfoLevel.HasFlag(SpecificationInfoLevel.ActiveSubstanceRestriction))
                    {
                        // Delete
                        result.Merge(ActiveSubstanceRestrictionDalService.DeleteFromSpecificationIds(new HashSet<Guid> { specification.Id }, session.Connection));

                        // Add
                        result.Merge(ActiveSubstanceRestrictionDalService.Add(specification.ActiveSubstanceRestrictions, session.Connection));
                    }

                    // The consents are rebuilt the same way. All farm-group links for the
                    // specification are removed, then the current ids are added with the shared
                    // timestamp.
                    if (specification.ConsentedFarmGroupIds != null && specificationInfoLevel.HasFlag(SpecificationInfoLevel.PlatformConsent))
                    {
                        // Delete
                        result.Merge(Lanlavik.PV.Core.Parcels.CollabPlatformDalService.DeleteFromSpecificationIds(new HashSet<Guid>() { specification.Id }, session.Connection));

                        // Add
                        result.Merge(Lanlavik.PV.Core.Parcels.CollabPlatformDalService.AddMultipleFarmGroups(specification.Id, specification.ConsentedFarmGroupIds, now, session.Connection));
                    }

                    // MergeExcludedCrops is given the whole collection, not only this
                    // specification. Each run therefore synchronises every specification in the
                    // collection whose ExcludedCrops list is non-null.
                    if (specification.ExcludedCrops != null && specificationInfoLevel.HasFlag(SpecificationInfoLevel.ExcludedCrops))
                    {
                        result.Merge(MergeExcludedCrops(specificationCollection, session.Connection));
                    }

                    // When some flags are set but Basic is not, the row itself is not written. The
                    // record is instead passed to LockRecordWithSyncContext under the
                    // Specification sync concept. With Basic set, the UPDATE already ran with the
                    // sync context. With None, neither happens.
                    if (specificationInfoLevel != SpecificationInfoLevel.None && !specificationInfoLevel.HasFlag(SpecificationInfoLevel.Basic))
                    {
                        // The key column is "Id", and the Guid is passed as a string, matching the
                        // primary key of PV.Specification.
                        List<TableKeyColumn> keys = new List<TableKeyColumn>
                        {
                            new TableKeyColumn() { Name = "Id", Value = specification.Id.ToString() }
                        };

                        result.Merge(SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept.Specification, "PV.Specification", keys, session.Connection));
                    }
                }

                // Completed only when every statement and every child call for every specification
                // succeeded.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Sets IsVisible for many specifications in one set-based UPDATE. The ids travel as a
        /// table-valued parameter, and rows outside the current domain are not touched. An empty
        /// set updates nothing.
        /// </summary>
        public static BusinessResult UpdateIsVisible(HashSet<Guid> specificationIds, bool isVisible, ConnectBase connect)
        {
            // Rejects a null id set before any SQL is prepared.
            ParameterHelper.CheckNullParameter(specificationIds, nameof(specificationIds));

            BusinessResult result = new BusinessResult();
            const string query =
                " UPDATE PV.Specification SET\r\n" +
                "                                IsVisible = @IsVisible\r\n" +
                "                                WHERE DomainId = @DomainId \r\n" +
                "                                AND Id IN (SELECT Id From @Ids) ; ";

            using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // Builds the table-valued parameter that the query reads with SELECT Id From
                    // @Ids.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", specificationIds));

                    // The flag is sent as 1 or 0. The readers decode this column as a short:
                    // ReadSpecification through GetShortAsBoolFromDataReader, and LoadForLookup by
                    // comparing it to 1.
                    command.SetParam("@IsVisible", isVisible ? 1 : 0);
                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        #endregion

        #region Delete

        /// <summary>
        /// Deletes specifications and everything hanging off them. Ceilings go first, then
        /// restrictions, consents and excluded crops if that succeeded, and the PV.Specification
        /// rows last, only if every child deletion succeeded. Children are always removed before
        /// the parent rows.
        /// </summary>
        public static BusinessResult Delete(HashSet<Guid> specificationIds, ConnectBase connect)
        {
            // The parameter name reported on failure is "specification", not the actual argument
            // name.
            ParameterHelper.CheckNullParameter(specificationIds, "specification");

            BusinessResult result = new BusinessResult();
            const string query = "DELETE PV.Specification WHERE DomainId = @DomainId AND Id IN (SELECT Id FROM @Ids); ";

            using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
            {
                // Ceiling deletion is a gate. If it fails, none of the other child tables and no
                // specification row are touched.
                result.Merge(FertiCeilingDalService.DeleteFertiCeilingsFromSpecificationIds(specificationIds, session.Connection));

                if (result.IsSuccess)
                {
                    result.Merge(ActiveSubstanceRestrictionDalService.DeleteFromSpecificationIds(specificationIds, session.Connection));
                    result.Merge(Lanlavik.PV.Core.Parcels.CollabPlatformDalService.DeleteFromSpecificationIds(specificationIds, session.Connection));
                    // Removes the excluded-crop links through this session's connection. It runs
                    // in the same batch as the other child deletions.
                    result.Merge(DeleteExcludedCrop(specificationIds, session.Connection));
                }

                // The parent rows are deleted only when all four child deletions reported success.
                if (result.IsSuccess)
                {
                    // Delete Specification
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", specificationIds));
                        // The sync context is attached so the row deletion is recorded under the
                        // Specification concept, just as Add and Update do for their writes.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept.Specification, command);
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
        /// Deletes every PV.Specification_ExcludedCrop row whose SpecificationId is in the set,
        /// limited to the current domain. SqlQueryService.ExecuteNonQuery reports any error into
        /// the returned result instead of throwing here.
        /// </summary>
        private static BusinessResult DeleteExcludedCrop(HashSet<Guid> specificationIds, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();
            const string query = "DELETE PV.Specification_ExcludedCrop WHERE DomainId = @DomainId AND SpecificationId IN (SELECT Id FROM @Ids); ";
            SqlQueryService.ExecuteNonQuery(query, connect, result, SqlQueryService.CreateDomainIdParameter(), SqlQueryService.CreateGuidTableParameter("@Ids", specificationIds));
            return result;
        }

        /// <summary>
        /// Deletes every specification that belongs to any of the given companies. It first loads
        /// their ids, then calls Delete with the same session connection. When no specification
        /// matches, nothing is deleted and the session is still completed.
        /// </summary>
        public static BusinessResult DeleteFromCompanyIds(IEnumerable<Guid> companyIds, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
            {
                // The id lookup runs on this session's connection, so the lookup and the deletion
                // work through the same session.
                BusinessResult<List<Guid>> specificationIds = LoadIdsFromCompanyIds(companyIds, session.Connection);

                result.Merge(specificationIds);
                // IsSuccess is checked first, so Value.Count is read only after a successful load.
                // A count of zero skips Delete altogether.
                if (result.IsSuccess && specificationIds.Value.Count > 0)
                {
                    // Converted to a HashSet because Delete takes one. Any repeated id from the
                    // query collapses to one entry.
                    result.Merge(Delete(new HashSet<Guid>(specificationIds.Value), session.Connection));
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the ids of the specifications whose CompanyId is among companyIds. The query
        /// builder selects only the Id column. companyIds is enumerated once into a List, so a null
        /// argument fails in the List constructor.
        /// </summary>
        public static BusinessResult<List<Guid>> LoadIdsFromCompanyIds(IEnumerable<Guid> companyIds, ConnectBase connect)
        {
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();
            using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
            {
                SpecificationQueryBuilder qb = new SpecificationQueryBuilder();
                // Only the Id field is requested, so the reader below can read column 0 as the
                // Guid.
                qb.Fields.Set("PV.Specification.Id");

                qb.CompanyIds = new List<Guid>(companyIds);
                // Specifications without a company are excluded. Only ids matched through
                // CompanyIds are returned.
                qb.LoadSpecificationWithNoCompany = false;

                // Build must run after all builder properties are set and before Query or
                // CopyParams are used.
                qb.Build();

                using (DataAccessCommand command = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(command.Parameters);
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // Value is created before the first Read, so a query with no rows returns
                        // an empty list, not null.
                        result.Value = new List<Guid>();

                        while (dataReader.Read())
                        {
                            // Column 0 is the Id, because it is the only field set on the builder.
                            result.Value.Add(dataReader.GetGuid(0));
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

        #endregion

        #region Load

        /// <summary>
        /// Loads one page of specifications for synchronisation. The SyncAction picks the column
        /// set: a DELETION reads only ids and skips every child table. Any other action reads full
        /// rows plus their ceilings, restrictions, consents and excluded crops. After a successful
        /// load, the last entity id is saved for the next page.
        /// </summary>
        public static BusinessResult<SpecificationCollection> LoadSync(SpecificationFilter filter, SpecificationInfoLevel specificationInfoLevel, ConnectBase connect)
        {
            BusinessResult<SpecificationCollection> result = new BusinessResult<SpecificationCollection>();
            // Read once and used twice, to size the page in CompleteQuery and when saving the last
            // entity id. Both uses must see the same threshold.
            int dynamicThreshold = ThresholdService.GetDynamicThreshold();

            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            // The builder is chosen by the action, and Build is called here because GetLoadSyncQB
            // does not build.
            SpecificationQueryBuilder theQueryBuilder = GetLoadSyncQB(filter, syncAction);
            theQueryBuilder.Build();

            using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(theQueryBuilder.Query))
                {
                    theQueryBuilder.CopyParams(command.Parameters);
                    // Completes the command with the table name, its Id key column and the
                    // threshold. These are the same key and threshold that SaveLastEntityId uses
                    // afterwards.
                    SqlQueryService.CompleteQuery(command, "PV.Specification", "Id", dynamicThreshold);

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        result.Value = new SpecificationCollection();

                        while (dataReader.Read())
                        {
                            Common.Parcels.Plot.Specification.Specification specification;

                            // A DELETION query selects only the Id, so ReadSpecification, which
                            // reads Name, CompanyId and the other columns, cannot be used for it.
                            if (syncAction != SyncAction.DELETION)
                            {
                                specification = ReadSpecification(specificationInfoLevel, dataReader);
                            }
                            else
                            {
                                // A bare Specification carrying only its Id is enough for a
                                // deletion entry.
                                specification = new Common.Parcels.Plot.Specification.Specification();
                                // GetEntityId reads the Id column through the sync service, not
                                // through the usual GetGuidFromDataReader helper.
                                specification.Id = SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id");
                            }

                            result.Value.Add(specification);
                        }
                    }
                }

                // Child data is loaded only for non-deletion actions. Deleted entities have no
                // rows left to join.
                if (syncAction != SyncAction.DELETION)
                {
                    // Runs on this session's connection, after the reader above has been disposed.
                    result.Merge(LoadFertiCeilingsAndRestrictionsAndConsents(result.Value, specificationInfoLevel, session.Connection));
                    result.Merge(LoadExcludedCrops(result.Value, session.Connection));
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            // This runs after the session closes, and only when the load succeeded. It records the
            // highest Id of whatever was read so paging can continue.
            if (result.IsSuccess)
            {
                SyncSqlQueryService.SaveLastEntityId(result.Value, item => item.Id, dynamicThreshold);
            }

            return result;
        }

        /// <summary>
        /// Prepares the sync query without building it. A non-deletion action uses the full field
        /// list from SetQBFields, a deletion uses only PV.Specification.Id. SetFilterSync then
        /// applies the sync filter.
        /// </summary>
        private static SpecificationQueryBuilder GetLoadSyncQB(SpecificationFilter filter, SyncAction syncAction)
        {
            SpecificationQueryBuilder qb = new SpecificationQueryBuilder();

            if (syncAction != SyncAction.DELETION)
            {
                SetQBFields(qb);
            }
            else
            {
                qb.Fields.Set("PV.Specification.Id");
            }

            qb.SetFilterSync(filter);
            // Sets the parameter prefix to "@", matching the SqlClient parameter naming the
            // command expects.
            qb.KeywordsPrefix = "@";

            return qb;
        }

        /// <summary>
        /// Charge une ou plusieurs spécifications en fonction du filtre.
        /// </summary>
        /// <param name="filter"> Info pour filtrer la récupération des spécifications (cf <see cref="SpecificationFilter"/>). </param>
        /// <param name="specificationInfoLevel"> Les informations supplémentaires à rechercher dans les tables liées aux spécifications. </param>
        public static BusinessResult<SpecificationCollection> Load(SpecificationFilter filter, SpecificationInfoLevel specificationInfoLevel, ConnectBase connect)
        {
            // The filter is mandatory. When it loads by ids, the id list must also be present, or
            // the call fails before any query is built.
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            if (filter.LoadingLevel == LoadingLevel.FromIds)
            {
                ParameterHelper.CheckNullParameter(filter.Ids, "filter.Ids");
            }

            BusinessResult<SpecificationCollection> result = new BusinessResult<SpecificationCollection>();

            // GetLoadQB applies the full field list and the filter. Build is then called again on
            // the returned builder before Query is used.
            SpecificationQueryBuilder qb = GetLoadQB(filter);
            qb.Build();

            using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(command.Parameters);
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        result.Value = new SpecificationCollection();

                        while (dataReader.Read())
                        {
                            // Every row is mapped with the same info level that later decides
                            // which child data is loaded.
                            Common.Parcels.Plot.Specification.Specification specification = ReadSpecification(specificationInfoLevel, dataReader);

                            result.Value.Add(specification);
                        }
                    }
                }

                // Load des FertiCeilings et Restrictions pour les spécifications remontées
                if (!result.IsSuccess)
                {
                    // Returning inside the using block leaves the session uncompleted, and no
                    // child data is loaded for a failed row query.
                    return result;
                }
                // The ceilings, restrictions and consents are filled first, then the excluded
                // crops. Both calls mutate the specifications already in result.Value.
                result.Merge(LoadFertiCeilingsAndRestrictionsAndConsents(result.Value, specificationInfoLevel, session.Connection));
                result.Merge(LoadExcludedCrops(result.Value, session.Connection));

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Charge le plafond de fertilisation et l'encadrement matières actives des spécifications possédant un plafond de fertilisation.
        /// </summary>
        /// <param name="specifications">Collection de spécification au sein de laquelle les plafonds seront chargés</param>
        /// <param name="infoLevel">Niveau d'information pour charger le plafond de fertilisation.</param>
        /// <param name="connect">Informations de connexion à la base de données.</param>
        /// <returns>Le résultat des opérations effectuées au coura l'exécution de la méthode</returns>
        private static BusinessResult LoadFertiCeilingsAndRestrictionsAndConsents(SpecificationCollection specifications, SpecificationInfoLevel infoLevel, ConnectBase connect)
        {
            // Fills in the child data for specifications that are already loaded. A single batched
            // query fetches every ceiling whose placeholder Id was set by ReadSpecification. A
            // loop then swaps each placeholder for the full ceiling, loads restrictions per
            // specification when the flag is set, and loads consents for every specification.
            // Example: three specifications with ActiveSubstanceRestriction set need one ceiling
            // query, three restriction queries and three consent queries.
            BusinessResult result = new BusinessResult();

            // REcuperer tous les plafnods appartenenat aux specifications
            List<Guid> fertiCeilingIds = specifications.Where(item => item.FertiCeiling != null)
                                                        .Select(item => item.FertiCeiling.Id)
                                                        .ToList();

            FertiCeilingFilter filter = new FertiCeilingFilter()
            {
                FertiCeilingIds = fertiCeilingIds
            };

            // The ceilings are loaded by id with FertiCeilingInfoLevel.All, so the objects swapped
            // in are fully populated.
            BusinessResult<FertiCeilingCollection> lookfertiCeiling = FertiCeilingDalService.LoadFertiCeilings(LoadingLevel.FromIds, filter, FertiCeilingInfoLevel.All, connect);
            result.Merge(lookfertiCeiling);

            // When the batched ceiling load fails, no per-specification restrictions or consents
            // are loaded.
            if (result.IsSuccess)
            {
                foreach (Common.Parcels.Plot.Specification.Specification specification in specifications)
                {
                    // The placeholder is replaced only if it has a non-empty Id and the caller
                    // asked for FertiCeiling.
                    if (specification.FertiCeiling != null && !GuidHelper.IsNullOrEmpty(specification.FertiCeiling.Id) && infoLevel.HasFlag(SpecificationInfoLevel.FertiCeiling))
                    {
                        // First requires the batched load to contain this Id. It throws
                        // InvalidOperationException when no loaded ceiling matches.
                        specification.FertiCeiling = lookfertiCeiling.Value.First(item => item.Id == specification.FertiCeiling.Id);
                    }

                    // Stops as soon as any earlier merge failed, so the remaining specifications
                    // get no more queries.
                    if (!result.IsSuccess)
                    {
                        return result;
                    }

                    // Recuperer les ActiveSubstanceRestrictions = Encadrements matieres actives
                    if (infoLevel.HasFlag(SpecificationInfoLevel.ActiveSubstanceRestriction))
                    {
                        // One query per specification, filtered by that specification's Id.
                        BusinessResult<ActiveSubstanceRestrictionCollection> lookupActiveSubstanceRestrictions = ActiveSubstanceRestrictionDalService.Load(new ActiveSubstanceRestrictionFilter()
                        {
                            SpecificationId = specification.Id,
                            LoadingLevel = LoadingLevel.FromSpecificationId
                        }, connect);

                        result.Merge(lookupActiveSubstanceRestrictions);
                        // Assigned from the result whether or not this particular load succeeded.
                        specification.ActiveSubstanceRestrictions = lookupActiveSubstanceRestrictions.Value;
                    }

                    // Recuperer les consentements
                    BusinessResult<List<Guid>> consent = CollabPlatformDalService.LoadFromSpecification(specification.Id, connect);
                    result.Merge(consent);
                    specification.ConsentedFarmGroupIds = consent.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Charge les cultures exclues pour les spécifications passées en paramètre.
        /// </summary>
        /// <param name="specifications">Collection de spécification.</param>
        /// <param name="connect">Informations de connexion à la base de donnée.</param>
        /// <returns>Le résultat des opérations effectuées au cours l'exécution de la méthode.</returns>
        private static BusinessResult LoadExcludedCrops(SpecificationCollection specifications, ConnectBase connect)
        {
            // Loads every excluded-crop link for the given specifications in one query and appends
            // each row to the ExcludedCrops list of its owner. The lists must already exist, as
            // ReadSpecification makes them. Rows are only appended, so calling this twice on the
            // same objects would add each crop twice.
            BusinessResult result = new BusinessResult();
            const string query =
                "SELECT SE.SpecificationId, SE.CropId " +
                "FROM PV.Specification_ExcludedCrop SE " +
                "WHERE SE.SpecificationId IN (SELECT Id FROM @SpecificationIds) AND SE.DomainId = @DomainId";

            // The dictionary both maps rows to their owners and supplies the id set for the query.
            // ToDictionary throws ArgumentException if two specifications share an Id.
            Dictionary<Guid, Common.Parcels.Plot.Specification.Specification> mapping = specifications.ToDictionary(item => item.Id);

            using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // The fresh command's parameter collection is cleared before the two
                    // parameters are added.
                    command.Parameters.Clear();
                    // The table parameter name is given without "@" here, while the other calls in
                    // this class include it.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("SpecificationIds", mapping.Keys));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // il doit en theorie ne pas y avoir besoin d'un TryAdd car il n'y a pas d'appel de la méthode deux fois.
                            Guid specificationId = SqlQueryService.GetGuidFromDataReader(dataReader, "SpecificationId");
                            Guid cropId = SqlQueryService.GetGuidFromDataReader(dataReader, "CropId");
                            // The lookup cannot miss, because the query filters on exactly
                            // mapping.Keys. Each excluded crop is created with only its crop Id
                            // set.
                            mapping[specificationId].ExcludedCrops.Add(new ExcludedCrop() { Id = cropId });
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
        /// Effectue l'opération de MERGE pour mettre à jour les cultures exclues d'une ou plusieurs spécifications passées en paramètre.
        /// </summary>
        /// <param name="specifications">Collection de spécification.</param>
        /// <param name="connect">Informations de connexion à la base de donnée.</param>
        /// <returns>Le résultat des opérations effectuées au cours l'exécution de la méthode.</returns>
        private static BusinessResult MergeExcludedCrops(IReadOnlyCollection<Common.Parcels.Plot.Specification.Specification> specifications, ConnectBase connect)
        {
            // Makes the stored excluded crops of each listed specification equal its in-memory
            // list, using two statements. The MERGE inserts pairs that are missing, and the DELETE
            // removes stored pairs that are no longer in the list. Example: stored {A,B} with list
            // {B,C} becomes {B,C}: C is inserted and A is deleted. A specification with an empty
            // non-null list loses all its rows. One with a null list is left out of
            // @SpecificationIds and keeps its rows.
            BusinessResult result = new BusinessResult();
            const string query = @"
MERGE INTO PV.Specification_ExcludedCrop AS DEST
USING (
    SELECT Value1 AS SpecificationId, Value2 AS CropId, @DomainId AS DomainId FROM @ExcludedCrops
) AS SRC
ON (DEST.SpecificationId = SRC.SpecificationId AND DEST.DomainId = SRC.DomainId AND DEST.CropId = SRC.CropId)  
WHEN NOT MATCHED THEN
    INSERT (SpecificationId, CropId, DomainId) VALUES (SRC.SpecificationId, SRC.CropId, SRC.DomainId);

DELETE DEST FROM PV.Specification_ExcludedCrop DEST
LEFT OUTER JOIN (
    SELECT Value1 AS SpecificationId, Value2 AS CropId, @DomainId AS DomainId FROM @ExcludedCrops
) SRC
    ON DEST.SpecificationId = SRC.SpecificationId AND DEST.DomainId = SRC.DomainId AND DEST.CropId = SRC.CropId
WHERE DEST.SpecificationId IN (SELECT Id FROM @SpecificationIds) AND SRC.SpecificationId IS NULL AND DEST.DomainId = @DomainId;
";

            // Each tuple is (SpecificationId, CropId). The query reads Value1 as SpecificationId
            // and Value2 as CropId, so this order must not change.
            List<Tuple<Guid, Guid>> excludedCrops = new List<Tuple<Guid, Guid>>();
            List<Guid> specificationIds = new List<Guid>();

            foreach (Common.Parcels.Plot.Specification.Specification specification in specifications)
            {
                if (specification.ExcludedCrops != null)
                {
                    // The id is listed even when the list is empty. That is what lets the DELETE
                    // clear every stored crop for such a specification.
                    specificationIds.Add(specification.Id);
                    foreach (ExcludedCrop excludedCrop in specification.ExcludedCrops)
                    {
                        excludedCrops.Add(Tuple.Create(specification.Id, excludedCrop.Id));
                    }
                }
            }

            // No specification had a non-null list, so no SQL runs and the result stays
            // successful.
            if (specificationIds.Count == 0)
            {
                return result;
            }

            // Three parameters: the domain, the ids that scope the DELETE, and the pair list that
            // feeds both the MERGE source and the anti-join.
            SqlQueryService.ExecuteNonQuery(query, connect, result, SqlQueryService.CreateDomainIdParameter("@DomainId"), SqlQueryService.CreateGuidTableParameter("@SpecificationIds", specificationIds), SqlQueryService.CreateNListParameter("@ExcludedCrops", excludedCrops));
            return result;
        }

        /// <summary>
        /// The full field list for full loads. The ceiling Id is aliased FertiCeilingId, and
        /// ReadSpecification reads every column by these names, so a name change here must be
        /// mirrored there.
        /// </summary>
        private static void SetQBFields(SpecificationQueryBuilder qb)
        {
            qb.Fields.Set("PV.Specification.Id", "PV.Specification.Name", "PV.Specification.SpecificationParcelCreateMode", "PV.Specification.IsVisible", "PV.Specification.CompanyId", "PV.Specification.SubscriptionId", "PV.Specification.SubscriptionCode", "PV.FertiCeiling.Id as FertiCeilingId", "PV.Specification.PlatformLinkingUTCDate as PlatformLinkingUTCDate");
        }

        /// <summary>
        /// Builds a builder with the full field list and the caller's filter. It is shared by Load
        /// only.
        /// </summary>
        private static SpecificationQueryBuilder GetLoadQB(SpecificationFilter filter)
        {
            SpecificationQueryBuilder qb = new SpecificationQueryBuilder();
            SetQBFields(qb);

            qb.SetFilter(filter);
            qb.Build();

            return qb;
        }

        /// <summary>
        /// Lecture d'une spécification à partir d'une DataAccessReaderResult.
        /// </summary>
        /// <param name="specificationInfoLevel"> Les informations supplémentaires à rechercher dans les tables liées aux spécifications. </param>
        /// <param name="dataReader"> Résultat de la requête en cours  </param>
        /// <returns> Une spécification remplit avec les informations liées à l'<paramref name="specificationInfoLevel"/>. </returns>
        private static Common.Parcels.Plot.Specification.Specification ReadSpecification(SpecificationInfoLevel specificationInfoLevel, DataAccessReaderResult dataReader)
        {
            // CompanyId is read first, so it can be assigned only when non-empty. An empty value
            // leaves the default that a new Specification carries.
            Guid companyId = SqlQueryService.GetGuidFromDataReader(dataReader, "CompanyId");

            Common.Parcels.Plot.Specification.Specification specification = new Common.Parcels.Plot.Specification.Specification();
            specification.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
            specification.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
            if (!GuidHelper.IsNullOrEmpty(companyId))
            {
                specification.CompanyId = companyId;  // On evite de surcharger CompanyId si le client n'est pas rempli
            }
            // IsVisible is stored as a short and converted to a bool by the helper.
            // UpdateIsVisible writes 1 or 0 into it.
            specification.IsVisible = SqlQueryService.GetShortAsBoolFromDataReader(dataReader, "IsVisible");
            // The integer is cast straight to the enum, with no range check.
            specification.SpecificationParcelCreateMode = (SpecificationParcelCreateMode)SqlQueryService.GetInt32FromDataReader(dataReader, "SpecificationParcelCreateMode");

            // SubscriptionId is read as nullable. SubscriptionCode is a plain string, the column
            // that IsSpecificationSubscribed tests for NULL.
            specification.SubscriptionId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "SubscriptionId");
            specification.SubscriptionCode = SqlQueryService.GetStringFromDataReader(dataReader, "SubscriptionCode");
            specification.PlatformLinkingUTCDate = SqlQueryService.GetDateFromDataReader(dataReader, "PlatformLinkingUTCDate", DateTimeKind.Unspecified);

            // The placeholder is created only when the row has a ceiling Id and the caller asked
            // for FertiCeiling. LoadFertiCeilingsAndRestrictionsAndConsents later replaces it with
            // the full object.
            if (!GuidHelper.IsNullOrEmpty(SqlQueryService.GetGuidFromDataReader(dataReader, "FertiCeilingId")) && specificationInfoLevel.HasFlag(SpecificationInfoLevel.FertiCeiling))
            {
                // Car un plafond peut ne pas être créé car la spécfication peut ne pas en posséder, mais l'on souhaite tout de meme remplir l'Id pour pouvoir le créer par la suite.
                specification.FertiCeiling = new PV.Common.Fertilizing.FertiCeiling.FertiCeiling();
                specification.FertiCeiling.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "FertiCeilingId");
            }

            // Always an empty list, never null. LoadExcludedCrops appends to it without a null
            // check, and a later MergeExcludedCrops treats the specification as one to
            // synchronise.
            specification.ExcludedCrops = new List<ExcludedCrop>();

            return specification;
        }

        #endregion

        #region Check

        /// <summary>
        /// Cette méthode permet de filtrer les ids de spécifications passées en pramètre uniquement si les spécificationss sont utilisées sur des parcelles
        /// </summary>
        /// <param name="specificationIds"> liste d'ids de spécifications </param>
        /// <param name="connect"> connection à la BDD </param>
        public static BusinessResult<HashSet<Guid>> GetSpecificationUsed(IReadOnlyCollection<Guid> specificationIds, ConnectBase connect)
        {
            // Returns the subset of the given ids that are referenced by a plot or a farm.
            // Example: from {S1,S2,S3}, where S1 is on a plot and S2 is on both a farm and a plot,
            // it returns {S1,S2}. UNION removes the duplicate S2, and the HashSet keeps each id
            // once.
            ParameterHelper.CheckNullParameter(specificationIds, nameof(specificationIds));

            BusinessResult<HashSet<Guid>> result = new BusinessResult<HashSet<Guid>>();

            // An empty input returns an empty set at once, with no database round-trip.
            if (specificationIds.Count == 0)
            {
                result.Value = new HashSet<Guid>();
                return result;
            }

            const string query = @"
SELECT SpecificationId
FROM PV.Specification_Plot
WHERE DomainId = @DomainId
    AND SpecificationId IN (SELECT Id FROM @SpecificationIds)
UNION 
SELECT SpecificationId
FROM PV.Specification_Farm
WHERE DomainId = @DomainId
    AND SpecificationId IN (SELECT Id FROM @SpecificationIds)
";

            // The generic helper reads the SpecificationId column of every row. Errors are
            // recorded in result, not thrown.
            List<Guid> specifications = SqlQueryService.ExecuteReader<Guid>(query, "SpecificationId", connect, result,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateGuidTableParameter("@SpecificationIds", specificationIds));

            result.Value = new HashSet<Guid>(specifications);
            return result;
        }

        /// <summary>
        /// Cette méthode permet de filtrer les specifications qui n'ont pas de companyId
        /// </summary>
        /// <param name="specificationIds"> liste d'ids de spécifications </param>
        /// <param name="connect"> connection à la BDD </param>
        public static BusinessResult<List<Guid>> GetSpecificationWithoutCompanyId(List<Guid> specificationIds, ConnectBase connect)
        {
            // Returns the ids from the list whose stored CompanyId is NULL in the current domain.
            // Ids that do not exist there are simply absent from the output.
            ParameterHelper.CheckNullParameter(specificationIds, nameof(specificationIds));

            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();
            // Value is set before the session opens, so a failure or a query with no rows still
            // returns an empty list.
            result.Value = new List<Guid>();

            const string query =
                    " SELECT \r\n" +
                    "                                    PV.Specification.Id\r\n" +
                    "                                FROM PV.Specification\r\n" +
                    "                                WHERE \r\n" +
                    "                                    PV.Specification.DomainId = @DomainId\r\n" +
                    "                                    AND PV.Specification.CompanyId IS NULL\r\n" +
                    "                                    AND PV.Specification.Id IN (SELECT Id FROM @SpecificationIds) ;";

            using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SpecificationIds", specificationIds));

                    using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            result.Value.Add(dataAccessReaderResult.GetGuidValue("Id"));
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
        /// Cette méthode permet de filtrer les specifications qui ont un nom déja existant
        /// </summary>
        /// <param name="specifications"> liste de spécifications </param>
        /// <param name="connect"> connection à la BDD </param>
        public static BusinessResult<SpecificationCollection> GetSpecificationSameName(SpecificationCollection specifications, ConnectBase connect)
        {
            // Returns the specifications whose name is already used by a different specification
            // in the current domain. One scalar query runs per specification. Excluding the
            // specification's own Id lets a specification being updated keep its current name.
            // Names are compared only with stored rows, not with other unsaved items in the same
            // collection.
            ParameterHelper.CheckNullParameter(specifications, nameof(specifications));

            BusinessResult<SpecificationCollection> result = new BusinessResult<SpecificationCollection>();
            result.Value = new SpecificationCollection();

            // Yields 0 when another row with the same name and a different Id exists, and 1
            // otherwise. Example: X named N while stored Y is also named N returns 0, so X is
            // reported.
            const string query =
                    " IF EXISTS (     SELECT 1\r\n" +
                    "                                                FROM PV.Specification\r\n" +
                    "                                                WHERE PV.Specification.Name = @Name\r\n" +
                    "                                                AND PV.Specification.Id <> @Id \r\n" +
                    "                                                AND PV.Specification.DomainId = @DomainId)\r\n" +
                    "                                    SELECT 0\r\n" +
                    "                                ELSE\r\n" +
                    "                                    SELECT 1; ";

            using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
            {
                foreach (Common.Parcels.Plot.Specification.Specification specification in specifications)
                {
                    // Each specification gets its own command with its own Id and Name bindings.
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@Id", specification.Id);
                        command.SetParam("@Name", specification.Name);

                        // On regarde le resultat la requete
                        if (command.ExecuteScalar().CommandResultAsInt == 0)   // Si True alors il y a une spécification deja enregistré avec le nom
                        {
                            result.Value.Add(specification);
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

        #endregion

        #region Lookup

        /// <summary>
        /// Returns lightweight lookup entries for specifications matching the given ids, farms and
        /// name. HasFertiCeiling is true when the left-joined ceiling Id is present.
        /// </summary>
        public static BusinessResult<List<LookupSpecification>> LoadAllSpecificationsPlotForLookup(List<Guid> idsToLoad, List<Guid> farmIds, string name, ConnectBase connect)
        {
            BusinessResult<List<LookupSpecification>> result = new BusinessResult<List<LookupSpecification>>();

            using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
            {
                SpecificationQueryBuilder qb = new SpecificationQueryBuilder();
                qb.Fields.IsTableUsed("PV.FertiCeiling");
                // Only the four columns the loop reads are requested. The ceiling Id is aliased
                // FertiCeilingId for the null test.
                qb.Fields.Set("PV.Specification.Id", "PV.Specification.Name", "PV.Specification.IsVisible", "PV.FertiCeiling.Id AS FertiCeilingId");

                qb.FarmIds = farmIds;
                qb.SpecificationIds = idsToLoad;
                qb.Name = name;
                qb.Build();

                using (DataAccessCommand command = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(command.Parameters);

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        result.Value = new List<LookupSpecification>();

                        while (dataReader.Read())
                        {
                            LookupSpecification lookupspecification = new LookupSpecification();
                            lookupspecification.Id = dataReader.GetGuidValue("Id");
                            lookupspecification.Name = dataReader.GetStringValue("Name");
                            // Set to true for every entry. The selected IsVisible column is not
                            // read here.
                            lookupspecification.IsVisible = true;

                            // A NULL FertiCeilingId, meaning no ceiling row joined, gives
                            // HasFertiCeiling = false.
                            lookupspecification.HasFertiCeiling = dataReader.GetNullableValue<Guid>("FertiCeilingId").HasValue;
                            result.Value.Add(lookupspecification);
                        }
                    }
                }

                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Returns lookup entries filtered by the farm and company settings, the ids, the name, the
        /// used-only flag and the farm-plot flag, plus the harvest year when set. When FarmGroupIds
        /// is non-empty, each entry is also checked for subscription and consent and given a
        /// tooltip and icon. A non-empty plotId additionally decides whether the plot belongs to an
        /// AMP farm group.
        /// </summary>
        public static BusinessResult<List<LookupSpecification>> LoadForLookup(Guid plotId, List<Guid> idsToLoad, DefaultFilterSettings settings, bool isOnlySpecificationUsed, bool filterOnFarmPlot, string name, ConnectBase connect)
        {
            BusinessResult<List<LookupSpecification>> result = new BusinessResult<List<LookupSpecification>>();

            using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
            {
                SpecificationQueryBuilder qb = new SpecificationQueryBuilder();
                qb.Fields.IsTableUsed("PV.FertiCeiling");
                qb.Fields.Set("PV.Specification.Id", "PV.Specification.Name", "PV.Specification.IsVisible", "PV.FertiCeiling.Id AS FertiCeilingId", "PV.Specification.CompanyId", "PV.Specification.SubscriptionCode");
                qb.FarmIds = settings.FarmIds;
                qb.CompanyIds = settings.CompanyIds;
                qb.SpecificationIds = idsToLoad;
                qb.OnlySpecificationUsed = isOnlySpecificationUsed;
                qb.FilterOnFarmPlot = filterOnFarmPlot;
                qb.Name = name;
                // The harvest year is passed to the builder only when it is a real Guid. Otherwise
                // the builder keeps its default.
                if (!GuidHelper.IsNullOrEmpty(settings.HarvestYearId))
                {
                    qb.HarvestYearId = settings.HarvestYearId;
                }

                qb.Build();

                using (DataAccessCommand command = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(command.Parameters);

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        result.Value = new List<LookupSpecification>();

                        while (dataReader.Read())
                        {
                            LookupSpecification lookupspecification = new LookupSpecification();
                            lookupspecification.Id = dataReader.GetGuidValue("Id");
                            lookupspecification.Name = dataReader.GetStringValue("Name");
                            // The short IsVisible column counts as visible only when it equals 1.
                            lookupspecification.IsVisible = dataReader.GetValue<short>("IsVisible") == 1;
                            // CompanyId stays null for specifications without a company, unlike
                            // ReadSpecification, which keeps the object's default.
                            lookupspecification.CompanyId = dataReader.GetNullableValue<Guid>("CompanyId");
                            lookupspecification.HasFertiCeiling = dataReader.GetNullableValue<Guid>("FertiCeilingId").HasValue;
                            lookupspecification.SubscriptionCode = dataReader.GetStringValue("SubscriptionCode");

                            result.Value.Add(lookupspecification);
                        }
                    }
                }

                // Stays false when no plotId is given, which picks the non-AMP tooltip in
                // FixToolTipAndIcon.
                bool isPlotAMP = false;
                if (!GuidHelper.IsNullOrEmpty(plotId))
                {
                    isPlotAMP = PlotDalService.IsPlotInAMPFarmGroup(plotId, session.Connection);
                }

                // Tooltips and icons are computed only when farm groups are configured. Otherwise
                // entries keep whatever Icon and ToolTip they were created with.
                if (settings.FarmGroupIds.IsNotNullOrEmpty())
                {
                    // isAMP needs both an AMP customer kind and an ADMIN user. isOrga needs only
                    // the customer kind, so isAMP true always implies isOrga true.
                    bool isAMP = FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.AMP && FunctionManagerServerHelper.GetUserKind(new FunctionManager(), session.Connection as Connect, new BusinessResult()) == UserKind.ADMIN;
                    bool isOrga = FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.AMP;

                    foreach (LookupSpecification specif in result.Value)
                    {
                        // Two queries per entry, one for the subscription and one for the consent,
                        // so N entries cost 2N extra round-trips.
                        BusinessResult<bool> specifResult = IsSpecificationSubscribed(specif.Id, session.Connection);
                        result.Merge(specifResult);

                        BusinessResult<bool> consentResult = Lanlavik.PV.Core.Parcels.CollabPlatformDalService.CheckConsentCollabPlatform(specif.Id, settings.FarmGroupIds, session.Connection);
                        result.Merge(consentResult);

                        // Uses the values even when their result reported an error. The failure is
                        // still merged into result.
                        FixToolTipAndIcon(specif, isAMP, isOrga, isPlotAMP, specifResult.Value, consentResult.Value);
                    }
                }

                session.Complete();
            }

            return result;
        }
        
        /// <summary>
        /// Chooses the tooltip and icon for one lookup entry. Subscribed and consented gets the
        /// consented tooltip and its own icon. Subscribed but not consented gets the second icon
        /// and a tooltip chosen by the flags. An entry that is not subscribed is left unchanged.
        /// Example: isAMP=false, isOrga=true, isPlotAMP=true, subscribed and not consented gives
        /// SpecificationUnconsentedAMPToolTip.
        /// </summary>
        private static void FixToolTipAndIcon(LookupSpecification specif, bool isAMP, bool isOrga, bool isPlotAMP, bool specificationSubscribed, bool specificationLinkedToCP)
        {
            if (specificationSubscribed && specificationLinkedToCP)
            {
                // The icon identifier used for subscribed and consented specifications.
                specif.Icon = "Icone-3398ACDC";

                // Tooltip text comes from the application resources by key, so the displayed
                // wording is localised there.
                specif.ToolTip = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SpecificationConsentedToolTip");
            }
            else if (specificationSubscribed && !specificationLinkedToCP)
            {
                // An AMP admin falls to the else branch and gets the generic unconsented tooltip.
                if (!isAMP)
                {
                    if (isOrga)
                    {
                        // An AMP organisation user who is not an admin sees a tooltip that depends
                        // on whether the plot is in an AMP farm group.
                        if (isPlotAMP)
                        {
                            specif.ToolTip = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SpecificationUnconsentedAMPToolTip");
                        }
                        else
                        {
                            specif.ToolTip = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SpecificationUnconsentedNotAMPAdminToolTip");
                        }
                    }
                    else
                    {
                        // A user outside AMP organisations gets the same generic unconsented
                        // tooltip as an AMP admin.
                        specif.ToolTip = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SpecificationUnconsentedToolTip");
                    }
                }
                else
                {
                    specif.ToolTip = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SpecificationUnconsentedToolTip");
                }

                // Set after the tooltip, so all three unconsented branches share this icon.
                specif.Icon = "Icone-3398ACD1";
            }
        }

        #endregion

        #region Specification business

        /// <summary>
        /// Charge les spécifications liées à une liste de parcelles.
        /// </summary>
        /// <param name="plotIds">La liste des id des parcelles.</param>
        /// <param name="connect">Informations de connexion à la base de données.</param>
        /// <returns>Dictionnaire de [identifiant de la parcelle, Liste des identifiants des spécifications correspondantes].</returns>
        public static BusinessResult<Dictionary<Guid, List<PlotSpecification>>> LoadPlotSpecifications(HashSet<Guid> plotIds, ConnectBase connect)
        {
            // Returns, for each plot id, the specifications linked to it, with the contract number
            // and whether a ceiling exists. Every plot id is seeded with an empty list, so a plot
            // without a specification still appears. Rows come ordered by plot and then
            // specification name. A null or empty plotIds returns an empty dictionary without
            // touching the database.
            BusinessResult<Dictionary<Guid, List<PlotSpecification>>> result = new BusinessResult<Dictionary<Guid, List<PlotSpecification>>>();

            DataAccessReaderResult dataReader;
            Dictionary<Guid, List<PlotSpecification>> resultDic = new Dictionary<Guid, List<PlotSpecification>>();

            if (plotIds != null && plotIds.Any())
            {
                foreach (Guid plotId in plotIds)
                {
                    // Pre-seeding guarantees the key lookup in the read loop finds every PlotId
                    // returned, because the query is filtered on this same set.
                    resultDic.Add(plotId, new List<PlotSpecification>());
                }

                using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
                {
                    string query =
                            @"  SELECT PV.Specification_Plot.PlotId, PV.Specification_Plot.SpecificationId, PV.Specification_Plot.ContractNumber, PV.FertiCeiling.Id
                                FROM PV.Specification_Plot
                                INNER JOIN PV.Specification on (PV.Specification.Id = PV.Specification_Plot.SpecificationId AND PV.Specification_Plot.DomainId = PV.Specification.DomainId)
                                LEFT OUTER JOIN PV.FertiCeiling on (PV.Specification.DomainId = PV.FertiCeiling.DomainId AND PV.Specification.Id = PV.FertiCeiling.SpecificationId)
                                WHERE PV.Specification_Plot.DomainId = @DomainId
                                AND PV.Specification_Plot.PlotId IN (SELECT Id FROM @PlotIds)
                                ORDER BY PV.Specification_Plot.PlotId, PV.Specification.Name;";

                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                        using (dataReader = command.ExecuteReader())
                        {
                            // Rows are read only when the command executed without a recorded
                            // error. Otherwise the seeded empty lists are returned.
                            if (result.IsSuccess)
                            {
                                while (dataReader.Read())
                                {
                                    Guid plotId = dataReader.GetGuidValue("PlotId");
                                    PlotSpecification plotSpecification = new PlotSpecification();
                                    plotSpecification.SpecificationId = dataReader.GetGuidValue("SpecificationId");
                                    plotSpecification.ContractNumber = dataReader.GetStringValue("ContractNumber");
                                    plotSpecification.HasFertiCeiling = !GuidHelper.IsNullOrEmpty(dataReader.GetGuidValue("Id")); // Permet de savoir si la spécification choisi a un plafond de fertilisation

                                    // The list order follows the ORDER BY, so each plot's
                                    // specifications are sorted by name.
                                    resultDic[plotId].Add(plotSpecification);
                                }
                            }
                        }
                    }

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            // Assigned even on failure, so callers always receive the seeded dictionary.
            result.Value = resultDic;
            return result;
        }

        /// <summary>
        /// Charge les spécifications liées à une liste de parcelles pour le générateur parcellaire.
        /// </summary>
        /// <param name="plotIds">La liste des id des parcelles.</param>
        /// <param name="isCropsKept">Permet de savoir si l'on garde les cultures des parcelles générées.</param>
        /// <returns>Dictionnaire de [identifiant de la parcelle, Liste des identifiants des spécifications correspondantes].</returns>
        public static BusinessResult<Dictionary<Guid, List<PlotSpecification>>> LoadPlotSpecificationFromGenerateParcels(List<Guid> plotIds, short isCropsKept)
        {
            // Chooses which specification links are carried over to generated parcels. The SQL
            // keeps only the Always and OnlyCrop modes. Always links are kept unconditionally.
            // OnlyCrop links are kept only when the plot has a crop and either crops are kept
            // (isCropsKept == 1) or the crop is perennial. Example: OnlyCrop, crop set,
            // isCropsKept = 0, IsPerennial = 1 is kept; with IsPerennial = 0 it is dropped.
            BusinessResult<Dictionary<Guid, List<PlotSpecification>>> result = new BusinessResult<Dictionary<Guid, List<PlotSpecification>>>();
            Dictionary<Guid, List<PlotSpecification>> resultDic = new Dictionary<Guid, List<PlotSpecification>>();

            // plotIds is enumerated here, before the IsNotNullOrEmpty test, so it must not be
            // null.
            foreach (Guid plotId in plotIds)
            {
                resultDic.Add(plotId, new List<PlotSpecification>());
            }

            if (plotIds.IsNotNullOrEmpty())
            {
                using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(null, result))
                {
                    // The ceiling tables are joined but none of their columns are selected. GROUP
                    // BY over the selected columns returns one row per distinct link, so several
                    // crop-group rows cannot repeat a plot and specification pair.
                    string query = "     SELECT   PV.Specification_Plot.PlotId, \r\n" +
                                    "                                            PV.Specification_Plot.SpecificationId, \r\n" +
                                    "                                            PV.Specification_Plot.ContractNumber, \r\n" +
                                    "                                            PV.Specification.SpecificationParcelCreateMode, \r\n" +
                                    "                                            PV.Crop.IsPerennial,\r\n" +
                                    "                                            PV.Crop.CropId\r\n" +

                                    "                                    FROM PV.Plot \r\n" +
                                    "                                        INNER JOIN PV.Specification_Plot ON (PV.Specification_Plot.DomainId = PV.Plot.DomainId AND PV.Specification_Plot.PlotId = PV.Plot.Id)\r\n" +
                                    "                                        INNER JOIN PV.Specification ON (PV.Specification_Plot.DomainId = PV.Specification.DomainId AND PV.Specification_Plot.SpecificationId = PV.Specification.Id)\r\n" +
                                    "                                        LEFT OUTER JOIN PV.FertiCeiling ON (PV.FertiCeiling.DomainId = PV.Specification.DomainId AND PV.FertiCeiling.SpecificationId = PV.Specification.Id)\r\n" +
                                    "                                        LEFT OUTER JOIN PV.FertiCeilingCropGroup ON (PV.FertiCeiling.DomainId = PV.FertiCeilingCropGroup.DomainId AND PV.FertiCeiling.Id = PV.FertiCeilingCropGroup.FertiCeilingId)\r\n" +
                                    "                                        LEFT OUTER JOIN PV.FertiCeilingCropGroup_Crop ON (PV.FertiCeilingCropGroup_Crop.DomainId = PV.FertiCeilingCropGroup.DomainId AND PV.FertiCeilingCropGroup_Crop.FertiCeilingCropGroupId = PV.FertiCeilingCropGroup.Id)\r\n" +
                                    "                                        LEFT OUTER JOIN PV.Crop ON (PV.Crop.DomainId = PV.Plot.DomainId AND PV.Crop.CropId = PV.Plot.CropId)\r\n\r\n" +

                                    "                                    WHERE   PV.Specification_Plot.DomainId = @DomainId\r\n" +
                                    "                                    AND PV.Specification_Plot.PlotId IN (SELECT Id FROM @PlotIds) \r\n" +
                                    "                                    AND (PV.Specification.SpecificationParcelCreateMode = @SpecificationParcelCreateModeAlways OR PV.Specification.SpecificationParcelCreateMode = @SpecificationParcelCreateModeOnlyCrop )\r\n" +

                                    "                                    GROUP BY PV.Specification_Plot.PlotId, PV.Specification_Plot.SpecificationId, PV.Specification_Plot.ContractNumber, PV.Specification.SpecificationParcelCreateMode, PV.Crop.IsPerennial, PV.Crop.CropId ; ";

                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        // The enum values are passed as int parameters, matching how
                        // SpecificationParcelCreateMode is stored.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@SpecificationParcelCreateModeAlways", (int)SpecificationParcelCreateMode.Always));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@SpecificationParcelCreateModeOnlyCrop", (int)SpecificationParcelCreateMode.OnlyCrop));
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                        using (DataAccessReaderResult dataAccessReaderResult = command.ExecuteReader())
                        {
                            if (result.IsSuccess)
                            {
                                while (dataAccessReaderResult.Read())
                                {
                                    SpecificationParcelCreateMode SpecificationParcelCreateMode = (SpecificationParcelCreateMode)SqlQueryService.GetInt32FromDataReader(dataAccessReaderResult, "SpecificationParcelCreateMode");
                                    // Nullable because PV.Crop is left-joined. A null value never
                                    // equals 1, so an unknown crop never counts as perennial.
                                    short? isPerennal = SqlQueryService.GetSmallIntFromDataReader(dataAccessReaderResult, "IsPerennial");
                                    Guid plotId = dataAccessReaderResult.GetGuidValue("PlotId");
                                    Guid cropId = dataAccessReaderResult.GetGuidValue("CropId");

                                    PlotSpecification plotSpecification = new PlotSpecification();
                                    plotSpecification.SpecificationId = dataAccessReaderResult.GetGuidValue("SpecificationId");
                                    plotSpecification.ContractNumber = dataAccessReaderResult.GetStringValue("ContractNumber");

                                    // Always wins outright. OnlyCrop also needs a non-empty crop
                                    // id, and then either the keep-crops flag or a perennial crop.
                                    if (SpecificationParcelCreateMode == SpecificationParcelCreateMode.Always || (SpecificationParcelCreateMode == SpecificationParcelCreateMode.OnlyCrop && !GuidHelper.IsNullOrEmpty(cropId) && (isCropsKept == 1 || isPerennal == 1)))
                                    {
                                        resultDic[plotId].Add(plotSpecification);
                                    }
                                }
                            }
                        }
                    }

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            // Assigned even when the read failed, so every requested plot id is present with a
            // possibly empty list.
            result.Value = resultDic;
            return result;
        }


        /// <summary>
        /// Cette méthode permet de récupérer toutes les noms de la table PV.Specification
        /// </summary>
        /// <param name="connect"> connection à la BDD </param>
        public static BusinessResult<HashSet<string>> GetSpecificationNames(ConnectBase connect)
        {
            // Returns every distinct specification name visible to the query builder. No filter is
            // set, only the Name field. The HashSet collapses duplicate names.
            BusinessResult<HashSet<string>> result = new BusinessResult<HashSet<string>>();

            using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
            {
                SpecificationQueryBuilder qb = new SpecificationQueryBuilder();
                qb.Fields.Set("PV.Specification.Name");
                qb.Build();

                using (DataAccessCommand command = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(command.Parameters);

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // Created before the first Read, so no rows gives an empty set.
                        result.Value = new HashSet<string>();

                        while (dataReader.Read())
                        {
                            result.Value.Add(dataReader.GetStringValue("Name"));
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

        #endregion

        #region Subscription

        /// <summary>
        /// True when a specification in the current domain already carries the given subscription
        /// code. The session is opened without a caller connection, so this check does not run
        /// through a caller's session.
        /// </summary>
        public static BusinessResult<bool> CheckSubscriptionLinkedDomain(string subscriptionCode)
        {
            BusinessResult<bool> result = new BusinessResult<bool>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                const string query =
                    "   SELECT 1\r\n" +
                    "                                    FROM PV.Specification S\r\n" +
                    "                                    WHERE S.SubscriptionCode = @SubscriptionCode\r\n" +
                    "                                    AND S.DomainId = @DomainId";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@SubscriptionCode", subscriptionCode, false));

                    using (DataAccessScalarResult dataReader = command.ExecuteScalar())
                    {
                        // SELECT 1 returns 1 only when a matching row exists. Any other scalar
                        // value yields false.
                        result.Value = dataReader.CommandResultAsInt == 1;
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
        /// True when the specification exists in the current domain with a non-null
        /// SubscriptionCode. LoadForLookup calls it once per entry on its session connection.
        /// </summary>
        private static BusinessResult<bool> IsSpecificationSubscribed(Guid specificationId, ConnectBase connect)
        {
            BusinessResult<bool> result = new BusinessResult<bool>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                const string query =
                    "   SELECT 1\r\n" +
                    "                                    FROM PV.Specification S\r\n" +
                    "                                    WHERE S.Id = @SpecificationId\r\n" +
                    "                                    AND S.DomainId = @DomainId\r\n" +
                    "                                    AND S.SubscriptionCode IS NOT NULL";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SpecificationId", specificationId));

                    using (DataAccessScalarResult dataReader = command.ExecuteScalar())
                    {
                        // No matching row, or a NULL code, means the scalar is not 1, so the
                        // result is false.
                        result.Value = dataReader.CommandResultAsInt == 1;
                    }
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
