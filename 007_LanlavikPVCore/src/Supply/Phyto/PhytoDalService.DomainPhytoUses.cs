/*
 * Keeps each user domain's copies of reference phyto usages in line with the reference domain
 * bound as @LanlavikDomainId, and saves a phyto's own usages. AddDomainPhytoUses copies reference
 * usages into user domains that hold a locked copy of the supply. DeleteDomainPhytoUses removes
 * such copies. UpdateDomainPhytoUses runs the delete and then the add for the same ids and filter.
 * Every database write runs in a TransactionScope, and each method reports problems through a
 * BusinessResult; SqlExceptions are analysed into that result. SavePhytoUses deletes, checks
 * uniqueness, adds and updates usages for one phyto inside a single new transaction and
 * connection.
 */
namespace Lanlavik.PV.Core.Supply.Phyto;

using System;
using System.Collections.Generic;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System.Linq;

public partial class PhytoDalService : SupplyDalService
{
    /// <summary>
    /// Copies the chosen reference usages into user domains. What nationalIds holds depends on
    /// filter.PhytoUseSource: national supply ids, national crop ids or national target ids for the
    /// user sources, and reference usage ids for Public. Returns an empty result for an unknown
    /// source or an empty list, without touching the database.
    /// </summary>
    public BusinessResult AddDomainPhytoUses(List<Guid> nationalIds, PhytoUseFilter filter, Connect connect)
    {
        ParameterHelper.CheckNullParameter(nationalIds, nameof(nationalIds));
        ParameterHelper.CheckNullParameter(filter, nameof(filter));

        BusinessResult result = new BusinessResult();
        // Builds one INSERT … SELECT that copies reference usages, those whose DomainId is
        // @LanlavikDomainId, into the user domains that hold a locked copy of the same supply. Each
        // copy keeps the reference row Id in NationalId. Crop, target and treatment kind are LEFT
        // joined, so they stay null when the user domain has no matching row.
        string query = @" INSERT INTO PV.PhytoUse
                                                        (   PV.PhytoUse.Id,
                                                            PV.PhytoUse.ZNTAquaKindId,
                                                            PV.PhytoUse.TreatmentKindId,
                                                            PV.PhytoUse.DomainId,
                                                            PV.PhytoUse.TargetId,
                                                            PV.PhytoUse.PhytoUseTargetId,
                                                            PV.PhytoUse.PhytoUseSupportId,
                                                            PV.PhytoUse.DenominatorUnitId,
                                                            PV.PhytoUse.PhytoSupplyId,
                                                            PV.PhytoUse.CropCropId,
                                                            PV.PhytoUse.DAR,
                                                            PV.PhytoUse.ApplicationMaxNumber,
                                                            PV.PhytoUse.ApprovedDose,
                                                            PV.PhytoUse.WithdrawalDate,
                                                            PV.PhytoUse.Cautions,
                                                            PV.PhytoUse.MinistryTargetCode,
                                                            PV.PhytoUse.IsSplitPhyto,
                                                            PV.PhytoUse.ZNTResidentKindId,
                                                            PV.PhytoUse.DVPKindId,
                                                            PV.PhytoUse.IsZNTResidentExempted,
                                                            PV.PhytoUse.EAMUNumber,
                                                            PV.PhytoUse.IsExceptionalAuthorization,
                                                            PV.PhytoUse.MinimalDose,
                                                            PV.PhytoUse.NationalId
                                                        )
                                                    (SELECT
                                                        newId() AS Id,
                                                        ReferentialPhytoUse.ZNTAquaKindId,
                                                        UserDataTreatmentKind.Id,
                                                        UserDataSupply.DomainId,
                                                        UserDataTarget.Id,
                                                        ReferentialPhytoUse.PhytoUseTargetId,
                                                        ReferentialPhytoUse.PhytoUseSupportId,
                                                        ReferentialPhytoUse.DenominatorUnitId,
                                                        UserDataPhyto.PhytoId,
                                                        UserDataCrop.CropId,
                                                        ReferentialPhytoUse.DAR,
                                                        ReferentialPhytoUse.ApplicationMaxNumber,
                                                        ReferentialPhytoUse.ApprovedDose,
                                                        ReferentialPhytoUse.WithdrawalDate,
                                                        ReferentialPhytoUse.Cautions,
                                                        ReferentialPhytoUse.MinistryTargetCode,
                                                        ReferentialPhytoUse.IsSplitPhyto,
                                                        ReferentialPhytoUse.ZNTResidentKindId,
                                                        ReferentialPhytoUse.DVPKindId,
                                                        ReferentialPhytoUse.IsZNTResidentExempted,
                                                        ReferentialPhytoUse.EAMUNumber,
                                                        ReferentialPhytoUse.IsExceptionalAuthorization,
                                                        ReferentialPhytoUse.MinimalDose,
                                                        ReferentialPhytoUse.Id
                                                    FROM PV.PhytoUse AS ReferentialPhytoUse
                                                    INNER JOIN PV.Supply AS UserDataSupply ON (UserDataSupply.NationalSupplyId = ReferentialPhytoUse.PhytoSupplyId)
                                                    INNER JOIN PV.Phyto AS UserDataPhyto ON (UserDataPhyto.PhytoId = UserDataSupply.Id AND UserDataPhyto.DomainId = UserDataSupply.DomainId)
                                                    LEFT OUTER JOIN PV.Crop AS UserDataCrop ON (UserDataCrop.NationalCropId = ReferentialPhytoUse.CropCropId AND UserDataCrop.DomainId = UserDataPhyto.DomainId)
                                                    LEFT OUTER JOIN PV.Target AS UserDataTarget ON (UserDataTarget.NationalId = ReferentialPhytoUse.TargetId AND UserDataTarget.DomainId = UserDataPhyto.DomainId)
                                                    LEFT OUTER JOIN PV.TreatmentKind AS UserDataTreatmentKind ON (UserDataTreatmentKind.NationalTreatmentKindId = ReferentialPhytoUse.TreatmentKindId AND UserDataTreatmentKind.DomainId = UserDataPhyto.DomainId)
                                                    WHERE ReferentialPhytoUse.DomainId = @LanlavikDomainId
                                                    AND UserDataSupply.IsLocked = 1 ";

        // Each case closes the SELECT's parenthesis and ends the statement, so the query is
        // complete only after one of them has been appended. The default case returns before any
        // SQL is run.
        switch (filter.PhytoUseSource)
        {
            // 1 : from the user supplies
            case PhytoUseSource.UserSupplies:
                // Limited to the current domain and to reference usages of the listed national
                // supplies. The crop and target tests keep a copy only if its crop resolved in the
                // user domain or the reference row has a support, and its target resolved or the
                // reference row has a usage target.
                query = query + @" AND UserDataPhyto.DomainId = @DomainId
                                            AND ReferentialPhytoUse.PhytoSupplyId IN (SELECT Id FROM @NationalIds)
                                            AND (UserDataCrop.CropId IS NOT NULL OR ReferentialPhytoUse.PhytoUseSupportId IS NOT NULL)
                                            AND (UserDataTarget.Id IS NOT NULL OR ReferentialPhytoUse.PhytoUseTargetId IS NOT NULL));";
                break;

            // 2 : from the user crops
            case PhytoUseSource.UserCrops:
                // Here the ids are national crop ids matched against the reference CropCropId.
                // Only the target still needs resolving; the crop is matched by the list itself.
                query = query + @" AND UserDataPhyto.DomainId = @DomainId
                                            AND UserDataPhyto.PhytoId IS NOT NULL
                                            AND ReferentialPhytoUse.CropCropId IN (SELECT Id FROM @NationalIds)
                                            AND (UserDataTarget.Id IS NOT NULL OR ReferentialPhytoUse.PhytoUseTargetId IS NOT NULL));";
                break;

            // 3 : from the user targets
            case PhytoUseSource.UserTargets:
                // Here the ids are national target ids matched against the reference TargetId, and
                // only the crop or support test remains.
                query = query + @" AND UserDataPhyto.DomainId = @DomainId
                                            AND UserDataPhyto.PhytoId IS NOT NULL
                                            AND (UserDataCrop.CropId IS NOT NULL OR ReferentialPhytoUse.PhytoUseSupportId IS NOT NULL)
                                            AND ReferentialPhytoUse.TargetId IN (SELECT Id FROM @NationalIds));";
                break;

            // Public spreads the listed reference usages to every user domain rather than only the
            // current one. For example, one reference usage whose supply is locked in domains A
            // and B yields two new rows, each with NationalId set to that usage's Id.
            case PhytoUseSource.Public:
                query = query + @" AND UserDataPhyto.DomainId <> @LanlavikDomainId
                                            AND UserDataPhyto.PhytoId IS NOT NULL
                                            AND (UserDataCrop.CropId IS NOT NULL OR ReferentialPhytoUse.PhytoUseSupportId IS NOT NULL)
                                            AND (UserDataTarget.Id IS NOT NULL OR ReferentialPhytoUse.PhytoUseTargetId IS NOT NULL)
                                            AND ReferentialPhytoUse.Id IN (SELECT Id FROM @NationalIds));";
                break;
            default:
                return result;
        }

        // This empty-list check comes after the query is built, so an unknown source and an empty
        // list both return the same empty result.
        if (nationalIds.Count <= 0)
        {
            return result;
        }

        // The scope option comes from the caller's connect, and the local connection is taken
        // inside the scope so its commands take part in the transaction.
        using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
        {
            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                // Targets are added first, on the same local connection and in the same scope,
                // because the INSERT resolves UserDataTarget through PV.Target.NationalId in the
                // user domain; a target that is not there leaves TargetId null.
                // SkipDomainPhytoUsesUpdate is set to true on this filter.
                TargetDalService targetDalService = new TargetDalService();

                // Add Targets in Domain if nescessary
                targetDalService.AddDomainTargets(new TargetFilter()
                {
                    NationalIds = nationalIds,
                    PhytoUseSource = filter.PhytoUseSource,
                    FilterInfoLevels = filter.FilterInfoLevels,
                    SkipDomainPhytoUsesUpdate = true
                }, connectLocal, result);

                // Violations recorded by AddDomainTargets into the shared result stop the INSERT
                // from running.
                if ((result.HasViolations() == false))
                {
                    using SqlCommand command = connectLocal.CreateSqlCommand(query);

                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // The list is passed as a table parameter named @NationalIds, which each
                    // filter reads with SELECT Id FROM @NationalIds.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@NationalIds", nationalIds));

                    // Applies the SyncConcept context to the command before it runs.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                    command.ExecuteNonQuery();
                }

                // If the scope is not completed, it rolls back when disposed, and that includes
                // any targets added above.
                if ((result.HasViolations() == false))
                {
                    transactionScope.Complete();
                }
            }
            catch (SqlException exception)
            {
                // The SqlException is turned into violations in result and is not rethrown, so
                // callers see the failure only through the returned result. The scope is left
                // uncompleted.
                SqlDataExceptionHandlerPhyto dataAnalyzeException = new SqlDataExceptionHandlerPhyto();
                dataAnalyzeException.Analyze(exception, result);
            }
            finally
            {
                // Runs whether or not an exception was raised, and hands back the local connection
                // together with the caller's connect.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }

        return result;
    }

    public BusinessResult UpdateDomainPhytoUses(List<Guid> nationalIds, PhytoUseFilter filter)
    {
        // Passes a null connect, so the scope option and the connection come from DalHelper's
        // handling of null.
        return this.UpdateDomainPhytoUses(nationalIds, filter, null);
    }

    /// <summary>
    /// Refreshes domain copies by deleting them and then re-adding them for the same ids and
    /// filter. The add runs only when the delete reported no violations, and its result replaces
    /// the delete's. An empty id list returns an empty result without calling either method.
    /// </summary>
    public BusinessResult UpdateDomainPhytoUses(List<Guid> nationalIds, PhytoUseFilter filter, Connect connect)
    {
        ParameterHelper.CheckNullParameter(filter, nameof(filter));
        ParameterHelper.CheckNullParameter(nationalIds, nameof(nationalIds));

        BusinessResult result = new BusinessResult();
        if (nationalIds.Count <= 0)
        {
            return result;
        }

        // The delete rethrows SqlExceptions, so a database error there propagates out of this
        // method rather than being returned.
        result = this.DeleteDomainPhytoUses(nationalIds, filter, connect);
        if ((result.HasViolations() == false))
        {
            result = this.AddDomainPhytoUses(nationalIds, filter, connect);
        }

        return result;
    }

    /// <summary>
    /// Deletes domain copies of phyto usages, picked by the same sources as the add. Unlike the
    /// add, it analyses any SqlException into a result and then rethrows it.
    /// </summary>
    private BusinessResult DeleteDomainPhytoUses(IReadOnlyCollection<Guid> nationalIds, PhytoUseFilter filter, Connect connect)
    {
        ParameterHelper.CheckNullParameter(filter, nameof(filter));
        ParameterHelper.CheckNullParameter(nationalIds, nameof(nationalIds));
        // The check receives whether FilterInfoLevels is BusinessViolationsRule.
        SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.BusinessViolationsRule);

        BusinessResult result = new BusinessResult();
        // An empty list returns an empty result without opening a transaction.
        if (nationalIds.Count == 0)
        {
            return result;
        }

        string query;
        switch (filter.PhytoUseSource)
        {
            case PhytoUseSource.Public:
                // Public removes every copy whose NationalId is one of the listed reference usage
                // ids, in all domains except the reference domain.
                query = @"DELETE PU FROM PV.PhytoUse PU
                                                WHERE PU.NationalId IN (SELECT Id FROM @Ids)
                                                AND PU.DomainId <> @LanlavikDomainId";
                break;
            // 1 : from the user supplies
            case PhytoUseSource.UserSupplies:
                // Deletes the current domain's usages that belong to its supplies whose
                // NationalSupplyId is listed. The second IN also requires that supply to be
                // locked. Both subqueries are correlated on the usage's own DomainId.
                query = @"DELETE FROM PV.PhytoUse WHERE PV.PhytoUse.PhytoSupplyId IN ( SELECT PV.Supply.Id
                                                                                    FROM PV.Supply
                                                                                    WHERE PV.Supply.DomainId = PV.PhytoUse.DomainId
                                                                                    AND PV.Supply.NationalSupplyId IN (SELECT Id FROM @Ids)
                                                                                    AND PV.Supply.DomainId = @DomainId
                                                                                    AND PV.Supply.DomainId <> @LanlavikDomainId)
                                            AND PV.PhytoUse.PhytoSupplyId IN ( SELECT PV.Supply.Id
                                                                                FROM PV.Supply
                                                                                WHERE PV.Supply.DomainId = PV.PhytoUse.DomainId
                                                                                AND PV.Supply.IsLocked = 1 );";
                break;
            // 2 : from the user crops
            case PhytoUseSource.UserCrops:
                // Here the first subquery matches usages by the domain crop's CropId where its
                // NationalCropId is listed. The second still limits the delete to usages of locked
                // supplies in the same domain.
                query = @"DELETE FROM PV.PhytoUse WHERE PV.PhytoUse.CropCropId IN ( SELECT PV.Crop.CropId
                                                                                FROM PV.Crop
                                                                                WHERE PV.Crop.DomainId = PV.PhytoUse.DomainId
                                                                                AND PV.Crop.NationalCropId IN (SELECT Id FROM @Ids)
                                                                                AND PV.Crop.DomainId = @DomainId
                                                                                AND PV.Crop.DomainId <> @LanlavikDomainId)
                                            AND PV.PhytoUse.PhytoSupplyId IN ( SELECT PV.Supply.Id
                                                                                FROM PV.Supply
                                                                                WHERE PV.Supply.DomainId = PV.PhytoUse.DomainId
                                                                                AND PV.Supply.IsLocked = 1 );";
                break;
            // 3 : from the user targets
            case PhytoUseSource.UserTargets:
                // Here the usage's TargetId must be the Id of a domain target whose NationalId is
                // listed, again only for locked supplies.
                query = @"DELETE FROM PV.PhytoUse WHERE PV.PhytoUse.TargetId IN ( SELECT PV.Target.Id
                                                                                FROM PV.Target
                                                                                WHERE PV.Target.DomainId = PV.PhytoUse.DomainId
                                                                                AND PV.Target.NationalId IN (SELECT Id FROM @Ids)
                                                                                AND PV.Target.DomainId = @DomainId
                                                                                AND PV.Target.DomainId <> @LanlavikDomainId)
                                            AND PV.PhytoUse.PhytoSupplyId IN ( SELECT PV.Supply.Id
                                                                                FROM PV.Supply
                                                                                WHERE PV.Supply.DomainId = PV.PhytoUse.DomainId
                                                                                AND PV.Supply.IsLocked = 1 );";
                break;
            // An unknown source returns the empty result before any transaction is opened.
            default:
                return result;
        }

        using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
        {
            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // The table parameter is named @Ids here, matching the delete queries, and not
                    // @NationalIds.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", nationalIds));

                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                    command.ExecuteNonQuery();
                }

                // result is new in this method, so the only violations it could hold here are ones
                // other parts of the code add. It completes unless there is a violation other than
                // the entity-reference using error.
                if (result.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                {
                    transactionScope.Complete();
                }
            }
            catch (SqlException exception)
            {
                // After the handler fills result, the exception is rethrown, so that result never
                // reaches the caller. The scope is disposed without completing, and the delete is
                // rolled back.
                SqlDataExceptionHandlerPhytoUse dataAnalyzeException = new SqlDataExceptionHandlerPhytoUse();
                dataAnalyzeException.Analyze(exception, result);

                throw;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }

        return result;
    }

    /// <summary>
    /// Saves one phyto's usage changes in a RequiresNew transaction on its own new connection:
    /// deletes first, then a uniqueness check, then adds, then updates. Each step runs only if the
    /// earlier ones left no violations. Any early exit or violation leaves the scope uncompleted,
    /// so all steps roll back together.
    /// </summary>
    public BusinessResult SavePhytoUses(Phyto phyto, PhytoUseCollection phytoUsesToAdd, PhytoUseCollection phytoUsesToUpdate,
                                    PhytoUseCollection phytoUsesToDelete, FilterInfoLevels filterInfosLevels)
    {
        BusinessResult result = new BusinessResult();

        using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
        {
            using (Connect connect = new Connect())
            {
                connect.Open();

                if (phytoUsesToDelete.IsNotNullOrEmpty())
                {
                    // The ids are the Ids of the usages being deleted, and DeletePhytoUses
                    // receives them as its id list under the Public source. For example, three
                    // usages to delete give three ids.
                    IEnumerable<Guid> nationalIds = phytoUsesToDelete.Select(item => item.Id);
                    if (nationalIds.IsNotNullOrEmpty())
                    {
                        result = this.DeletePhytoUses(nationalIds.ToList(), new PhytoUseFilter()
                        {
                            PhytoUseSource = PhytoUseSource.Public,
                            DataKinds = DataKinds.ApplicationData,
                            IsLockedOnly = false,
                            FilterInfoLevels = filterInfosLevels
                        }, connect);
                    }

                    // Returning here skips Complete, so disposing the scope rolls back the delete.
                    if (!result.IsSuccess)
                    {
                        return result;
                    }
                }

                // Added and updated usages are combined so that the uniqueness check sees the
                // final set of new and changed rows at once.
                PhytoUseCollection phytoUseCollection = new PhytoUseCollection();
                if (phytoUsesToAdd.IsNotNullOrEmpty())
                {
                    phytoUseCollection.AddRange(phytoUsesToAdd);
                }

                if (phytoUsesToUpdate.IsNotNullOrEmpty())
                {
                    phytoUseCollection.AddRange(phytoUsesToUpdate);
                }

                if (phytoUseCollection.Count > 0)
                {
                    // The check runs on a deep copy, so the caller's phyto keeps its own
                    // PhytoUses. Its result replaces the delete's result.
                    var cloneCopyPhyto = CloneableManager.DeepCopy(phyto);
                    cloneCopyPhyto.PhytoUses = phytoUseCollection;

                    result = PhytoRuleService.CheckPhytoUsesUnicity(cloneCopyPhyto, connect);
                }

                // When neither list has items, result remains whatever the delete returned.
                if (!result.HasViolations() && phytoUsesToAdd.IsNotNullOrEmpty())
                {
                    // Null entries are skipped when the numerator unit and phyto id are stamped
                    // from the parent phyto, but the list itself, nulls included, is passed on to
                    // AddPhytoUses.
                    foreach (PhytoUse phytoUse in phytoUsesToAdd.Where(p => p != null))
                    {
                        phytoUse.NumeratorUnitId = phyto.SupplyDescription.UnitId;
                        phytoUse.PhytoId = phyto.Id;
                    }

                    if (phytoUsesToAdd.Count > 0)
                    {
                        result = this.AddPhytoUses(phytoUsesToAdd, new PhytoUseFilter()
                        {
                            PhytoUseSource = PhytoUseSource.Public
                        }
                        , connect);
                    }
                }

                // Updates run only if the adds left no violations, and their result replaces the
                // earlier one.
                if (!result.HasViolations() && phytoUsesToUpdate.IsNotNullOrEmpty())
                {
                    foreach (PhytoUse phytoUse in phytoUsesToUpdate.Where(p => p != null))
                    {
                        phytoUse.NumeratorUnitId = phyto.SupplyDescription.UnitId;
                        phytoUse.PhytoId = phyto.Id;
                    }

                    if (phytoUsesToUpdate.Count > 0)
                    {
                        result = this.UpdatePhytoUses(phytoUsesToUpdate, new PhytoUseFilter()
                        {
                            PhytoUseSource = PhytoUseSource.Public
                        }
                         , connect);
                    }
                }

                // Complete is reached only after every earlier step succeeded, and it commits the
                // delete, add and update together.
                if (!result.HasViolations())
                {
                    transactionScope.Complete();
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Copies every treatment kind of the reference domain into the current domain with new Ids,
    /// and stores each source Id in NationalTreatmentKindId. AddDomainPhytoUses resolves treatment
    /// kinds through that column. Running it twice for the same domain inserts a second set, as the
    /// query has no existence check.
    /// </summary>
    public BusinessResult DuplicateTreatmentKind(Connect connect)
    {
        BusinessResult result = new BusinessResult();
        // Declared outside the try so the finally block can dispose it, even when getting the
        // connection throws.
        Connect connectLocal = null;

        using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
        {
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                const string query = @"INSERT INTO PV.TreatmentKind
                                                        (
                                                            Id,
                                                            DomainId,
                                                            NationalTreatmentKindId,
                                                            Name,
                                                            Code
                                                        )
                                                    SELECT
                                                            NEWID(),
                                                            @DomainId,
                                                            PV.TreatmentKind.Id,
                                                            PV.TreatmentKind.Name,
                                                            PV.TreatmentKind.Code
                                                    FROM PV.TreatmentKind
                                                    WHERE PV.TreatmentKind.DomainId = @LanlavikDomainId";

                using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.ExecuteNonQuery();
                }

                // Reached only if the INSERT did not throw. A SqlException skips it, so the scope
                // rolls back and the error is returned in result instead.
                transactionScope.Complete();
            }
            catch (SqlException exception)
            {
                var dataAnalyzeException = new SqlDataExceptionHandler<Unit>();
                dataAnalyzeException.Analyze(exception, result);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }

        return result;
    }

    /// <summary>
    /// Asks CommonRuleService to lock database pages for the given ids. Each pair names a table and
    /// the column in it that holds the supply or phyto id. Passing the ids through a HashSet drops
    /// any duplicates before the call.
    /// </summary>
    private BusinessResult LockPhytosPages(Connect connect, List<Guid> ids)
    {
        ParameterHelper.CheckNullParameter(connect, nameof(connect));
        ParameterHelper.CheckNullParameter(ids, nameof(ids));

        var result = new BusinessResult();
        var commonRuleService = new CommonRuleService();
        var profileToPdmId = new List<KeyValuePair<string, string>>();
        profileToPdmId.Add(new KeyValuePair<string, string>("PV.Supply", "Id"));
        profileToPdmId.Add(new KeyValuePair<string, string>("PV.Phyto", "PhytoId"));
        profileToPdmId.Add(new KeyValuePair<string, string>("PV.PhytoUse", "PhytoSupplyId"));

        commonRuleService.LockDatabasePages(profileToPdmId, new HashSet<Guid>(ids), DataKinds.ApplicationData, connect, result);
        return result;
    }
}
