/*
 * Persists harvest invoice lines and their optional destination rows, with every statement scoped
 * to the current domain id. Add and Update write the lines one at a time through a single reused
 * command inside a session. That session is completed only while the business result stays
 * successful. Both then pass each line's id and destination to Save, which reconciles the
 * destination table in one MERGE. The delete entry points each find line ids from a different
 * starting point (invoices, a plot, actions, farms) and pass them to Delete. LoadSync opens its
 * own session and returns the distinct movement ids that have invoice lines.
 */
namespace Lanlavik.PV.Core.Economic.Harvest
{
    using System.Data;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common.Economic.Harvest;
    using Lanlavik.PV.Common.DalTools;
    using Microsoft.Data.SqlClient;
    using System;
    using Lanlavik.PV.Common.Entities;

    /// <summary>
    /// DAL Service class for HarvestInvoiceLine
    /// </summary>
    public static class HarvestInvoiceLineDalService
    {
        /// <summary>
        /// Inserts every line under invoiceId, then saves their destinations; a null or empty lines
        /// collection returns before any database work.
        /// </summary>
        internal static void Add(IEnumerable<HarvestInvoiceLine> lines, Guid invoiceId, Guid harvestYearId, ConnectBase connect, BusinessResult businessResult)
        {
            if (lines.IsNullOrEmpty())
            {
                return;
            }

            const string insertQuery = @"
INSERT INTO PV.HarvestInvoiceLine (Id, DomainId, HarvestMovementId, HarvestInvoiceId, Quantity, Price, SortedOrder)
VALUES (@Id, @DomainId, @HarvestMovementId, @HarvestInvoiceId, @Quantity, @Price, @SortedOrder);";

            // The handler's Items and HarvestInvoiceId are reset before each execution, so a SQL
            // error raised by a line is reported against that single line and its invoice.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerHarvestInvoiceLine>(connect, businessResult))
            using (var cmd = session.CreateSqlCommand(insertQuery))
            {
                foreach (var line in lines)
                {
                    // The same command is reused for every line, so its parameters are emptied
                    // before each line's values are set.
                    cmd.Parameters.Clear();
                    cmd.SetParam("@Id", line.Id);
                    // The domain comes from the current context, not from the line, so lines
                    // always land in the caller's domain.
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@HarvestMovementId", line.HarvestMovementId);
                    cmd.SetParam("@HarvestInvoiceId", invoiceId);
                    cmd.SetParam("@Quantity", line.Quantity);
                    cmd.SetParam("@Price", line.Price);
                    cmd.SetParam("@SortedOrder", line.Order);

                    session.ExceptionHandler.Items = new List<HarvestInvoiceLine> { line };
                    session.ExceptionHandler.HarvestInvoiceId = invoiceId;
                    cmd.ExecuteNonQuery();
                }

                // Complete is reached only when no error was recorded, so one failing line leaves
                // the whole batch of inserts uncompleted.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Save runs in its own session after this one is disposed. It receives every line,
            // including those whose Destination is null, which the merge then treats as having no
            // destination.
            Save(lines.Select(item => Tuple.Create(item.Id, item.Destination)).ToList(), connect, businessResult);
        }

        /// <summary>
        /// Rewrites each line matched by its id, invoiceId and the current domain; a line whose id
        /// is not under invoiceId matches no row and is left unchanged, then destinations are
        /// reconciled by Save.
        /// </summary>
        internal static void Update(Guid invoiceId, IEnumerable<HarvestInvoiceLine> lines, Guid harvestYearId, ConnectBase connect, BusinessResult businessResult)
        {
            if (lines.IsNullOrEmpty())
            {
                return;
            }

            const string updateLineSql = @"
UPDATE PV.HarvestInvoiceLine
SET HarvestMovementId = @HarvestMovementId,
    Quantity = @Quantity,
    Price = @Price,
    SortedOrder = @SortedOrder
WHERE
    PV.HarvestInvoiceLine.HarvestInvoiceId = @HarvestInvoiceId
    AND PV.HarvestInvoiceLine.DomainId = @DomainId
    AND PV.HarvestInvoiceLine.Id = @Id;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerHarvestInvoiceLine>(connect, businessResult))
            using (var cmd = session.CreateSqlCommand(updateLineSql))
            {
                foreach (var line in lines)
                {
                    // Clears the reused command's parameters so each line starts from an empty
                    // set.
                    cmd.ClearParams();
                    cmd.SetParam("@Id", line.Id);
                    cmd.SetParam("@HarvestMovementId", line.HarvestMovementId);
                    cmd.SetParam("@HarvestInvoiceId", invoiceId);
                    cmd.SetParam("@Quantity", line.Quantity);
                    cmd.SetParam("@Price", line.Price);
                    cmd.SetParam("@SortedOrder", line.Order);
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    session.ExceptionHandler.Items = new List<HarvestInvoiceLine> { line };
                    session.ExceptionHandler.HarvestInvoiceId = invoiceId;
                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // For an updated line whose Destination is now null, the merge deletes any existing
            // destination row.
            Save(lines.Select(item => Tuple.Create(item.Id, item.Destination)).ToList(), connect, businessResult);
        }

        /// <summary>
        /// Reconciles one destination row per line id. Each line is flagged NeedStore = 1 when its
        /// SupplyId is non-null, and the flag then selects the branch. Example: line A with
        /// SupplyId S and no row gets an INSERT. Line B with SupplyId S and an existing row gets an
        /// UPDATE. Line C with a null destination, or a destination whose SupplyId is null, and an
        /// existing row gets a DELETE. Line C without a row gets nothing.
        /// </summary>
        private static void Save(IReadOnlyCollection<Tuple<Guid, HarvestInvoiceLineDestination>> destinations, ConnectBase conn, BusinessResult br)
        {
            // An empty collection skips the command; the collection itself is expected to be
            // non-null.
            if (destinations.Count == 0)
            {
                return;
            }

            const string saveDestination = @"
MERGE INTO PV.HarvestInvoiceLineDestination Dst
USING (
    SELECT 
        IdSupplyIdFarmId.Value1 AS HarvestInvoiceLineId,
        IdSupplyIdFarmId.Value2 AS SupplyId,
        IdSupplyIdFarmId.Value3 AS FarmId,
        UnitId.Value1 AS UnitId,
        Quantity.Value1 AS Quantity,
        CASE 
            WHEN IdSupplyIdFarmId.Value2 IS NULL
            THEN 0 
            ELSE 1 
        END AS NeedStore
    FROM @IdSupplyIdFarmId IdSupplyIdFarmId
        INNER JOIN @UnitId UnitId ON IdSupplyIdFarmId.N = UnitId.N
        INNER JOIN @Quantity Quantity ON IdSupplyIdFarmId.N = Quantity.N
    ) Src
ON Dst.DomainId = @DomainId AND Dst.HarvestInvoiceLineId = Src.HarvestInvoiceLineId
WHEN NOT MATCHED AND Src.NeedStore = 1 THEN INSERT (DomainId, HarvestInvoiceLineId, SupplyId, FarmId, UnitId, Quantity) VALUES (@DomainId, Src.HarvestInvoiceLineId, Src.SupplyId, Src.FarmId, Src.UnitId, Src.Quantity)
WHEN MATCHED AND Src.NeedStore = 1 THEN UPDATE SET SupplyId=Src.SupplyId, FarmId=Src.FarmId, UnitId=Src.UnitId, Quantity=Src.Quantity
WHEN MATCHED AND Src.NeedStore = 0 THEN DELETE
;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<SqlDataExceptionHandlerHarvestInvoiceLine>>(conn, br))
            using (var cmd = session.CreateSqlCommand(saveDestination))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The SQL joins the three lists on N, so all three must be built from the same
                // collection in the same order to keep each line's values together.
                cmd.Parameters.Add(SqlQueryService.CreateNListParameter(
                        "@IdSupplyIdFarmId",
                        destinations.Select(item => Tuple.Create((Guid?)item.Item1, item.Item2?.SupplyId, item.Item2?.FarmId)).ToList()));
                cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@UnitId", destinations.Select(item => item.Item2?.UnitId).ToList()));
                cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@Quantity", destinations.Select(item => item.Item2?.Quantity).ToList()));

                cmd.ExecuteNonQuery();

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Collects the ids of all lines on the given invoices in the current domain and removes
        /// them with their destinations through Delete.
        /// </summary>
        public static void DeleteFromHarvestInvoice(IReadOnlyCollection<Guid> invoiceIds, ConnectBase connect, BusinessResult businessResult)
        {
            if (invoiceIds.IsNullOrEmpty())
            {
                return;
            }

            const string readSql = @"
SELECT PV.HarvestInvoiceLine.Id
FROM PV.HarvestInvoiceLine
WHERE
    PV.HarvestInvoiceLine.HarvestInvoiceId IN (SELECT Id FROM @HarvestInvoiceIds)
    AND PV.HarvestInvoiceLine.DomainId = @DomainId;";

            var lineIds = SqlQueryService.ExecuteReader<Guid>(
                readSql,
                "Id",
                connect,
                businessResult,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateGuidTableParameter("@HarvestInvoiceIds", invoiceIds));
            // When the invoices have no lines, Delete returns on the empty result without touching
            // the database.
            Delete(lineIds, connect, businessResult);
        }

        public static void Delete(IEnumerable<Guid> lineIds, ConnectBase connect, BusinessResult businessResult)
        {
            if (lineIds.IsNullOrEmpty())
            {
                return;
            }

            const string deleteSql = @"
DELETE FROM PV.HarvestInvoiceLineDestination
WHERE
    PV.HarvestInvoiceLineDestination.HarvestInvoiceLineId IN (SELECT Id FROM @LineIds)
    AND PV.HarvestInvoiceLineDestination.DomainId = @DomainId;

DELETE FROM PV.HarvestInvoiceLine
WHERE
    PV.HarvestInvoiceLine.Id IN (SELECT Id FROM @LineIds)
    AND PV.HarvestInvoiceLine.DomainId = @DomainId;
";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerHarvestInvoiceLine>(connect, businessResult))
            using (var cmd = session.CreateSqlCommand(deleteSql))
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@LineIds", lineIds));
                cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                cmd.ExecuteNonQuery();

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Follows plot → support → harvest movements → invoice lines, matching the domain at each
        /// join, and deletes the lines found; a plot with no such lines ends in Delete's
        /// empty-input return.
        /// </summary>
        public static void DeleteHarvestInvoiceLineLinkedToPlot(Guid plotId, ConnectBase connect, BusinessResult businessResult)
        {
            const string readSql = @"
SELECT
    HIL.Id
FROM PV.Plot AS P
    INNER JOIN PV.ActionSupport_HarvestMovement AS ASHM ON P.SupportId = ASHM.SupportId AND P.DomainId = ASHM.DomainId
        INNER JOIN PV.HarvestInvoiceLine AS HIL ON ASHM.Id = HIL.HarvestMovementId AND ASHM.DomainId = HIL.DomainId
WHERE
    P.Id = @PlotId
    AND P.DomainId = @DomainId
";

            var ids = SqlQueryService.ExecuteReader<Guid>(
                readSql,
                "Id",
                connect,
                businessResult,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateGuidParameter("@PlotId", plotId));

            Delete(ids, connect, businessResult);
        }

        /// <summary>
        /// Selects lines whose movement is tied to one of the actions and also to one of those
        /// actions' supports and harvests, then deletes them. Note that businessResult comes before
        /// connect here. Example: actionsIds [A] and movementIds [M1] delete the lines on A's
        /// movements except those on M1.
        /// </summary>
        public static void DeleteFromAction(List<Guid> actionsIds, List<Guid> movementIds, BusinessResult businessResult, ConnectBase connect)
        {
            if (actionsIds.IsNullOrEmpty())
            {
                return;
            }

            var readSql = @"
SELECT PV.HarvestInvoiceLine.Id
FROM PV.HarvestInvoiceLine
WHERE PV.HarvestInvoiceLine.HarvestMovementId IN 
    (SELECT HIL.HarvestMovementId FROM PV.HarvestInvoiceLine HIL
        inner join PV.ActionSupport_HarvestMovement ASHM on ASHM.Id = HIL.HarvestMovementId
        WHERE ASHM.ActionId in (SELECT Id FROM @actionIds) 
        AND ASHM.SupportId in (SELECT SupportId FROM PV.ActionSupport WHERE ActionId IN (SELECT Id FROM @actionIds))
        AND ASHM.HarvestId IN (SELECT HarvestId FROM PV.ActionHarvest WHERE ActionId IN (SELECT Id FROM @actionIds))
        AND ASHM.DomainId = @DomainId)
    AND PV.HarvestInvoiceLine.DomainId = @DomainId";

            var parameters = new List<SqlParameter>();
            parameters.Add(SqlQueryService.CreateDomainIdParameter());
            parameters.Add(SqlQueryService.CreateGuidTableParameter("@actionIds", actionsIds));

            // The exclusion clause and its @MovementIds parameter are added together, so when
            // movementIds is null or empty no lines are kept back.
            if (movementIds.IsNotNullOrEmpty())
            {
                readSql += " AND PV.HarvestInvoiceLine.HarvestMovementId NOT IN (SELECT Id from @MovementIds);";
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@MovementIds", movementIds));
            }

            var ids = SqlQueryService.ExecuteReader<Guid>(
                readSql,
                "Id",
                connect,
                businessResult,
                parameters);
            Delete(ids, connect, businessResult);
        }

        /// <summary>
        /// Finds lines through their destination rows, so only lines with a destination naming one
        /// of the farms are deleted, along with all of their destination rows.
        /// </summary>
        public static void DeleteFromFarm(IReadOnlyCollection<Guid> farmIds, ConnectBase conn, BusinessResult br)
        {
            const string readSql = @"
SELECT HarvestInvoiceLineId AS Id
FROM PV.HarvestInvoiceLineDestination
WHERE DomainId = @DomainId AND FarmId IN (SELECT Id FROM @FarmIds)";

            var ids = SqlQueryService.ExecuteReader<Guid>(
                readSql,
                "Id",
                conn,
                br,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));

            Delete(ids, conn, br);
        }

        /// <summary>
        /// A null filter list drops that condition entirely. A non-null but empty list keeps the IN
        /// clause with an empty table, so it matches nothing and the result is empty.
        /// </summary>
        public static BusinessResult<MovementInvoiceCollection> LoadSync(List<Guid> farmGroupIds, List<Guid> harvestYearIds)
        {
            var sql = @"
SELECT DISTINCT HIL.HarvestMovementId AS Id
FROM PV.HarvestInvoiceLine HIL
INNER JOIN PV.ActionSupport_HarvestMovement ASHM ON (HIL.HarvestMovementId = ASHM.Id AND HIL.DomainId = ASHM.DomainId)
INNER JOIN PV.Plot P ON (ASHM.SupportId = P.SupportId AND ASHM.DomainId = P.DomainId)
INNER JOIN PV.Action A ON (ASHM.ActionId = A.Id AND ASHM.DomainId = A.DomainId)
WHERE HIL.DomainId = @DomainId ";

            if (farmGroupIds != null)
            {
                sql += " AND A.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) ";
            }

            if (harvestYearIds != null)
            {
                sql += " AND P.HarvestYearId IN (SELECT Id FROM @HarvestYearIds) ";
            }

            sql += ";";

            var br = new BusinessResult<MovementInvoiceCollection>();
            // This session is built from the business result alone, with no caller-supplied
            // connection, so it is independent of any transaction the caller holds.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            using (var cmd = session.CreateSqlCommand(sql))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                if (farmGroupIds != null)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                }

                if (harvestYearIds != null)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                }

                // The collection is created before reading, so a query with no rows returns an
                // empty collection rather than null; each item carries only its movement Id.
                br.Value = new MovementInvoiceCollection();

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        br.Value.Add(new MovementInvoice { Id = reader.GetValue<Guid>("Id") });
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }
    }
}
