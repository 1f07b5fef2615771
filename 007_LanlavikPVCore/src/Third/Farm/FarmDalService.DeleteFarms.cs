/*
 * Deletes farms together with the records that hang off them and off their farm groups, as one
 * ordered cascade. DeleteFarms is the entry point: it loads the farm groups and supports of the
 * given farms, works out which groups are left with no farms, and then removes farm-linked
 * concepts, then group-linked concepts, then (unless only supplies are being deleted) the farm
 * rows and their linked tables. A single BusinessResult is passed through the helpers. Most
 * helpers return at once when it already holds violations, so a failure stops the remaining steps.
 * Each database session is completed only while that result is still successful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Third.Farm
{
    public partial class FarmDalService : ThirdDalService, IFarmDataAccess
    {
        #region Delete

        /// <summary>
        /// Removes, in a fixed order, everything attached to farm groups that are about to
        /// disappear, and collects every outcome in one fresh result. A null or empty list returns
        /// an empty result without reading the filter, so a null filter is only dereferenced once
        /// there is at least one group id. Most helpers below check br themselves and do nothing
        /// after a violation. The calls that do not check br are guarded here explicitly.
        /// </summary>
        public static BusinessResult DeleteFarmGroupLinkedConcepts(List<Guid> farmGroupIdsToDelete, Common.Third.Farm.FarmFilter filter, Common.Third.Farm.FarmDeleteKind farmDeleteKind)
        {
            var br = new BusinessResult();
            // Null is a normal input here: DeleteFarms passes null when none of the farms had a
            // farm group.
            if (farmGroupIdsToDelete != null && farmGroupIdsToDelete.Count > 0)
            {
                DeleteActionsFromFarmGroupIds(farmGroupIdsToDelete, filter.FilterInfoLevels, br);
                DeleteEquipmentMaintenancesFromFarmGroupIds(farmGroupIdsToDelete, br);
                DeleteEquipmentsFromFarmGroupIds(farmGroupIdsToDelete, filter.FilterInfoLevels, br);
                // For a supplies-only delete, farm labors are kept. The farm-group rights are kept
                // as well, further down.
                if (farmDeleteKind != Common.Third.Farm.FarmDeleteKind.SuppliesDelete)
                {
                    DeleteFarmLaborsFromFarmGroupIds(farmGroupIdsToDelete, filter.FilterInfoLevels, br);
                }
                DeleteSoilAnalysisesFromFarmGroupIds(farmGroupIdsToDelete, filter.FilterInfoLevels, br);
                DeleteFertilizerDeliveryNotesFromFarmGroupIds(farmGroupIdsToDelete, br);
                DeleteExternalThirdsFromFarmGroupIds(farmGroupIdsToDelete, filter.FilterInfoLevels, br);
                DeleteSeedsFromFarmGroupIds(farmGroupIdsToDelete, filter.FilterInfoLevels, br);
                DeleteOtherSuppliesFromFarmGroupIds(farmGroupIdsToDelete, filter.FilterInfoLevels, br);
                DeleteFertilizersFromFarmGroupIds(farmGroupIdsToDelete, filter.FilterInfoLevels, br);
                if (!br.HasViolations())
                {
                    // This service call returns its own result, which is merged into br. It is
                    // made only if the earlier steps succeeded, because it does not receive br and
                    // cannot see their failures.
                    br.Merge(List.SupplyBatchNumber.SupplyBatchNumberDalService.DeleteFromFarmGroupIds(farmGroupIdsToDelete));
                }
                if (farmDeleteKind != Common.Third.Farm.FarmDeleteKind.SuppliesDelete && !br.HasViolations())
                {
                    // Receives br but is guarded here by the caller, so it runs only when nothing
                    // has failed so far.
                    Third.ThirdDalService.DeleteThirdFarmGroupRights(farmGroupIdsToDelete, Common.Third.DeleteThirdFarmGroupRightsLevel.FarmGroup, null, br);
                }
                DeleteIEAssociatedItemsFromFarmGroupIds(farmGroupIdsToDelete, br);
                if (!br.HasViolations())
                {
                    // DeleteHistory is given br but no early-exit check of its own, so the guard
                    // sits here; a null connection is passed, as with the other group-level calls.
                    Mobility.SyncDeviceHistoryService.DeleteHistory(Common.Mobility.SyncDeleteMode.Entirety, false, farmGroupIdsToDelete, null, br);
                }
                DeleteSecondaryObject(br, farmGroupIdsToDelete);
                DeleteReferencePointsFromFarmGroupIds(farmGroupIdsToDelete, filter.FilterInfoLevels, br);
                DeleteOperationPricesFromFarmGroupIds(farmGroupIdsToDelete, br);
                DeleteExclusionCause(br, farmGroupIdsToDelete, filter);
                DeleteSpotifarmAccounts(farmGroupIdsToDelete, br);
                DeleteFarmLaborTeamFromFarmGroupIds(farmGroupIdsToDelete, br);
            }
            return br;
        }
        /// <summary>
        /// Each "…FromFarmGroupIds" helper follows the same pattern: skip when br already has
        /// violations, then fetch the ids of one concept by table and id column for the given
        /// groups, passing a null connection, and hand them to that concept's own delete service.
        /// The delete service is skipped when no id comes back. Count is read without a null test,
        /// so a null list from GetFarmGroupConceptIds would throw here.
        /// </summary>
        private static void DeleteOperationPricesFromFarmGroupIds(List<Guid> farmGroupIdsToDelete, BusinessResult br)
        {
            if (br.HasViolations()) { return; }
            var operationPriceIds = GetFarmGroupConceptIds("PV.OperationPrice", "Id", farmGroupIdsToDelete, null, br);
            if (operationPriceIds.Count > 0)
            {
                br.Merge(Economic.Operation.OperationPriceDalService.DeleteFromConcept(operationPriceIds));
            }
        }
        private static void DeleteReferencePointsFromFarmGroupIds(List<Guid> farmGroupIdsToDelete, Common.BusinessFilter.FilterInfoLevels infoLevels, BusinessResult br)
        {
            if (br.HasViolations()) { return; }
            var referencePointIds = GetFarmGroupConceptIds("PV.ReferencePoint", "Id", farmGroupIdsToDelete, null, br);
            if (referencePointIds.Count > 0)
            {
                // The filter is built only to carry the caller's info levels into the reference
                // point delete.
                br.Merge(new Guidance.ReferencePointDalService().DeleteReferencePoints(new Common.Guidance.ReferencePointFilter()
                {
                    FilterInfoLevels = infoLevels,
                }, referencePointIds));
            }
        }
        private static void DeleteIEAssociatedItemsFromFarmGroupIds(List<Guid> farmGroupIdsToDelete, BusinessResult br)
        {
            if (br.HasViolations()) { return; }
            var ieAssociatedItemIds = GetFarmGroupConceptIds("PV.IEAssociatedItem", "Id", farmGroupIdsToDelete, null, br);
            if (ieAssociatedItemIds.Count > 0)
            {
                // Failures are written straight into br by DeleteAssociations rather than merged
                // from a returned result.
                Import.IEDalService.DeleteAssociations(Import.DeleteMode.FromFarmGroupIds, ieAssociatedItemIds, Common.Concept.None, null, br);
            }
        }
        private static void DeleteFertilizersFromFarmGroupIds(List<Guid> farmGroupIdsToDelete, Common.BusinessFilter.FilterInfoLevels infoLevels, BusinessResult br)
        {
            if (br.HasViolations()) { return; }
            // For this concept the id column is FertilizerId, not Id, so the ids returned are
            // whatever that column holds.
            var ids = GetFarmGroupConceptIds("PV.Fertilizer", "FertilizerId", farmGroupIdsToDelete, null, br);
            if (ids.Count > 0)
            {
                br.Merge(new Supply.Fertilizer.FertilizerDalService().DeleteFertilizers(ids, new Common.Supply.Fertilizer.FertilizerFilter()
                {
                    FilterInfoLevels = infoLevels,
                }));
            }
        }
        private static void DeleteOtherSuppliesFromFarmGroupIds(List<Guid> farmGroupIdsToDelete, Common.BusinessFilter.FilterInfoLevels infoLevels, BusinessResult br)
        {
            if (br.HasViolations()) { return; }
            var ids = GetFarmGroupConceptIds("PV.OtherSupply", "SupplyId", farmGroupIdsToDelete, null, br);
            if (ids.Count > 0)
            {
                br.Merge(new Supply.OtherSupply.OtherSupplyDalService().DeleteOtherSupplies(ids, new Common.Supply.OtherSupply.OtherSupplyFilter()
                {
                    FilterInfoLevels = infoLevels,
                }));
            }
        }
        private static void DeleteSeedsFromFarmGroupIds(List<Guid> farmGroupIdsToDelete, Common.BusinessFilter.FilterInfoLevels infoLevels, BusinessResult br)
        {
            if (br.HasViolations()) { return; }
            var ids = GetFarmGroupConceptIds("PV.Seed", "SeedId", farmGroupIdsToDelete, null, br);
            if (ids.Count > 0)
            {
                // DeleteScope.Entirety is passed, so seeds go through the same scope that is used
                // for external thirds and farm labors below.
                br.Merge(new Supply.Seed.SeedDalService().DeleteSeeds(ids,
                    Common.DeleteScope.Entirety,
                    new Common.Supply.Seed.SeedFilter() { FilterInfoLevels = infoLevels }));
            }
        }
        private static void DeleteExternalThirdsFromFarmGroupIds(List<Guid> farmGroupIdsToDelete, Common.BusinessFilter.FilterInfoLevels infoLevels, BusinessResult br)
        {
            if (br.HasViolations()) { return; }
            var ids = GetFarmGroupConceptIds("PV.ExternalThird", "ExternalThirdId", farmGroupIdsToDelete, null, br);
            if (ids.Count > 0)
            {
                // The three Delete* flags are set to false on this instance before the delete
                // runs. The method writes into br and has no return value to merge.
                new ExternalThird.ExternalThirdDalService()
                {
                    DeleteAdvice = false,
                    DeleteOADValidating = false,
                    DeleteOADPhytoValidating = false
                }.DeleteExternalThirds(ids, new Common.Third.ExternalThird.ExternalThirdFilter() { FilterInfoLevels = infoLevels, }, Common.DeleteScope.Entirety, br);
            }
        }
        private static void DeleteFertilizerDeliveryNotesFromFarmGroupIds(List<Guid> farmGroupIdsToDelete, BusinessResult br)
        {
            if (br.HasViolations()) { return; }
            var ids = GetFarmGroupConceptIds("PV.FertilizerDeliveryNote", "Id", farmGroupIdsToDelete, null, br);
            if (ids.Count > 0)
            {
                br.Merge(Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteDalService.DeleteFertilizerDeliveryNotes(ids));
            }
        }
        private static void DeleteSoilAnalysisesFromFarmGroupIds(List<Guid> farmGroupIdsToDelete, Common.BusinessFilter.FilterInfoLevels infoLevels, BusinessResult br)
        {
            if (br.HasViolations()) { return; }
            var ids = GetFarmGroupConceptIds("PV.SoilAnalysis", "Id", farmGroupIdsToDelete, null, br);
            if (ids.Count > 0)
            {
                br.Merge(new Analysis.SoilAnalysis.SoilAnalysisDalService().DeleteSoilAnalyses(new Common.Analysis.SoilAnalysis.SoilAnalysisFilter() { FilterInfoLevels = infoLevels }, ids));
            }
        }
        private static void DeleteFarmLaborsFromFarmGroupIds(List<Guid> farmGroupIdsToDelete, Common.BusinessFilter.FilterInfoLevels infoLevels, BusinessResult br)
        {
            if (br.HasViolations()) { return; }
            var ids = GetFarmGroupConceptIds("PV.FarmLabor", "FarmLaborId", farmGroupIdsToDelete, null, br);
            if (ids.Count > 0)
            {
                // Configured like the external third delete above: the three Delete* flags are
                // off, the scope is Entirety, and failures land directly in br.
                new FarmLabor.FarmLaborDalService()
                {
                    DeleteAdvice = false,
                    DeleteOADValidating = false,
                    DeleteOADPhytoValidating = false
                }.DeleteFarmLabors(new Common.Third.FarmLabor.FarmLaborFilter() { FilterInfoLevels = infoLevels }, ids, Common.DeleteScope.Entirety, br);
            }
        }
        private static void DeleteEquipmentsFromFarmGroupIds(List<Guid> farmGroupIdsToDelete, Common.BusinessFilter.FilterInfoLevels infoLevels, BusinessResult br)
        {
            if (br.HasViolations()) { return; }
            var equipmentIds = GetFarmGroupConceptIds("PV.Equipment", "Id", farmGroupIdsToDelete, null, br);
            if (equipmentIds.Count > 0)
            {
                br.Merge(new Equipment.EquipmentDalService().DeleteEquipments(new Common.Equipment.EquipmentFilter() { FilterInfoLevels = infoLevels, }, equipmentIds));
            }
        }
        /// <summary>
        /// Unlike its siblings, this helper tests IsSuccess instead of HasViolations, and it goes
        /// through a DAL object that shares br rather than through GetFarmGroupConceptIds.
        /// </summary>
        private static void DeleteEquipmentMaintenancesFromFarmGroupIds(List<Guid> farmGroupIdsToDelete, BusinessResult br)
        {
            if (br.IsSuccess == false) { return; }
            var dalEquipment = new Equipment.EquipmentMaintenanceDAL()
            {
                BR = br,
                Connect = null
            };
            var equipmentIds = dalEquipment.LoadFarmGroupEquipmentMaintenanceIds(farmGroupIdsToDelete);
            // The null-conditional test is false both for a null list and for an empty one, so
            // neither reaches Delete.
            if (equipmentIds?.Count > 0)
            {
                // Checked again because LoadFarmGroupEquipmentMaintenanceIds writes into the same
                // br and may have recorded a failure while loading.
                if (br.IsSuccess == true)
                {
                    dalEquipment.Delete(equipmentIds);
                }
            }
        }
        private static void DeleteActionsFromFarmGroupIds(List<Guid> farmGroupIdsToDelete, Common.BusinessFilter.FilterInfoLevels infoLevels, BusinessResult br)
        {
            if (br.HasViolations()) { return; }
            var actionIds = GetFarmGroupConceptIds("PV.Action", "Id", farmGroupIdsToDelete, null, br);
            if (actionIds.Count > 0)
            {
                // Calls DeleteActions with true and ActionDeleteMode.Entirety, a null connection
                // and br. Actions are the first concept removed in the cascade.
                new Action.ActionDalService().DeleteActions(actionIds, true, Common.Action.ActionDeleteMode.Entirety, new Common.Action.ActionFilter()
                {
                    FilterInfoLevels = infoLevels,
                }, null, br);
            }
        }
        /// <summary>
        /// Runs DeleteFarmsFromFarmIdsQuery in its own session, or in the caller's connection when
        /// one is passed, which is how DeleteFarmsWithLinkedTables keeps it inside one unit of
        /// work. The farm ids go in as a table-valued parameter, next to the current domain id.
        /// </summary>
        public static BusinessResult DeleteFarmsFromFarmIds(IEnumerable<Guid> farmIds, Data.ConnectBase connect)
        {
            var br = new BusinessResult();
            using (var session = new Common.DalTools.DataAccessSession<SqlDataExceptionHandlerFarm>(connect, br))
            {
                using (var cmd = session.CreateSqlCommand(DeleteFarmsFromFarmIdsQuery))
                {
                    cmd.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));

                    // UseContextInQuery adds the sync context for SyncConcept to this command. The
                    // support delete below has no such call.
                    Common.Sync.SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                    cmd.ExecuteNonQuery();
                }

                // Complete is what commits the session; if the command recorded a failure in br,
                // the session is disposed without it.
                if (br.IsSuccess == true)
                {
                    session.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Same shape as DeleteFarmsFromFarmIds, but for support rows and without the sync context.
        /// </summary>
        public static BusinessResult DeleteSupportsFromSupportIds(IEnumerable<Guid> supportIds, Data.ConnectBase connect)
        {
            var br = new BusinessResult();
            using (var session = new Common.DalTools.DataAccessSession<SqlDataExceptionHandlerFarm>(connect, br))
            {
                using (var cmd = session.CreateSqlCommand(DeleteSupportsFromFarmIdsQuery))
                {
                    cmd.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));
                    cmd.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    cmd.ExecuteNonQuery();
                }

                if (br.IsSuccess == true)
                {
                    session.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Deletes the farm rows and the tables tied to them inside a single session. The session
        /// is opened with a null connection, and every nested call gets session.Connection so it
        /// joins that same session. Order: cuaderno info, farms, map aspects, thirds, the emptied
        /// farm groups, supports, then renaming the groups that remain. Every early return leaves
        /// the session uncompleted, and Complete is reached only when no step has reported a
        /// violation.
        /// </summary>
        public BusinessResult DeleteFarmsWithLinkedTables(List<Guid> farmIds, List<Guid> farmGroupIdsToDelete, List<Guid> supportIds, List<Guid> remainingFarmGroupIds, Common.Third.Farm.FarmFilter filter)
        {
            var br = new BusinessResult();
            using (var session = new Common.DalTools.DataAccessSession<SqlDataExceptionHandlerFarm>(null, br))
            {
                var cuadernoInfoDal = new Third.Farm.Cuaderno.CuadernoInfoDAL()
                {
                    BR = br,
                    Connect = session.Connection
                };
                cuadernoInfoDal.Delete(farmIds);
                // This first check uses IsSuccess because CuadernoInfoDAL reports through the
                // shared BR; the later checks use HasViolations after merging results.
                if (br.IsSuccess == false)
                {
                    return br;
                }

                br.Merge(DeleteFarmsFromFarmIds(farmIds, session.Connection));
                if (br.HasViolations()) { return br; }

                // The aspect ids are read through the shared connection after the farm delete
                // above, so they come from the same session state.
                var aspectIds = GetAspectIds(farmIds, session.Connection as Progiciel.Data.Connect);
                if (aspectIds.IsNullOrEmpty() == false)
                {
                    // DeleteAspects writes into a separate result, which is then merged into br.
                    var aspectDalBr = new BusinessResult();
                    Map.Representation.AspectDalService.DeleteAspects(
                    aspectIds,
                     session.Connection as Progiciel.Data.Connect, aspectDalBr);

                    br.Merge(aspectDalBr);
                }
                if (br.HasViolations()) { return br; }

                DeleteThirds(farmIds, session.Connection, br);
                if (br.HasViolations()) { return br; }

                if (farmGroupIdsToDelete.IsNullOrEmpty() == false)
                {
                    // The HashSet removes repeated group ids before DeleteFarmGroups enumerates
                    // them several times.
                    br.Merge(DeleteFarmGroups(new HashSet<Guid>(farmGroupIdsToDelete), filter, session.Connection));
                }
                if (br.HasViolations()) { return br; }

                if (supportIds != null && supportIds.Count > 0)
                {
                    br.Merge(DeleteSupportsFromSupportIds(supportIds, session.Connection));
                }
                if (br.HasViolations()) { return br; }

                // Runs only after every delete succeeded; its failures go into br and block
                // Complete just below.
                UpdateFarmGroupName(remainingFarmGroupIds, session.Connection as Progiciel.Data.Connect, br);

                if (br.HasViolations() == false)
                {
                    session.Complete();
                }

            }

            return br;
        }
        /// <summary>
        /// Public entry point: it validates its arguments, resolves the affected groups and
        /// supports, and then runs the cascade. Each stage stops at the first failure. With
        /// FarmDeleteKind.SuppliesDelete only the linked concepts are removed, and the farm rows,
        /// farm groups and supports are left in place.
        /// </summary>
        public BusinessResult DeleteFarms(Common.Third.Farm.FarmFilter farmFilter, List<Guid> farmIds, Common.Third.Farm.FarmDeleteKind farmDeleteKind)
        {
            Common.ParameterHelper.CheckNullParameter(farmIds, nameof(farmIds));
            Common.ParameterHelper.CheckNullParameter(farmFilter, nameof(farmFilter));
            // Passes the check a flag that is true only when every bit of LIAI_REPEID_PERS is set
            // in the filter's info levels.
            Common.Sync.SyncSqlQueryService.CheckSyncNullParameter((farmFilter.FilterInfoLevels & Common.BusinessFilter.FilterInfoLevels.LIAI_REPEID_PERS) == Common.BusinessFilter.FilterInfoLevels.LIAI_REPEID_PERS);
            var br = new BusinessResult();
            // An empty list returns a successful empty result before any database read.
            if (farmIds.Count == 0)
            {
                return br;
            }
            var farmGroupIdsByFarmId = LoadFarmGroupIdsFromFarmIds(farmIds);
            br.Merge(farmGroupIdsByFarmId);
            if (!br.IsSuccess) { return br; }
            // If several farms share a group, this list can hold that group id more than once.
            var farmGroupIds = farmGroupIdsByFarmId.Value.Values.ToList();

            var supportIdsByFarmId = LoadSupportIdsFromFarmIds(farmIds);
            br.Merge(supportIdsByFarmId); if (!br.IsSuccess) { return br; }
            var supportIds = supportIdsByFarmId.Value.Values.ToList();

            List<Guid> remainingFarmGroupIds = new List<Guid>();
            if (farmGroupIds.Count > 0)
            {
                // Only queried when at least one group was found. Otherwise remainingFarmGroupIds
                // stays an empty list, and DeleteFarmsWithLinkedTables still gets a non-null list
                // for its rename step.
                var result = LoadRemainingFarmGroupIds(farmIds, farmGroupIds);
                br.Merge(result); if (!br.IsSuccess) { return br; }
                remainingFarmGroupIds = result.Value;
            }
            // Stays null when no farm had a group. Both consumers accept null:
            // DeleteFarmGroupLinkedConcepts returns at once, and DeleteFarmsWithLinkedTables tests
            // with IsNullOrEmpty.
            List<Guid> farmGroupIdsToDelete = null;
            if (farmGroupIds.Count > 0)
            {
                if (remainingFarmGroupIds != null && remainingFarmGroupIds.Count > 0)
                {
                    // Example: if farms A and B are in group G1 and farm C is in G2, deleting A
                    // and C gives [G1, G2]; if LoadRemainingFarmGroupIds returns [G1], this yields
                    // [G2], so G1 and its data are kept. Except also drops duplicates, which the
                    // else branch does not.
                    farmGroupIdsToDelete = farmGroupIds.Except(remainingFarmGroupIds).ToList();
                }
                else
                {
                    farmGroupIdsToDelete = farmGroupIds;
                }
            }

            // Farm-level concepts go first and group-level ones second, and the rows themselves
            // are removed last, after both have succeeded.
            br.Merge(DeleteFarmLinkedConcepts(farmIds, farmFilter, farmDeleteKind));
            if (br.HasViolations()) { return br; }

            br.Merge(DeleteFarmGroupLinkedConcepts(farmGroupIdsToDelete, farmFilter, farmDeleteKind));
            if (br.HasViolations()) { return br; }

            if (farmDeleteKind != Common.Third.Farm.FarmDeleteKind.SuppliesDelete)
            {
                br.Merge(DeleteFarmsWithLinkedTables(farmIds, farmGroupIdsToDelete, supportIds, remainingFarmGroupIds, farmFilter));
            }

            return br;
        }
        /// <summary>
        /// Supprimer les PERs
        /// </summary>
        public static void DeleteFarmPERs(Data.ConnectBase connect, List<Guid> farmPERIds, BusinessResult br)
        {
            Common.ParameterHelper.CheckNullParameter(farmPERIds, nameof(farmPERIds));
            using (var session = new Common.DalTools.DataAccessSession<Common.DalTools.SqlDataExceptionHandler<object>>(connect, br))
            {
                // Rows are matched on their Id and limited to the current domain, so ids from
                // another domain are not affected.
                var queryString = @"DELETE FROM PV.FarmPER
                                   WHERE PV.FarmPER.Id IN (SELECT Id FROM @perIds)
                                    AND PV.FarmPER.DomainId = @DomainId";
                using (var cmd = session.CreateSqlCommand(queryString))
                {
                    cmd.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@perIds", farmPERIds));
                    cmd.ExecuteNonQuery();
                }
                // The caller's br decides the commit, so a failure already in br before the call
                // also stops this delete from completing.
                if (br.IsSuccess == true)
                {
                    session.Complete();
                }
            }
        }
        /// <summary>
        /// Supprimer les PLVHs
        /// </summary>
        public static void DeleteFarmPLVHs(Data.ConnectBase connect, List<Guid> farmPLVHIds, BusinessResult br)
        {
            Common.ParameterHelper.CheckNullParameter(farmPLVHIds, nameof(farmPLVHIds));
            using (var session = new Common.DalTools.DataAccessSession<Common.DalTools.SqlDataExceptionHandler<object>>(connect, br))
            {
                // This query matches rows by their FarmId column against the passed ids, again
                // limited to the current domain.
                var queryString = @"DELETE FROM PV.FarmPLVH
                                   WHERE PV.FarmPLVH.FarmId IN (SELECT Id FROM @plvhIds)
                                    AND PV.FarmPLVH.DomainId = @DomainId";
                using (var cmd = session.CreateSqlCommand(queryString))
                {
                    cmd.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@plvhIds", farmPLVHIds));
                    cmd.ExecuteNonQuery();
                }
                if (br.IsSuccess == true)
                {
                    session.Complete();
                }
            }
        }
        /// <summary>
        /// Deletes farm groups and their dependent settings inside one session, using the caller's
        /// connection when one is given. The filter is checked before the empty-list test, and an
        /// empty or null list then returns an empty result.
        /// </summary>
        public static BusinessResult DeleteFarmGroups(IEnumerable<Guid> farmGroupIds, Common.Third.Farm.FarmFilter farmFilter, Data.ConnectBase connect)
        {
            Common.ParameterHelper.CheckNullParameter(farmFilter, nameof(farmFilter));
            var br = new BusinessResult();
            if (EnumerableHelper.IsNullOrEmpty(farmGroupIds))
            {
                return br;
            }
            using (var session = new Common.DalTools.DataAccessSession<SqlDataExceptionHandlerFarmGroup>(connect, br))
            {
                List<Guid> ids;

                // Only with MergeLevel.PreservingParcel does this method itself clear operation
                // prices, import associations, sync history and farm-group rights, all through
                // this session's connection. Other merge levels skip these four steps here.
                if (farmFilter.MergeLevel == Common.Third.MergeFarmGroup.MergeLevel.PreservingParcel)
                {
                    if (br.HasViolations() == false)
                    {
                        // farmGroupIds is materialized again with ToList for each call, because
                        // the helpers take a List while the parameter is an IEnumerable.
                        ids = GetFarmGroupConceptIds("PV.OperationPrice", "Id", farmGroupIds.ToList(), session.Connection as Progiciel.Data.Connect, br);
                        if (ids.IsNullOrEmpty() == false)
                        {
                            br.Merge(Economic.Operation.OperationPriceDalService.DeleteFromConcept(ids, "Id", session.Connection as Progiciel.Data.Connect));
                        }
                    }

                    if (br.HasViolations() == false)
                    {
                        ids = GetFarmGroupConceptIds("PV.IEAssociatedItem", "Id", farmGroupIds.ToList(), session.Connection as Progiciel.Data.Connect, br);
                        if (ids.IsNotNullOrEmpty())
                        {
                            Import.IEDalService.DeleteAssociations(Import.DeleteMode.FromFarmGroupIds, ids, Common.Concept.None, session.Connection as Progiciel.Data.Connect, br);
                        }
                    }
                    if (br.HasViolations() == false)
                    {
                        Mobility.SyncDeviceHistoryService.DeleteHistory(Common.Mobility.SyncDeleteMode.Entirety, false, farmGroupIds.ToList(), session.Connection as Progiciel.Data.Connect, br);
                    }
                    if (br.HasViolations() == false)
                    {
                        Third.ThirdDalService.DeleteThirdFarmGroupRights(farmGroupIds.ToList(), Common.Third.DeleteThirdFarmGroupRightsLevel.FarmGroup, session.Connection as Progiciel.Data.Connect, br);
                    }
                }

                // Returning inside the using block disposes the session without Complete.
                if (br.IsSuccess == false) { return br; }

                br.Merge(DeleteFarmGroupLastSyncVersions(farmGroupIds.ToList(), session.Connection));

                if (br.IsSuccess == false) { return br; }

                // This call is not given br, so only the two calls after it can make the check
                // below fail.
                Settings.SyncSettingsDalService.DeleteFromFarmGroupIds(farmGroupIds, session.Connection);
                WelmeTo.WelmeToUserDalService.DeleteFromFarmGroupIds(farmGroupIds, session.Connection, br);
                Common.Notification.NotificationDalService.DeleteFirebaseIds(farmGroupIds.ToList(), session.Connection, br);

                if (br.IsSuccess == false) { return br; }

                var query = @"DELETE FarmGroup 
                                                        FROM PV.FarmGroup 
                                                        WHERE PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds) 
                                                        AND PV.FarmGroup.DomainId = @DomainId;";
                using (var cmd = session.CreateSqlCommand(query))
                {
                    // The domain id is set with SetParam here, rather than through
                    // CreateDomainIdParameter as in the other deletes.
                    cmd.SetParam("@DomainId", Common.DalTools.SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                    cmd.ExecuteNonQuery();
                }

                if (br.IsSuccess == true)
                {
                    session.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Deletes secondary map objects for the given groups in a session built from br alone,
        /// while the service writes its failures into the same br. The filter carries the group ids
        /// in its default settings, with ManagerRight as the sheet right link level. The session is
        /// completed only if br is still successful afterwards.
        /// </summary>
        private static void DeleteSecondaryObject(BusinessResult br, List<Guid> farmGroupIds)
        {
            if (br.HasViolations()) { return; }
            using (var session = new Common.DalTools.DataAccessSession<Common.DalTools.SqlDataExceptionHandler<object>>(br))
            {
                var dalService = new Core.Map.Secondary.SecondaryObjectDalService();
                dalService.Connect = session.Connection as Progiciel.Data.Connect;
                dalService.Br = br;
                var filterSecObject = new Common.Map.Secondary.SecondaryObjectFilter();
                filterSecObject.DefaultFilterSettings = new Common.Settings.DefaultFilterSettings();
                filterSecObject.DefaultFilterSettings.FarmGroupIds = farmGroupIds;
                filterSecObject.SheetRightLinkLevel = Common.Right.RightLinkLevel.ManagerRight;
                dalService.Delete(filterSecObject);

                if (br.IsSuccess == true)
                {
                    session.Complete();
                }
            }
        }
        #endregion
    }
}
