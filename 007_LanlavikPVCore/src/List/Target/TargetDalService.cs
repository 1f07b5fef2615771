/*
 * Reads and writes PV.Target rows with parameterized SQL, and reports SQL failures and rule breaks
 * through a BusinessResult rather than by throwing. Each write method runs inside a
 * TransactionScope and calls Complete only when the BusinessResult allows it, so a failed step
 * rolls back the whole batch. After targets linked to national ids are written, PhytoDalService
 * rebuilds the domain phyto uses. UpdateTargets also first deletes locked domain uses of targets
 * whose national link was cut. Sync (Difference) calls skip these phyto steps and pass each write
 * command through UseContextInQuery with the Target concept. In a sync call, UpdateTargets turns a
 * missing row into an insert through AddTargets.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.List.Target
{
    /// <summary>
    /// Provides service to fetch data about Targets.
    /// </summary>
    public class TargetDalService
    {
        #region Fields

        /// <summary>
        /// The class SyncConcept.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // Every write command built in this class passes this value to
            // SyncSqlQueryService.UseContextInQuery, so all of them share the Target concept.
            get { return SyncConcept.Target; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Creates new Targets.
        /// </summary>
        /// <param name="targets">The Targets to create.</param>
        /// <param name="targetFilter">The filter of the Targets.</param>
        /// <param name="connect">A connect object.</param>
        /// <param name="businessResult">The remote parameters.</param>
        public void AddTargets(TargetCollection targets, TargetFilter targetFilter, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(targets, "targets");
            ParameterHelper.CheckNullParameter(targetFilter, "targetFilter");
            // CheckSyncNullParameter is told whether this is a sync (Difference) call; the same
            // check opens every public method except SwitchTargets.
            SyncSqlQueryService.CheckSyncNullParameter(targetFilter.FilterInfoLevels == FilterInfoLevels.Difference);

            // A null result is replaced by a local one so the violation checks below still work,
            // but the caller then never sees what was collected.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The scope option is derived from the caller's connect. When UpdateTargets passes its
            // open connection during a sync load, the inserts run within that call's transaction
            // handling.
            using (var transactionalScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // smConnect is either the caller's connection or one made here; the finally block
                // hands it and the caller's connect to DisposeConnectLocal on success and on
                // failure alike.
                Connect smConnect = DalHelper.GetConnectLocal(connect);

                try
                {
                    // Distinct national ids of the inserted targets; only these drive the phyto
                    // use rebuild after the loop.
                    List<Guid> nationalExistingTargets = new List<Guid>();

                    // One statement text is reused, but a new command is created for each target,
                    // so parameters never carry over between rows.
                    string createQuery = @"INSERT INTO PV.Target (Id, DomainId, TargetKindId, NationalId, Name, EDICode, IsVisible, SiexCode)
                                        VALUES (@Id, @DomainId,@TargetKindId, @NationalId, @Name, @EDICode, @IsVisible, @SiexCode);";

                    foreach (Common.List.Target.Target target in targets)
                    {
                        // Null entries in the collection are skipped without a violation.
                        if (target != null)
                        {
                            try
                            {
                                using (var command = smConnect.CreateSqlCommand(createQuery))
                                {
                                    command.Parameters.Clear();
                                    // DomainId is supplied by SqlQueryService and not taken from
                                    // the Target object, so the caller cannot choose the domain of
                                    // the new row.
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", target.Id));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@TargetKindId",(int?)target.TargetKindId));                               
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", target.NationalId));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", target.Name));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@EDICode", target.EDICode));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)target.IsVisible));
                                    // Null-conditional access sends a null SiexCode when the
                                    // target has no CuadernoInfo.
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@SiexCode", target?.CuadernoInfo?.SiexCode));

                                    SyncSqlQueryService.UseContextInQuery(TargetDalService.SyncConcept, command);

                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException ex)
                            {
                                // The failure is recorded against this target and the loop stops
                                // at the first failing insert. Later targets are neither inserted
                                // nor have their national ids collected.
                                new SqlDataExceptionHandlerTarget().Analyze(ex, target, businessResult);

                                break;
                            }

                            // Only targets with a national link are collected, once per national
                            // id, and only after their insert succeeded. For example, three
                            // targets sharing national id N give the list [N].
                            if (!GuidHelper.IsNullOrEmpty(target.NationalId))
                            {
                                if (!nationalExistingTargets.Contains(target.NationalId.Value))
                                {
                                    nationalExistingTargets.Add(target.NationalId.Value);
                                }
                            }
                        }
                    }

                    // The phyto use rebuild needs four things: every insert succeeded, at least
                    // one national link exists, the filter does not ask to skip it, and this is
                    // not a sync load.
                    if (!businessResult.HasViolations() && nationalExistingTargets.Count > 0 &&
                        targetFilter.SkipDomainPhytoUsesUpdate == false &&
                        targetFilter.FilterInfoLevels != FilterInfoLevels.Difference)
                    {
                        PhytoDalService phytoDalService = new PhytoDalService();

                        // The result from the phyto service is merged into the caller's
                        // businessResult, so its violations are seen here and by the caller.
                        businessResult.Merge(phytoDalService.UpdateDomainPhytoUses(nationalExistingTargets,
                            new PhytoUseFilter
                            {
                                PhytoUseSource = PhytoUseSource.FromTarget,
                                FilterInfoLevels = targetFilter.FilterInfoLevels
                            }, smConnect));
                    }

                    // The check covers the whole result, so violations the caller passed in also
                    // block the commit. Without Complete, the scope discards every insert of this
                    // call, including those made before a failure.
                    if (!businessResult.HasViolations())
                    {
                        transactionalScope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // Catches SQL errors raised outside the per-target insert handler; these are
                    // recorded without a target.
                    new SqlDataExceptionHandlerTarget().Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(smConnect, connect);
                }
            }
        }

        /// <summary>
        /// Obtains National Targets From National Phyto Uses and create Domain Targets.
        /// </summary>
        /// <param name="filter">The filter of the Targets.</param>
        /// <param name="connect">A connect object.</param>
        /// <param name="businessResult">The remote parameters.</param>
        public void AddDomainTargets(TargetFilter filter, Connect connect, BusinessResult businessResult)
        {
            // Unlike AddTargets, the connect must be supplied, and it is used as given; it is
            // neither wrapped nor released here.
            ParameterHelper.CheckNullParameter(connect, "connect");
            ParameterHelper.CheckNullParameter(filter, "filter");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.Difference);

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // With no national ids, nothing is inserted and the business result is left unchanged.
            if (filter.NationalIds != null && filter.NationalIds.Count > 0)
            {
                // Required joins an ambient transaction when one exists, so a rollback by the
                // caller also undoes these inserts.
                using (var transactionalScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
                {
                    try
                    {
                        // A single INSERT ... SELECT copies national targets into domain rows.
                        // newId() gives each copy a fresh Id, while the national target's Id is
                        // stored in NationalId to keep the link.
                        string createQuery = " INSERT INTO PV.Target (Id,\r\n                                                          DomainId,\r\n                                                          TargetKindId,\r\n                                                          NationalId,\r\n                                                          Name,\r\n                                                          EDICode,\r\n                                                          IsVisible)\r\n                                                        (SELECT DISTINCT newId() AS Id, ";

                        // In a sync load, the owning domain comes from each matched supply row, so
                        // one statement can fill many domains; otherwise every new row goes to
                        // @DomainId.
                        if (filter.FilterInfoLevels == FilterInfoLevels.Difference)
                        {
                            createQuery += " DomainSupply.DomainId, ";
                        }
                        else
                        {
                            createQuery += "@DomainId, ";
                        }

                        // The Name subquery counts same-named targets already in the destination
                        // domain. With none, the national name is kept; otherwise a space and a
                        // number from 0 to 99 are appended, e.g. 'Aphid' becomes 'Aphid 37'.
                        createQuery += @" NationalTarget.TargetKindId,
                                             NationalTarget.Id,
                                             (SELECT CASE WHEN Count(PV.Target.Name) = 0 
                                                     THEN NationalTarget.Name 
                                                     ELSE NationalTarget.Name + ' ' + CONVERT(nvarchar(max), FLOOR(RAND() * 100)) 
                                                     END
                                                     FROM PV.Target ";

                        // The subquery must look in the same domain the row is inserted into,
                        // hence the same Difference split as above.
                        if (filter.FilterInfoLevels == FilterInfoLevels.Difference)
                        {
                            createQuery += " WHERE PV.Target.DomainId = DomainSupply.DomainId ";
                        }
                        else
                        {
                            createQuery += " WHERE PV.Target.DomainId = @DomainId ";
                        }

                        // Rows come from national phyto uses joined to their national target;
                        // EDICode is copied and IsVisible is set to 1.
                        createQuery += @"  AND PV.Target.Name = NationalTarget.Name),
                                                NationalTarget.EDICode,
                                                1
                                                FROM PV.PhytoUse NationalPhytoUse
                                                LEFT OUTER JOIN PV.Target NationalTarget ON NationalTarget.Id = NationalPhytoUse.TargetId AND NationalPhytoUse.DomainId = NationalTarget.DomainId";

                        // The first switch picks the joins. FromSupply uses outer joins limited to
                        // @DomainId and adds the domain crop. FromPhytoUse matches supplies in any
                        // domain and requires a crop copy in that same domain. Every other source,
                        // FromCrop and FromTarget included, takes the default inner supply join on
                        // @DomainId.
                        switch (filter.PhytoUseSource)
                        {
                            case PhytoUseSource.FromSupply:
                                createQuery += @"   LEFT OUTER JOIN PV.Supply DomainSupply ON NationalPhytoUse.PhytoSupplyId = DomainSupply.NationalSupplyId AND DomainSupply.DomainId = @DomainId
                                                        LEFT OUTER JOIN PV.Crop DomainCrop ON NationalPhytoUse.CropCropId = DomainCrop.NationalCropId AND DomainCrop.DomainId = @DomainId
                                                        LEFT OUTER JOIN PV.Target DomainTarget ON DomainTarget.NationalId = NationalPhytoUse.TargetId AND DomainTarget.DomainId = @DomainId";
                                break;

                            case PhytoUseSource.FromPhytoUse:
                                createQuery += @"   INNER JOIN PV.Supply DomainSupply ON NationalPhytoUse.PhytoSupplyId = DomainSupply.NationalSupplyId
                                                        LEFT OUTER JOIN PV.Target DomainTarget ON DomainTarget.NationalId = NationalPhytoUse.TargetId AND DomainTarget.DomainId = DomainSupply.DomainId
                                                        INNER JOIN PV.Crop DomainCrop ON DomainSupply.DomainId = DomainCrop.DomainId AND NationalPhytoUse.CropCropId = DomainCrop.NationalCropId ";
                                break;

                            default:
                                createQuery += @"   INNER JOIN PV.Supply DomainSupply ON NationalPhytoUse.PhytoSupplyId = DomainSupply.NationalSupplyId AND DomainSupply.DomainId = @DomainId
                                                        LEFT OUTER JOIN PV.Target DomainTarget ON DomainTarget.NationalId = NationalPhytoUse.TargetId AND DomainTarget.DomainId = @DomainId ";
                                break;
                        }

                        // The second switch filters on the kind of id held in @NationalIds:
                        // supply, crop, target or phyto use ids. Any other source returns before
                        // the command runs, leaving the scope uncompleted.
                        switch (filter.PhytoUseSource)
                        {
                            case PhytoUseSource.FromSupply:
                                // AND binds tighter than OR here. A use passes when it has no crop
                                // and no domain crop matched, or when its crop already has a
                                // domain copy; a use whose national crop has no domain copy is
                                // left out.
                                createQuery += @" WHERE (NationalPhytoUse.PhytoSupplyId IN (SELECT Id FROM @NationalIds))
                                            AND ((NationalPhytoUse.CropCropId IS NULL)
                                            AND (DomainCrop.CropId IS NULL) 
                                            OR (DomainCrop.CropId IS NOT NULL)) ";
                                break;

                            case PhytoUseSource.FromCrop:
                                // Crop and target sources copy only uses whose domain supply is
                                // locked.
                                createQuery += @"   WHERE (NationalPhytoUse.CropCropId IN (SELECT Id FROM @NationalIds ))
                                                        AND DomainSupply.IsLocked = 1 ";
                                break;

                            case PhytoUseSource.FromTarget:
                                createQuery += @"   WHERE (NationalPhytoUse.TargetId IN (SELECT Id FROM @NationalIds )) 
                                                        AND DomainSupply.IsLocked = 1 ";
                                break;

                            case PhytoUseSource.FromPhytoUse:
                                // Phyto use ids can match supplies in any domain, so the national
                                // domain is excluded as a destination.
                                createQuery += @"   WHERE (NationalPhytoUse.Id IN (SELECT Id FROM @NationalIds ))
                                                        AND DomainSupply.IsLocked = 1
                                                        AND DomainSupply.DomainId <> @NationalDomainId ";
                                break;

                            default:
                                return;
                        }

                        // Shared conditions: the use must name a target, the outer join to
                        // DomainTarget must find no existing copy in the destination domain, and
                        // the use must belong to the national domain. GROUP BY folds many uses of
                        // one national target into one row per destination domain.
                        createQuery += @"   AND NationalPhytoUse.TargetId IS NOT NULL
                                                AND DomainTarget.Id IS NULL 
                                                AND NationalPhytoUse.DomainId = @NationalDomainId
                                                GROUP BY DomainSupply.DomainId, NationalTarget.TargetKindId, NationalTarget.Id, NationalTarget.Name, NationalTarget.EDICode );";

                        using (var command = connect.CreateSqlCommand(createQuery))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@NationalDomainId"));
                            // @NationalIds is a table-valued parameter, read in the filters
                            // through SELECT Id FROM @NationalIds.
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@NationalIds", filter.NationalIds));

                            SyncSqlQueryService.UseContextInQuery(TargetDalService.SyncConcept, command);

                            command.ExecuteNonQuery();
                        }

                        // Completion checks the whole result, so violations the caller passed in
                        // also keep these inserts from committing.
                        if (!businessResult.HasViolations())
                        {
                            transactionalScope.Complete();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // SQL failures go to the phyto handler rather than the target one, and the
                        // scope is left uncompleted.
                        new SqlDataExceptionHandlerPhyto().Analyze(ex, businessResult);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes Targets.
        /// </summary>
        /// <param name="targetIds">The target ids.</param>
        /// <param name="targetFilter">The filter of the Targets.</param>
        /// <param name="businessResult">The remote parameters.</param>
        public void DeleteTargets(List<Guid> targetIds, TargetFilter targetFilter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(targetIds, "targetIds");
            ParameterHelper.CheckNullParameter(targetFilter, "targetFilter");
            SyncSqlQueryService.CheckSyncNullParameter(targetFilter.FilterInfoLevels == FilterInfoLevels.Difference);

            string domainQuery;
            List<Guid> usedTargetIds = new List<Guid>();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // An empty id list returns without opening a connection or touching the result.
            if (targetIds.Count > 0)
            {
                // RequiresNew and a fresh Connect make this deletion commit or roll back on its
                // own, apart from any ambient transaction.
                using (var transactionalScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (var connect = new Connect())
                    {
                        try
                        {
                            connect.Open();

                            // Finds which requested targets are still referenced by an action
                            // supply or a phyto use in this domain. UNION ALL keeps duplicates, so
                            // an id used in both tables comes back twice.
                            domainQuery = @"SELECT DISTINCT
                                                                TargetId
                                                        FROM
                                                                PV.ActionSupply
                                                        WHERE
                                                                PV.ActionSupply.TargetId IN (SELECT id FROM @targetIds)
                                                                AND
                                                                DomainId = @DomainId

                                                        UNION ALL

                                                        SELECT DISTINCT
                                                                PV.PhytoUse.TargetId
                                                        FROM
                                                                PV.PhytoUse
                                                        WHERE
                                                                PV.PhytoUse.TargetId IN (SELECT id FROM @targetIds)
                                                                AND
                                                                DomainId = @DomainId;";

                            using (SqlCommand command = connect.CreateSqlCommand(domainQuery))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@targetIds", targetIds));

                                using (var reader = command.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        Common.List.Target.Target target = new Common.List.Target.Target();

                                        target.Id = SqlQueryService.GetGuidFromDataReader(reader, "TargetId");
                                        // Each referenced target gets a UsingError violation keyed
                                        // by a new Target object that carries only the Id; this
                                        // tells the caller why the target was hidden rather than
                                        // deleted.
                                        businessResult.EntitiesRef[target].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError,
                                            BusinessViolationLevel.CantValue);

                                        // The used-id list is deduplicated, so an id returned by
                                        // both halves of the union is hidden once.
                                        if (!usedTargetIds.Contains(target.Id))
                                        {
                                            usedTargetIds.Add(target.Id);
                                        }
                                    }
                                }
                            }

                            // Referenced targets are kept but hidden by setting IsVisible to 0, so
                            // the rows pointing at them stay valid.
                            if (usedTargetIds.Count > 0)
                            {
                                domainQuery = @"UPDATE PV.Target
                                                            SET PV.Target.IsVisible = 0
                                                            WHERE PV.Target.Id IN (SELECT id FROM @usedTargets)
                                                            AND PV.Target.DomainId = @DomainId;";

                                using (SqlCommand command = connect.CreateSqlCommand(domainQuery))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedTargets", usedTargetIds));
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    SyncSqlQueryService.UseContextInQuery(TargetDalService.SyncConcept, command);

                                    command.ExecuteNonQuery();
                                }
                            }

                            // Worked example: for ids [A, B, C], where A is used by an action
                            // supply and B by a phyto use, usedTargetIds is [A, B]; A and B are
                            // hidden and only C is deleted.
                            List<Guid> filteredTargetIds = targetIds.Except(usedTargetIds).ToList();

                            if (filteredTargetIds.Count > 0)
                            {
                                // The @targetIds name is reused, but here it is bound to the
                                // filtered list, not the original one.
                                domainQuery = @"DELETE PV.Target 
											FROM PV.Target 
											WHERE PV.Target.Id IN (SELECT Id FROM @targetIds) 
											AND DomainId = @DomainId;";

                                using (SqlCommand command = connect.CreateSqlCommand(domainQuery))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@targetIds", filteredTargetIds));

                                    SyncSqlQueryService.UseContextInQuery(TargetDalService.SyncConcept, command);

                                    command.ExecuteNonQuery();
                                }
                            }

                            // UsingError violations are expected here and do not block the commit,
                            // so in the example both the hide and the delete are saved. Any other
                            // violation, including one already in the passed result, rolls both
                            // back.
                            if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                            {
                                transactionalScope.Complete();
                            }
                        }
                        catch (SqlException ex)
                        {
                            // Errors from any of the three statements land here and leave the
                            // scope uncompleted.
                            new SqlDataExceptionHandlerTarget().Analyze(ex, businessResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load Targets.
        /// </summary>
        /// <param name="targetFilter">The filter of the Targets.</param>
        /// <param name="businessResult">The remote parameters.</param>
        /// <returns>The Targets.</returns>
        public TargetCollection LoadTargets(TargetFilter targetFilter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(targetFilter, "targetFilter");
            SyncSqlQueryService.CheckSyncNullParameter(targetFilter.FilterInfoLevels == FilterInfoLevels.Difference);

            if (targetFilter.FilterInfoLevels != FilterInfoLevels.Difference)
            {
                // Outside sync loads DefaultFilterSettings is required, because
                // GetLoadTargetsQuery reads DisplayOnlyVisibleInList from it.
                ParameterHelper.CheckNullParameter(targetFilter.DefaultFilterSettings, "targetFilter.DefaultFilterSettings");
            }

            var targets = new TargetCollection();

            // maxEntityCount stays 0 outside sync loads. In a sync load it holds the Target
            // threshold, which caps the query and is passed to SaveLastEntityId.
            var maxEntityCount = 0;
            // The sync action is read once and handed to ReadTarget for every row.
            var syncAction = SyncSqlQueryService.GetSyncAction();

            // The session is typed with SqlDataExceptionHandlerTarget and given businessResult;
            // its work counts only if Complete is called below.
            using (DataAccessSession<SqlDataExceptionHandlerTarget> session = new DataAccessSession<SqlDataExceptionHandlerTarget>(null, businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(GetLoadTargetsQuery(targetFilter)))
                {
                    LoadTargetsSetParameters(targetFilter, cmd);

                    if (targetFilter.FilterInfoLevels == FilterInfoLevels.Difference)
                    {
                        // The threshold is read into its own result and then merged. Any violation
                        // ends the load with an empty collection before the query runs.
                        var thresholdBusinessResult = new BusinessResult();

                        maxEntityCount = ThresholdService.GetThresholdValue(ThresholdConcept.Target, session.Connection, thresholdBusinessResult);

                        businessResult.Merge(thresholdBusinessResult);

                        if (businessResult.HasViolations())
                        {
                            return targets;
                        }

                        // Only the sync branch passes maxEntityCount to CompleteQuery; the other
                        // gives just the table and key column.
                        SqlQueryService.CompleteQuery(cmd, "PV.Target", "Id", maxEntityCount);
                    }
                    else
                    {
                        SqlQueryService.CompleteQuery(cmd, "PV.Target", "Id");
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // ReadTarget fills only the Id when the sync action is Delete.
                            targets.Add(ReadTarget(syncAction, reader));
                        }

                        if (targetFilter.FilterInfoLevels == FilterInfoLevels.Difference)
                        {
                            // After every row is read, the sync load hands the loaded ids and the
                            // threshold to SaveLastEntityId.
                            SyncSqlQueryService.SaveLastEntityId(targets, item => item.Id, maxEntityCount);
                        }
                    }
                }

                // Completion here depends on IsSuccess, not on HasViolations as in the write
                // methods.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return targets;
        }

        /// <summary>
        /// Gets the command parameters of the LoadTargets of PV.Phyto from the data in 'filter'.
        /// </summary>
        /// <param name="targetFilter">The TargetFilter used to filter the Targets to load.</param>
        /// <param name="cmd">DataAccessCommand to set parameters.</param>
        private static void LoadTargetsSetParameters(TargetFilter targetFilter, DataAccessCommand cmd)
        {
            // Parameters mirror GetLoadTargetsQuery: each optional clause there is matched by the
            // same test here, so the two methods must change together. OnlyNational binds the
            // domain id from CreateLanlavikDomainIdParameter instead of CreateDomainIdParameter.
            if (targetFilter.DataKinds == DataKinds.OnlyNational)
            {
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
            }
            else
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }
            // @TargetIds is bound only in a sync load with a non-empty IdsToLoad, the same test
            // that adds the IN clause to the query.
            if (targetFilter.FilterInfoLevels == FilterInfoLevels.Difference && targetFilter.SyncFilter != null && targetFilter.SyncFilter.IdsToLoad != null && targetFilter.SyncFilter.IdsToLoad.Count > 0)
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@TargetIds", targetFilter.SyncFilter.IdsToLoad));
            }

            if (!string.IsNullOrEmpty(targetFilter.Name))
            {
                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", targetFilter.Name));
            }

            // An empty Guid counts as absent, like null, and adds no filter.
            if (!GuidHelper.IsNullOrEmpty(targetFilter.NationalId))
            {
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", targetFilter.NationalId));
            }
        }

        /// <summary>
        /// Reads the Target values from the data reader.
        /// </summary>
        /// <param name="syncAction">The sync action type.</param>
        /// <param name="reader">The data reader.</param>
        /// <returns>A Target.</returns>
        private static Common.List.Target.Target ReadTarget(SyncAction syncAction, DataAccessReaderResult reader)
        {
            Common.List.Target.Target newTarget = new Common.List.Target.Target();

            newTarget.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");

            // A Delete sync action needs only the id. The other fields keep their defaults and no
            // CuadernoInfo is created.
            if (syncAction != SyncAction.Delete)
            {
                newTarget.TargetKindId = reader.GetValue<int>("TargetKindId");
                newTarget.NationalId = SqlQueryService.GetNullableGuidFromDataReader(reader, "NationalId");
                newTarget.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                newTarget.EDICode = SqlQueryService.GetStringFromDataReader(reader, "EDICode");
                // IsVisible is read as a small int; the write methods cast it to int when binding
                // it.
                newTarget.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");
                // A fresh CuadernoInfo is created for each read row, so SiexCode always has a
                // holder after a non-delete read.
                newTarget.CuadernoInfo = new TargetCuadernoInfo();
                newTarget.CuadernoInfo.SiexCode = SqlQueryService.GetStringFromDataReader(reader, "SiexCode");
            }

            return newTarget;
        }

        /// <summary>
        /// Gets a LoadTargets query.
        /// </summary>
        /// <param name="targetFilter">The TargetFilter used to filter the Target to load.</param>
        /// <returns>LoadTargets query.</returns>
        private static string GetLoadTargetsQuery(TargetFilter targetFilter)
        {
            // The text keeps the @SELECT, @FROM and @WHERE tokens as they stand; LoadTargets
            // passes the command through SqlQueryService.CompleteQuery before executing it, so
            // this string is not run as written.
            var loadTargetsQuery = @"
@SELECT PV.Target.Id,
PV.Target.TargetKindId,
PV.Target.NationalId,
PV.Target.Name,
PV.Target.EDICode,
PV.Target.IsVisible,
PV.Target.SiexCode
@FROM PV.Target
@WHERE PV.Target.DomainId = @DomainId
                ";

            // Optional filters are appended with AND after the domain clause. For example, Name
            // 'Aphid' with no NationalId ends the WHERE with DomainId = @DomainId AND
            // PV.Target.Name = @Name.
            if (!string.IsNullOrEmpty(targetFilter.Name))
            {
                loadTargetsQuery += " AND PV.Target.Name = @Name ";
            }

            if (!GuidHelper.IsNullOrEmpty(targetFilter.NationalId))
            {
                loadTargetsQuery += " AND PV.Target.NationalId = @NationalId ";
            }

            // Outside sync loads, hidden targets can be filtered out. Sync loads never filter on
            // IsVisible, and they filter on ids only when IdsToLoad has entries.
            if (targetFilter.FilterInfoLevels != FilterInfoLevels.Difference)
            {
                if (targetFilter.DefaultFilterSettings.DisplayOnlyVisibleInList)
                {
                    loadTargetsQuery += " AND PV.Target.IsVisible = 1";
                }
            }
            //Difference load begin
            else if (targetFilter.SyncFilter != null && targetFilter.SyncFilter.IdsToLoad != null && targetFilter.SyncFilter.IdsToLoad.Count > 0)
            {
                loadTargetsQuery += " AND PV.Target.Id IN (SELECT Id FROM @TargetIds) ";
            }
            //Difference load end

            loadTargetsQuery += ";";

            return loadTargetsQuery;
        }

        /// <summary>
        /// Updates Targets.
        /// </summary>
        /// <param name="targets">The Targets to update.</param>
        /// <param name="targetFilter">The filter of the Targets.</param>
        /// <param name="businessResult">The remote parameters.</param>
        public void UpdateTargets(TargetCollection targets, TargetFilter targetFilter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(targets, "targets");
            ParameterHelper.CheckNullParameter(targetFilter, "targetFilter");
            SyncSqlQueryService.CheckSyncNullParameter(targetFilter.FilterInfoLevels == FilterInfoLevels.Difference);

            string updateQuery;
            List<Guid> nationalExistingTargets, domainExistingTargets;

            bool domainNationalTargetExistsInUses = false;
            TargetRuleService targetRuleService = null;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // RequiresNew and a fresh connection isolate this update. In a sync load, AddTargets
            // receives this same connection for its inserts.
            using (var transactionalScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    connect.Open();

                    nationalExistingTargets = new List<Guid>();
                    domainExistingTargets = new List<Guid>();

                    // Rows are matched on both Id and DomainId, so a target that exists only in
                    // another domain counts as missing.
                    updateQuery = @"UPDATE PV.Target
                                            SET
                                                TargetKindId = @TargetKindId,
                                                NationalId = @NationalId,
                                                Name = @Name,
                                                EDICode = @EDICode,
                                                IsVisible = @IsVisible,
                                                SiexCode = @SiexCode
                                            WHERE
                                                Id = @Id
                                                AND
                                                DomainId = @DomainId ; ";

                    foreach (Common.List.Target.Target target in targets)
                    {
                        if (target != null)
                        {
                            try
                            {
                                // A target with no national link is checked by a
                                // TargetRuleService, created at first need and then reused. A true
                                // result marks the target's domain uses for deletion after the
                                // loop.
                                if (GuidHelper.IsNullOrEmpty(target.NationalId))
                                {
                                    if (targetRuleService == null)
                                    {
                                        targetRuleService = new TargetRuleService();
                                    }

                                    domainNationalTargetExistsInUses = targetRuleService.CheckNationalTargetDesassociated(target, connect, businessResult);

                                    // A violation from that check stops the loop before this
                                    // target is updated; later targets are skipped too.
                                    if (businessResult.HasViolations())
                                    {
                                        break;
                                    }

                                    if (domainNationalTargetExistsInUses && !domainExistingTargets.Contains(target.Id))
                                    {
                                        domainExistingTargets.Add(target.Id);
                                    }
                                }
                                else
                                {
                                    // Targets with a national link are collected once per national
                                    // id for the phyto use rebuild, before their update runs.
                                    if (!nationalExistingTargets.Contains(target.NationalId.Value))
                                    {
                                        nationalExistingTargets.Add(target.NationalId.Value);
                                    }
                                }

                                using (var command = connect.CreateSqlCommand(updateQuery))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", target.Id));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@TargetKindId", (int?)target.TargetKindId));
                                    // An empty Guid is written as null, so this method never
                                    // stores an empty Guid in NationalId.
                                    if (GuidHelper.IsNullOrEmpty(target.NationalId))
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", null));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", target.NationalId));
                                    }
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", target.Name));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@EDICode", target.EDICode));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)target.IsVisible));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@SiexCode", target?.CuadernoInfo?.SiexCode));

                                    SyncSqlQueryService.UseContextInQuery(TargetDalService.SyncConcept, command);

                                    // Zero affected rows means there is no row with this Id in
                                    // this domain. Outside sync loads this is a blocking
                                    // NotExistError. In a sync load the target is inserted through
                                    // AddTargets, which skips its own phyto step because the
                                    // filter is Difference.
                                    if (command.ExecuteNonQuery() == 0)
                                    {
                                        if (targetFilter.FilterInfoLevels != FilterInfoLevels.Difference)
                                        {
                                            businessResult.EntitiesRef[target].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError,
                                                BusinessViolationLevel.BlockingSave, "Common.Message.ErrorEntityNotExist");
                                        }
                                        else
                                        {
                                            TargetCollection newTargetCollection = new TargetCollection();
                                            newTargetCollection.Add(target);

                                            AddTargets(newTargetCollection, targetFilter, connect, businessResult);
                                        }

                                        continue;
                                    }
                                }
                            }
                            catch (SqlException ex)
                            {
                                // A SQL failure is recorded for this target and ends the loop, so
                                // targets after it are not updated.
                                new SqlDataExceptionHandlerTarget().Analyze(ex, target, businessResult);
                                break;
                            }
                        }
                    }

                    // Usage records are deleted before the national ones are rebuilt. Both steps
                    // are skipped in sync loads, and both merge the phyto service's result into
                    // businessResult.
                    if (!businessResult.HasViolations() && domainExistingTargets.Count > 0 && targetFilter.FilterInfoLevels != FilterInfoLevels.Difference)
                    {
                        PhytoDalService phytoDalService = new PhytoDalService();

                        // OnlyDomain and IsLockedOnly limit the deletion to locked domain uses of
                        // the collected targets.
                        businessResult.Merge(phytoDalService.DeletePhytoUses(domainExistingTargets, new PhytoUseFilter
                        {
                            PhytoUseSource = PhytoUseSource.FromTarget,
                            DataKinds = DataKinds.OnlyDomain,
                            IsLockedOnly = true,
                            FilterInfoLevels = targetFilter.FilterInfoLevels
                        }, connect));
                    }

                    // Runs after the deletion, and only if that deletion left no violations.
                    if (!businessResult.HasViolations() && nationalExistingTargets.Count > 0 && targetFilter.FilterInfoLevels != FilterInfoLevels.Difference)
                    {
                        PhytoDalService phytoDalService = new PhytoDalService();

                        businessResult.Merge(phytoDalService.UpdateDomainPhytoUses(nationalExistingTargets, new PhytoUseFilter
                        {
                            PhytoUseSource = PhytoUseSource.FromTarget,
                            FilterInfoLevels = targetFilter.FilterInfoLevels
                        }, connect));
                    }

                    // Any violation rolls back every update of the call, whether it came from the
                    // loop, a phyto step, or was passed in by the caller.
                    if (!businessResult.HasViolations())
                    {
                        transactionalScope.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Repoints target references in PV.ActionSupply.TargetId and PV.PhytoUse.TargetId through
        /// CommonRuleService.SwitchEntityIds, limited to domain data; the PV.Target rows themselves
        /// are not touched here, and no transaction is opened here.
        /// </summary>
        public void SwitchTargets(Dictionary<Guid, Guid> oldAndNewIds, BusinessResult businessResult)
        {
            CommonRuleService smCommonRuleService = new CommonRuleService();
            Dictionary<string, string> tableAndFields = new Dictionary<string, string>();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Each entry maps a table to its column that holds a target id; adding an entry
            // extends the switch to that table.
            tableAndFields.Add("PV.ActionSupply", "TargetId");

            tableAndFields.Add("PV.PhytoUse", "TargetId");

            smCommonRuleService.SwitchEntityIds(tableAndFields, oldAndNewIds, DataKinds.OnlyDomain, null, businessResult);
        }
        #endregion
    }
}
