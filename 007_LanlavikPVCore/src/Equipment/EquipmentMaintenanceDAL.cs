/*
 * Reads and writes equipment maintenance rows in PV.EquipmentMaintenance together with their farm
 * labor, supply, supplier and depreciation details. Writes stage the incoming maintenances in a
 * #EM temporary table and then insert, update or merge from it in a single statement, after which
 * the detail DALs save each child collection on the same connection. The session-based operations
 * open a DataAccessSession on Connect, pass the shared BR result to every helper and nested DAL,
 * and complete the session only while BR still reports success. Deletes and updates invalidate
 * dependent economic data while the old rows are still stored, and adds and updates invalidate it
 * again once the new rows are written. Loads run one main query and then attach detail objects to
 * each maintenance.
 */
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Equipment.Invalidater;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Equipments;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using EquipmentMaintenance = Lanlavik.PV.Common.Equipment.EquipmentMaintenance;
using EquipmentMaintenanceFarmLabor = Lanlavik.PV.Common.Equipment.EquipmentMaintenanceFarmLabor;
using EquipmentMaintenanceSupply = Lanlavik.PV.Common.Equipment.EquipmentMaintenanceSupply;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Holds no state beyond Connect and BR, so methods create nested instances bound to
    /// session.Connection and sharing BR whenever a sub-operation must run inside the current
    /// session.
    /// </summary>
    public class EquipmentMaintenanceDAL
    {
        /// <summary>
        /// Shared business result: every helper and nested DAL receives this same instance, and the
        /// methods check IsSuccess to decide whether to go on and whether to complete their
        /// session.
        /// </summary>
        public Lanlavik.Data.BusinessResult BR { get; set; }

        /// <summary>
        /// Connection used to open each DataAccessSession; nested DALs are given session.Connection
        /// instead, so their work runs on the same connection as the caller.
        /// </summary>
        public Lanlavik.Data.ConnectBase Connect { get; set; }

        /// <summary>
        /// Passed to SyncSqlQueryService.UseContextInQuery on each statement that changes
        /// PV.EquipmentMaintenance: delete, merge, update and add.
        /// </summary>
        private static readonly SyncConcept SyncConcept = SyncConcept.EquipmentMaintenances;

        /// <summary>
        /// Executed once per maintenance by GetTempTable to fill #EM. Its column list must stay in
        /// step with the #EM definition there and with the three write queries below.
        /// </summary>
        private const string PopulateTempTable = @"
INSERT INTO #EM
(Id, DomainId, HarvestYearId, EquipmentId, EquipmentMaintenanceStatusId, OperationId, StartingDate, Duration, Comment, OrderDate)
VALUES (@Id, @DomainId, @HarvestYearId, @EquipmentId, @EquipmentMaintenanceStatusId, @OperationId, @StartingDate, @Duration, @Comment, @OrderDate);";

        /// <summary>
        /// Upserts #EM into the main table, keyed on DomainId plus Id. HOLDLOCK keeps the match
        /// check and the insert under one range lock, so two concurrent merges of the same new Id
        /// cannot both take the insert branch. DomainId is not in the update list because it is
        /// part of the match key.
        /// </summary>
        private const string MergeQuery = @"
MERGE INTO PV.EquipmentMaintenance WITH (HOLDLOCK) EM
USING #EM AS SOURCE
ON (SOURCE.DomainId = EM.DomainId AND SOURCE.Id = EM.Id)
WHEN NOT MATCHED THEN
    INSERT (Id, HarvestYearId, EquipmentId, DomainId, EquipmentMaintenanceStatusId, OperationId, StartingDate, Duration, Comment, OrderDate)
    VALUES (Id, HarvestYearId, EquipmentId, DomainId, EquipmentMaintenanceStatusId, OperationId, StartingDate, Duration, Comment, OrderDate)
WHEN MATCHED THEN
    UPDATE SET
    HarvestYearId = SOURCE.HarvestYearId,
    EquipmentId = SOURCE.EquipmentId,
    EquipmentMaintenanceStatusId = SOURCE.EquipmentMaintenanceStatusId,
    OperationId = SOURCE.OperationId,
    StartingDate = SOURCE.StartingDate,
    Duration = SOURCE.Duration,
    Comment = SOURCE.Comment,
    OrderDate = SOURCE.OrderDate
;";

        /// <summary>
        /// Updates only rows that already exist for both the Id and the current domain. Unlike
        /// MergeQuery, a #EM row with no match is ignored rather than inserted.
        /// </summary>
        private const string UpdateQuery = @" 
UPDATE EM
SET EM.HarvestYearId = EMT.HarvestYearId
, EM.EquipmentId = EMT.EquipmentId
, EM.EquipmentMaintenanceStatusId = EMT.EquipmentMaintenanceStatusId
, EM.OperationId = EMT.OperationId
, EM.StartingDate = EMT.StartingDate
, EM.Duration = EMT.Duration
, EM.Comment = EMT.Comment
, EM.OrderDate = EMT.OrderDate
FROM PV.EquipmentMaintenance EM
INNER JOIN #EM EMT ON EM.Id = EMT.Id AND EM.DomainId = EMT.DomainId
WHERE EM.DomainId = @DomainId;";

        /// <summary>
        /// Copies every #EM row with no existence check. Use MergeQuery when some rows may already
        /// be stored.
        /// </summary>
        private const string AddQuery = @"INSERT INTO PV.EquipmentMaintenance 
(Id, DomainId, HarvestYearId, EquipmentId, EquipmentMaintenanceStatusId, OperationId, StartingDate, Duration, Comment, OrderDate)
SELECT Id, DomainId, HarvestYearId, EquipmentId, EquipmentMaintenanceStatusId, OperationId, StartingDate, Duration, Comment, OrderDate
FROM #EM;";

        public void Delete(IList<Guid> ids)
        {
            // An empty list returns before a session is opened, so no invalidation and no detail
            // deletes run.
            if (ids.Count == 0)
            {
                return;
            }
            // Removes only the listed Ids within the current domain, matched through the
            // @EquipmentMaintenanceIds table parameter.
            var deleteQuery = @"
DELETE EM 
FROM PV.EquipmentMaintenance EM
INNER JOIN @EquipmentMaintenanceIds Temp ON EM.Id = Temp.Id AND EM.DomainId = @DomainId
WHERE EM.DomainId = @DomainId;";
            using (var session = new PV.Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(Connect, BR))
            {
                // The invalidater gets its own copy of the id list.
                var invalidater = new EquipmentMaintenanceInvalidater(BR, session.Connection);
                invalidater.DeleteExecute(new List<Guid>(ids));

                // The InvalidateEconomic query joins PV.EquipmentMaintenance to find the affected
                // farm groups and harvest years, so it must run before the parent rows are
                // deleted; run afterwards, it would find nothing.
                InvalidateEconomic(ids, session.Connection, BR);

                // Detail rows go first: farm labor, then supplier, then supply batch numbers
                // before the supplies themselves, then depreciation. Each DAL works on
                // session.Connection and reports into the same BR, and the parent rows are deleted
                // last.
                var equipmentMaintenanceFarmLaborDal = new EquipmentMaintenanceFarmLaborDAL() { Connect = session.Connection, BR = BR };
                equipmentMaintenanceFarmLaborDal.Delete(ids);

                var equipmentMaintenanceSupplierDal = new EquipmentMaintenanceSupplierDAL() { Connect = session.Connection, BR = BR };
                equipmentMaintenanceSupplierDal.Delete(ids);

                var equipmentMaintenanceSupplyDal = new EquipmentMaintenanceSupplyDAL() { Connect = session.Connection, BR = BR };
                equipmentMaintenanceSupplyDal.DeleteSupplyBatchNumbers(ids);
                equipmentMaintenanceSupplyDal.Delete(ids);

                EquipmentMaintenanceDepreciationDal.Delete(ids, session.Connection, BR);

                // The parent delete runs only if every invalidation and detail delete left BR
                // successful.
                if (BR.IsSuccess)
                {
                    using (var command = session.CreateSqlCommand(deleteQuery))
                    {
                        command.Parameters.Add(PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@EquipmentMaintenanceIds", ids));
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                        command.ExecuteNonQuery();
                    }
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        public void DeleteFromEquipmentIds(IEnumerable<Guid> ids)
        {
            // Any() on an empty sequence returns before a session is opened.
            if (!ids.Any())
            {
                return;
            }

            using (var session = new PV.Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(Connect, BR))
            {
                // A nested instance bound to session.Connection does both the lookup and the
                // delete, so both run inside this session. Delete is skipped if the lookup failed.
                var dal = new EquipmentMaintenanceDAL() { Connect = session.Connection, BR = BR };
                var maintenanceIds = dal.LoadEquipmentMaintenanceIds(ids);
                if (BR.IsSuccess)
                {
                    dal.Delete(maintenanceIds);
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        private List<Guid> LoadEquipmentMaintenanceIds(IEnumerable<Guid> ids)
        {
            // Matches maintenances by equipment through the @EquipmentIds table parameter. The
            // list is created once the reader opens, so no match gives an empty list.
            var query = "SELECT Id FROM PV.EquipmentMaintenance EM WHERE EM.EquipmentId IN (SELECT Id FROM @EquipmentIds)";

            List<Guid> res = null;
            using (var session = new PV.Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@EquipmentIds", ids));
                    using (var reader = command.ExecuteReader())
                    {
                        res = new List<Guid>();
                        
                        while (reader.Read())
                        {
                            res.Add(reader.GetGuid(0));
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }

                return res;
            }
        }

        /// <summary>
        /// Returns FarmGroups maintenanceIds
        /// </summary>
        public List<Guid> LoadFarmGroupEquipmentMaintenanceIds(IEnumerable<Guid> farmGroupIds)
        {
            // Joins PV.Equipment on both Id and DomainId, so a maintenance is returned when its
            // equipment belongs to one of the given farm groups in the current domain.
            string query = @"SELECT EM.Id FROM PV.EquipmentMaintenance EM
                            JOIN PV.Equipment E ON E.Id = EM.EquipmentId AND E.DomainId = EM.DomainId
                            WHERE E.FarmGroupId IN  (SELECT Id FROM @FarmGroupIds)
                            AND EM.DomainId = @DomainId";

            List<Guid> maintenanceIds = null;
            using (var session = new PV.Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                    using (var reader = command.ExecuteReader())
                    {
                        // Created only once the reader is open. A successful query with no
                        // matching rows therefore returns an empty list.
                        maintenanceIds = new List<Guid>();

                        while (reader.Read())
                        {
                            maintenanceIds.Add(reader.GetGuid(0));
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }

                return maintenanceIds;
            }
        }

        /// <summary>
        /// Returns the Ids of maintenances on any of the given equipments that also belong to
        /// harvestYearId, as an empty list when none match. It opens its own session like the
        /// private overload.
        /// </summary>
        public List<Guid> LoadEquipmentMaintenanceIds(IEnumerable<Guid> equipmentIds, Guid harvestYearId)
        {
            var query = "SELECT Id FROM PV.EquipmentMaintenance EM WHERE EM.EquipmentId IN (SELECT Id FROM @EquipmentIds) AND EM.HarvestYearId = @HarvestYearId";

            List<Guid> res = null;
            using (var session = new PV.Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));
                    command.Parameters.Add(PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    using (var reader = command.ExecuteReader())
                    {
                        res = new List<Guid>();

                        while (reader.Read())
                        {
                            res.Add(reader.GetGuid(0));
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }

                return res;
            }
        }

        public void DeleteFromHarvestYearIds(IEnumerable<Guid> harvestYearIds)
        {
            // Collects the Ids of maintenances in the given harvest years and then deletes them
            // through a nested instance. The whole cascade of invalidations and detail deletes
            // therefore runs in this session.
            using (var session = new PV.Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(Connect, BR))
            {
                var equipmentMaintenanceIds = new List<Guid>();
                var query = @"
SELECT EM.Id
FROM PV.EquipmentMaintenance EM
INNER JOIN @HarvestYearIds T ON EM.HarvestYearId = T.Id AND EM.DomainId = @DomainId
WHERE EM.DomainId = @DomainId;
;";
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            equipmentMaintenanceIds.Add(reader.GetGuidValue("Id"));
                        }
                    }
                }

                // Delete would also return early on an empty list. This check only avoids creating
                // the nested instance.
                if (equipmentMaintenanceIds.Count > 0)
                {
                    var dal = new EquipmentMaintenanceDAL() { Connect = session.Connection, BR = BR };
                    dal.Delete(equipmentMaintenanceIds);
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Builds the query text and its parameters from the same filter branches, reads the rows,
        /// and then fills in each maintenance's details. For BellatroSoft requests, a threshold
        /// bounds the query and the last entity Id read is saved against it.
        /// </summary>
        public List<EquipmentMaintenance> Load(EquipmentMaintenanceFilter filter)
        {
            var list = new List<EquipmentMaintenance>();
            var query = BuildLoadQuery(filter);
            using (var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(Connect, BR))
            {
                // Null except for BellatroSoft filters; see GetThreshold.
                var threshold = GetThreshold(session.Connection, filter.FilterInfoLevels);
                using (var command = session.CreateSqlCommand(query))
                {
                    BuildLoadCommandParameters(command, filter);

                    // The sync action decides, in GetEquipmentMaintenance, whether each row is
                    // read in full or only its Id.
                    var syncAction = SyncSqlQueryService.GetSyncAction();

                    // Receives the EM alias and the Id key column used in BuildLoadQuery, plus the
                    // threshold. The alias passed here must match the query text.
                    SqlQueryService.CompleteQuery(command, "PV." + EquipmentMaintenance.DatabaseTableName, "EM", "Id", threshold);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var equipmentMaintenance = GetEquipmentMaintenance(reader, syncAction);
                            list.Add(equipmentMaintenance);
                        }
                    }

                    // Only BellatroSoft loads, the only ones given a threshold value, record the
                    // last entity Id read.
                    if (filter.FilterInfoLevels == FilterInfoLevels.BellatroSoft)
                    {
                        SyncSqlQueryService.SaveLastEntityId(list, item => item.Id, threshold.Value);
                    }

                    // Runs after the reader is disposed. Each detail DAL executes its own command
                    // on the same connection, and SQL Server allows one open reader per connection
                    // unless multiple active result sets are enabled.
                    LoadDetail(list, session.Connection);
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return list;
        }

        /// <summary>
        /// Returns one pair of maintenance Id and total cost for each maintenance the loader
        /// returns. The caller-supplied maintenances and repartitions are handed to the loader
        /// along with the ids. Zero ids, or a failed settings load, gives an empty list.
        /// </summary>
        public List<Tuple<Guid, decimal>> ComputeMaintenanceCost(List<Guid> maintenanceIds, List<EquipmentMaintenance> userMaintenances, List<EquipmentRepartition> userRepartitions)
        {
            var result = new List<Tuple<Guid, decimal>>();

            if (maintenanceIds.Count == 0)
            {
                return result;
            }

            var settings = VelreTo.LoadUserSettings(Connect, BR);
            if (!BR.IsSuccess)
            {
                return result;
            }

            var loader = new MaintenanceCostLoader(Connect, BR);
            loader.UserRepartitions = userRepartitions;
            loader.UserMaintenances = userMaintenances;
            loader.Load(maintenanceIds);

            foreach (var maintenance in loader.Maintenances)
            {
                // The user setting's SupplyCostKindId is cast to SupplyCostKind and passed with
                // the loaded repartitions, supply prices and third-party prices; only TotalCost of
                // the result is kept.
                var cost = MaintenanceCostComputer.Compute(maintenance, loader.Repartitions, loader.SupplyPrices, loader.ThirdPrices, (SupplyCostKind)settings.SupplyCostKindId);

                result.Add(Tuple.Create(maintenance.Id, cost.TotalCost));
            }

            return result;
        }

        private void LoadDetail(List<EquipmentMaintenance> maintenances, Lanlavik.Data.ConnectBase connect)
        {
            // Every detail DAL gets this same id list and returns data keyed by maintenance Id.
            // The matching Dispatch overload then assigns that data to the maintenances.
            var ids = maintenances.Select(item => item.Id).ToList();

            var farmLaborDal = new EquipmentMaintenanceFarmLaborDAL();
            farmLaborDal.BR = BR;
            farmLaborDal.Connect = connect;
            Dispatch(maintenances, farmLaborDal.Load(ids));
            // A failure stops the chain, so the detail properties of later steps are left as they
            // were on every maintenance.
            if (!BR.IsSuccess)
            {
                return;
            }

            var suppliResultDal = new EquipmentMaintenanceSupplyDAL();
            suppliResultDal.BR = BR;
            suppliResultDal.Connect = connect;
            Dispatch(maintenances, suppliResultDal.Load(ids));
            if (!BR.IsSuccess)
            {
                return;
            }

            var supplierDal = new EquipmentMaintenanceSupplierDAL();
            supplierDal.BR = BR;
            supplierDal.Connect = connect;
            Dispatch(maintenances, supplierDal.Load(ids));
            if (!BR.IsSuccess)
            {
                return;
            }

            // Depreciations come back as tuples of Id and depreciation and are turned into a
            // dictionary here; a repeated Id would make ToDictionary throw.
            Dispatch(maintenances, EquipmentMaintenanceDepreciationDal.Load(ids, connect, BR).ToDictionary(item => item.Item1, item => item.Item2));
        }

        /// <summary>
        /// After this runs, every maintenance has a non-null Supplier: the stored one, or a new
        /// empty instance when none is stored.
        /// </summary>
        private static void Dispatch(IEnumerable<EquipmentMaintenance> maintenances, Dictionary<Guid, EquipmentMaintenanceSupplier> suppliers)
        {
            foreach (var maintenance in maintenances)
            {
                if (suppliers.TryGetValue(maintenance.Id, out var supplier))
                {
                    maintenance.Supplier = supplier;
                }
                else
                {
                    maintenance.Supplier = new EquipmentMaintenanceSupplier();
                }
            }
        }

        /// <summary>
        /// Same rule for Depreciation: each maintenance without a stored row gets a new empty
        /// instance, not null.
        /// </summary>
        private static void Dispatch(IEnumerable<EquipmentMaintenance> maintenances, Dictionary<Guid, EquipmentMaintenanceDepreciation> depreciations)
        {
            foreach (var maintenance in maintenances)
            {
                if (depreciations.TryGetValue(maintenance.Id, out var depreciation))
                {
                    maintenance.Depreciation = depreciation;
                }
                else
                {
                    maintenance.Depreciation = new EquipmentMaintenanceDepreciation();
                }
            }
        }

        /// <summary>
        /// Maintenances without farm labor rows get an empty list rather than null, so FarmLabors
        /// can be enumerated directly.
        /// </summary>
        private static void Dispatch(IEnumerable<EquipmentMaintenance> maintenances, Dictionary<Guid, List<EquipmentMaintenanceFarmLabor>> farmLabors)
        {
            foreach (var maintenance in maintenances)
            {
                if (farmLabors.TryGetValue(maintenance.Id, out var farmLaborResults))
                {
                    maintenance.FarmLabors = farmLaborResults;
                }
                else
                {
                    maintenance.FarmLabors = new List<EquipmentMaintenanceFarmLabor>();
                }
            }
        }

        /// <summary>
        /// Same rule for Supplies: no stored rows gives an empty list.
        /// </summary>
        private static void Dispatch(IEnumerable<EquipmentMaintenance> maintenances, Dictionary<Guid, List<EquipmentMaintenanceSupply>> supplies)
        {
            foreach (var maintenance in maintenances)
            {
                if (supplies.TryGetValue(maintenance.Id, out var supplyResults))
                {
                    maintenance.Supplies = supplyResults;
                }
                else
                {
                    maintenance.Supplies = new List<EquipmentMaintenanceSupply>();
                }
            }
        }

        /// <summary>
        /// Only BellatroSoft requests are bounded, using the Equipments threshold concept. Every
        /// other level gets null, which is passed on unchanged to CompleteQuery.
        /// </summary>
        private int? GetThreshold(Lanlavik.Data.ConnectBase connect, FilterInfoLevels filterInfoLevels)
        {
            if (filterInfoLevels == FilterInfoLevels.BellatroSoft)
            {
                return ThresholdService.GetThresholdValue(ThresholdConcept.Equipments, connect, BR);
            }
            return (int?)null;
        }

        /// <summary>
        /// For a Delete sync action only the Id is read and every other field keeps its default.
        /// Both dates are read with DateTimeKind.Unspecified, so no time-zone conversion is
        /// implied.
        /// </summary>
        private static EquipmentMaintenance GetEquipmentMaintenance(DataAccessReaderResult reader, SyncAction syncAction)
        {
            var equipmentMaintenance = new EquipmentMaintenance();
            equipmentMaintenance.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");

            if (syncAction != SyncAction.Delete)
            {
                equipmentMaintenance.HarvestYearId = reader.GetGuidValue("HarvestYearId");
                equipmentMaintenance.EquipmentId = reader.GetGuidValue("EquipmentId");
                equipmentMaintenance.StatusId = reader.GetValue<int>("EquipmentMaintenanceStatusId");
                equipmentMaintenance.OperationId = reader.GetGuidValue("OperationId");
                equipmentMaintenance.StartingDate = reader.GetDateFromDataReader("StartingDate", DateTimeKind.Unspecified);
                equipmentMaintenance.Duration = reader.GetNullableValue<int>("Duration");
                equipmentMaintenance.Comment = reader.GetStringValue("Comment");
                equipmentMaintenance.OrderDate = reader.GetDateFromDataReader("OrderDate", DateTimeKind.Unspecified);
            }

            return equipmentMaintenance;
        }

        private static string BuildLoadQuery(EquipmentMaintenanceFilter filter)
        {
            var sb = new StringBuilder();
            // The @SELECT, @FROM, @WHERE and @ORDER BY markers are written as they stand. Load
            // passes the finished text through SqlQueryService.CompleteQuery before executing it.
            sb.AppendLine(@"@SELECT EM.Id, EM.HarvestYearId, EM.EquipmentId, EM.EquipmentMaintenanceStatusId, EM.OperationId, EM.StartingDate, EM.Duration, EM.Comment, EM.OrderDate ");
            sb.AppendLine(@" @FROM PV.EquipmentMaintenance EM");

            if (filter.FilterInfoLevels != FilterInfoLevels.BellatroSoft)
            {
                if (filter.LoadingLevel == LoadingLevel.Small)
                {
                    if (filter.DefaultFilterSettings != null && !filter.DefaultFilterSettings.HarvestYearId.IsNullOrEmpty())
                    {
                        sb.AppendLine("  INNER JOIN @HarvestYearIds THY ON EM.HarvestYearId = THY.Id AND EM.DomainId = @DomainId");
                    }

                    if (!filter.EquipmentId.IsNullOrEmpty())
                    {
                        sb.AppendLine("  INNER JOIN PV.Equipment E on E.Id = EM.EquipmentId AND E.DomainId = EM.DomainId");
                    }
                }
                else
                {
                    // Example: Update's filter with LoadingLevel.Minimal lands here, so only the
                    // maintenances whose Ids are in filter.Ids are returned.
                    sb.AppendLine("  INNER JOIN @MaintenanceIds TEM ON EM.Id = TEM.Id AND EM.DomainId = @DomainId");
                }
            }
            else
            {
                if (filter.SyncFilter.HaveHarvestYearIds)
                {
                    sb.AppendLine("  INNER JOIN @HarvestYearIds THY ON EM.HarvestYearId = THY.Id AND EM.DomainId = @DomainId");
                }

                if (filter.SyncFilter.HaveIdsToLoad)
                {
                    sb.AppendLine("  INNER JOIN @MaintenanceIds TEM ON EM.Id = TEM.Id AND EM.DomainId = @DomainId");
                }
            }

            sb.AppendLine("    @WHERE EM.DomainId = @DomainId");

            // Example: a Small filter with an EquipmentId and a default harvest year gets the
            // @HarvestYearIds join, the PV.Equipment join and this extra condition.
            if (filter.LoadingLevel == LoadingLevel.Small && !filter.EquipmentId.IsNullOrEmpty())
            {
                sb.AppendLine("  AND EM.EquipmentId = @EquipmentId");
            }

            if (!filter.IsSynchronizing())
            {
                // Ordre toujours par StartingDate. ATTENTION à tout changement d'ordre, on casse les régressions exigé par les travaux en cours
                sb.AppendLine("    @ORDER BY EM.StartingDate ASC , EM.OrderDate ASC");
            }

            // The terminating semicolon is appended last, after the optional ORDER BY.
            sb.Append(";");

            return sb.ToString();
        }

        private static void BuildLoadCommandParameters(DataAccessCommand command, EquipmentMaintenanceFilter filter)
        {
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            if (filter.FilterInfoLevels != FilterInfoLevels.BellatroSoft)
            {
                if (filter.LoadingLevel == LoadingLevel.Small)
                {
                    if (filter.DefaultFilterSettings != null && !filter.DefaultFilterSettings.HarvestYearId.IsNullOrEmpty())
                    {
                        // The single default harvest year is wrapped in a one-element list so the
                        // query can use the same @HarvestYearIds table join as the sync branch.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", new List<Guid> { filter.DefaultFilterSettings.HarvestYearId }));
                    }

                    if (!filter.EquipmentId.IsNullOrEmpty())
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentId", filter.EquipmentId));
                    }
                }
                else
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MaintenanceIds", filter.Ids));
                }
            }
            else
            {
                if (filter.SyncFilter.HaveHarvestYearIds)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", filter.SyncFilter.HarvestYearIds));
                }

                if (filter.SyncFilter.HaveIdsToLoad)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MaintenanceIds", filter.SyncFilter.IdsToLoad));
                }
            }
        }

        private static TempTable GetTempTable(DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance> session, IEnumerable<EquipmentMaintenance> equipmentMaintenances)
        {
            // Creates #EM on the session's connection. The caller's using block disposes the
            // returned TempTable after its statement has run. StartingDate is stored as date, so
            // any time part is dropped. OrderDate keeps two fractional digits: for example, 0.1234
            // seconds is stored as 0.12.
            var tempTable = new TempTable(session.Connection, "#EM", @"
Id uniqueidentifier
, DomainId int
, HarvestYearId uniqueidentifier
, EquipmentId uniqueidentifier
, EquipmentMaintenanceStatusId int
, OperationId uniqueidentifier
, StartingDate date
, Duration int
, Comment nvarchar(2000)
, OrderDate datetime2(2)
");
            // One command is reused for every row, and its parameters are cleared before each
            // maintenance is bound.
            using (var command = session.CreateSqlCommand(PopulateTempTable))
            {
                foreach (var equipmentMaintenance in equipmentMaintenances)
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", equipmentMaintenance.Id));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", equipmentMaintenance.HarvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentId",equipmentMaintenance.EquipmentId));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@EquipmentMaintenanceStatusId", equipmentMaintenance.StatusId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", equipmentMaintenance.OperationId));
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", equipmentMaintenance.StartingDate));
                    command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@Duration", equipmentMaintenance.Duration));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", equipmentMaintenance.Comment));
                    // An unset OrderDate (DateTime.MinValue) is replaced with the current UTC time
                    // on the caller's object itself, so the caller sees the value that was
                    // written.
                    if (equipmentMaintenance.OrderDate == DateTime.MinValue)
                    {
                        equipmentMaintenance.OrderDate = DateTime.UtcNow;
                    }
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@OrderDate", equipmentMaintenance.OrderDate));
                    command.ExecuteNonQuery();
                }
            }
            return tempTable;
        }

        /// <summary>
        /// Upserts the rows through MergeQuery and then saves the details. Unlike Add and Update,
        /// it runs neither the invalidater nor InvalidateEconomic, and it does not give the
        /// exception handler the batch.
        /// </summary>
        public void Merge(IEnumerable<EquipmentMaintenance> equipmentMaintenances)
        {
            using (var session = new PV.Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(Connect, BR))
            {
                using (var tempTable = GetTempTable(session, equipmentMaintenances))
                {
                    using (var command = session.CreateSqlCommand(MergeQuery))
                    {
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                        command.ExecuteNonQuery();
                    }
                }

                if (BR.IsSuccess)
                {
                    MergeDetail(equipmentMaintenances, session);
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        public void Update(IEnumerable<EquipmentMaintenance> equipmentMaintenances)
        {
            using (var session = new PV.Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(Connect, BR))
            {
                // The exception handler receives the batch being written.
                session.ExceptionHandler.Items = equipmentMaintenances.ToList();
                // When a sync context is active with LoadingMode.None, it is switched to
                // LoadingMode.Ids while the old values are loaded and invalidated, then set back.
                // The reset happens before the early return, so a failed invalidation does not
                // leave it changed.
                bool lookForHarvestYears = SyncSqlQueryService.CurrentSyncContext != null && SyncSqlQueryService.CurrentSyncContext.LoadingMode == LoadingMode.None;
                if (lookForHarvestYears)
                {
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Ids;
                }

                var equipmentMaintenanceFilter = new EquipmentMaintenanceFilter()
                {
                    Ids = new HashSet<Guid>(equipmentMaintenances.Select(item => item.Id)),
                    LoadingLevel = LoadingLevel.Minimal
                };

                // The stored values are read before anything is written, so the invalidater can
                // compare old and new maintenances.
                var oldEquipmentMaintenances = new EquipmentMaintenanceDAL() { Connect = session.Connection, BR = BR }.Load(equipmentMaintenanceFilter);
                var invalidater = new EquipmentMaintenanceInvalidater(BR, session.Connection);
                invalidater.UpdateExecute(oldEquipmentMaintenances, equipmentMaintenances.ToList());

                // This call sees the farm groups and harvest years the rows had before the write;
                // the call after the write sees the ones they have now. Moving a maintenance to
                // another equipment or harvest year therefore invalidates both sides.
                InvalidateEconomic(equipmentMaintenances.Select(item => item.Id), session.Connection, BR);

                if (lookForHarvestYears)
                {
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.None;
                }

                // Nothing is written if loading or invalidation failed.
                if (!BR.IsSuccess)
                {
                    return;
                }

                // UpdateQuery only touches existing rows, so maintenances missing from the table
                // are not created, but their details are still passed to MergeDetail.
                using (var tempTable = GetTempTable(session, equipmentMaintenances))
                {
                    using (var command = session.CreateSqlCommand(UpdateQuery))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                        command.ExecuteNonQuery();
                    }
                }

                if (BR.IsSuccess)
                {
                    MergeDetail(equipmentMaintenances, session);
                }

                InvalidateEconomic(equipmentMaintenances.Select(item => item.Id), session.Connection, BR);

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Inserts the rows, saves the details, and then runs AddExecute and InvalidateEconomic.
        /// The invalidation query needs the new rows to be stored to find their farm groups and
        /// harvest years.
        /// </summary>
        public void Add(IEnumerable<EquipmentMaintenance> equipmentMaintenances)
        {
            using (var session = new PV.Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(Connect, BR))
            {
                session.ExceptionHandler.Items = equipmentMaintenances.ToList();
                using (var tempTable = GetTempTable(session, equipmentMaintenances))
                {
                    using (var command = session.CreateSqlCommand(AddQuery))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                        command.ExecuteNonQuery();
                    }
                }

                if (BR.IsSuccess)
                {
                    MergeDetail(equipmentMaintenances, session);
                }

                if (BR.IsSuccess)
                {
                    var invalidater = new EquipmentMaintenanceInvalidater(BR, session.Connection);
                    invalidater.AddExecute(equipmentMaintenances);
                }

                // Runs even when an earlier step failed; the session is still completed only if BR
                // stays successful.
                InvalidateEconomic(equipmentMaintenances.Select(item => item.Id), session.Connection, BR);

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Each detail DAL gets a dictionary keyed by maintenance Id, so Ids in the batch must be
        /// distinct or ToDictionary throws. The four saves run in sequence on the session's
        /// connection and report into the shared BR.
        /// </summary>
        private void MergeDetail(IEnumerable<EquipmentMaintenance> equipmentMaintenances, PV.Common.DalTools.DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance> session)
        {
            var equipmentMaintenanceFarmLaborDal = new EquipmentMaintenanceFarmLaborDAL();
            equipmentMaintenanceFarmLaborDal.Connect = session.Connection;
            equipmentMaintenanceFarmLaborDal.BR = BR;
            var equipmentMaintenanceFarmLabors = equipmentMaintenances.ToDictionary(item => item.Id, item => item.FarmLabors.AsEnumerable());
            equipmentMaintenanceFarmLaborDal.Merge(equipmentMaintenanceFarmLabors);

            var equipmentMaintenanceSupplierDal = new EquipmentMaintenanceSupplierDAL();
            equipmentMaintenanceSupplierDal.Connect = session.Connection;
            equipmentMaintenanceSupplierDal.BR = BR;
            var equipmentMaintenanceSupplier = equipmentMaintenances.ToDictionary(item => item.Id, item => item.Supplier);
            equipmentMaintenanceSupplierDal.Merge(equipmentMaintenanceSupplier);

            var equipmentMaintenanceSupplyDal = new EquipmentMaintenanceSupplyDAL();
            equipmentMaintenanceSupplyDal.Connect = session.Connection;
            equipmentMaintenanceSupplyDal.BR = BR;
            var equipmentMaintenanceSupplies = equipmentMaintenances.ToDictionary(item => item.Id, item => item.Supplies.AsEnumerable());
            equipmentMaintenanceSupplyDal.Merge(equipmentMaintenanceSupplies);

            // Depreciations go as a list of Id and depreciation tuples rather than a dictionary.
            EquipmentMaintenanceDepreciationDal.Save(equipmentMaintenances.Select(item => Tuple.Create(item.Id, item.Depreciation)).ToList(), session.Connection, BR);
        }

        /// <summary>
        /// Invalide les produits impactés par les modifs dans une intervention : 
        /// OU on recherche les combinaisons possibles FarmGroupId x HarvestYear
        /// </summary>
        /// <param name="ids">Identifiants de la EquipmentMaintenance modifiée</param>
        public static void InvalidateEconomic(IEnumerable<Guid> ids, Lanlavik.Data.ConnectBase conn, Lanlavik.Data.BusinessResult br)
        {

            // Returns each distinct pair of farm group and harvest year touched by the
            // maintenances. With a depreciation row, the pairs cover every harvest year from the
            // start year for HarvestYearCount years: a start YearId of 10 with a count of 3 yields
            // years 10, 11 and 12. Without a depreciation row, or with a count of zero, the HY
            // join finds nothing and ISNULL falls back to the maintenance's own harvest year.
            var query = @"
SELECT DISTINCT E.FarmGroupId, ISNULL(HY.Id, EM.HarvestYearId) AS HarvestYearId
FROM PV.EquipmentMaintenance EM
    INNER JOIN PV.Equipment E ON EM.DomainId = E.DomainId AND EM.EquipmentId = E.Id
    INNER JOIN PV.HarvestYear StartHy ON EM.DomainId = StartHy.DomainId AND EM.HarvestYearId = StartHy.Id
    LEFT OUTER JOIN PV.EquipmentMaintenanceDeprec EMD ON EM.DomainId = EMD.DomainId AND EM.Id = EMD.EquipmentMaintenanceId
        LEFT OUTER JOIN PV.HarvestYear HY ON EM.DomainId = HY.DomainId AND HY.YearId BETWEEN StartHy.YearId AND StartHy.YearId + EMD.HarvestYearCount - 1
WHERE EM.DomainId = @DomainId AND EM.Id IN (SELECT Id FROM @Ids)
";
            // Only the @Ids table is built here; it is handed to
            // EconomicDalService.InvalidateEconomicFarmGroups along with the query, the caller's
            // connection and the caller's BR.
            var parameters = new List<Microsoft.Data.SqlClient.SqlParameter>();
            parameters.Add(PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@Ids", ids));

            PV.Engine.Economic.EconomicDalService.InvalidateEconomicFarmGroups(query, parameters: parameters, conn: conn, br: br);
        }
    }
}
