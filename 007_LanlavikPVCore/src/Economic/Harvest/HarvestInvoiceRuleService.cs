/*
 * Validates a batch of harvest invoices against the database in two passes and records failures in
 * a caller-supplied BusinessResult. The first pass compares the farm group of each stored
 * invoice's farm with that of the farm now proposed on the invoice. The second pass compares each
 * invoice's farm with the farms of the harvest movements its loaded lines reference.
 * CheckHarvestInvoices runs both passes in order, removing invoices flagged by the first pass
 * before running the second. A separate query reports whether any invoice line references a
 * harvest movement on a given plot.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Action;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    public static class HarvestInvoiceRuleService
    {
        public static void CheckHarvestInvoices(HarvestInvoiceCollection invoices, ConnectBase connect, BusinessResult businessResult)
        {
            // Both passes below use the connection returned here, not the one passed in.
            connect = DalHelper.GetConnectLocal((Progiciel.Data.Connect)connect);
            var inconsistentFarmGroupInvoiceIds = CheckFarmGroupConsistency(invoices, connect, businessResult);
            var filteredInvoices = invoices;
            // Invoices already flagged for a farm-group mismatch are left out of the batch check,
            // so each gets one error. For example, with three invoices of which one is flagged,
            // the batch check sees only two.
            if (inconsistentFarmGroupInvoiceIds.IsNotNullOrEmpty())
            {
                filteredInvoices = new HarvestInvoiceCollection(invoices.Where(item => inconsistentFarmGroupInvoiceIds.Contains(item.Id) == false));
            }

            // The batch check writes to its own result, and those errors are then merged into the
            // caller's result.
            var batchBusinessResult = new BusinessResult();
            CheckHarvestBatchConsistency(filteredInvoices, connect, batchBusinessResult);
            businessResult.Merge(batchBusinessResult);
        }

        /// <summary>
        /// Sends (invoice Id, proposed FarmId) pairs as a table parameter. The query returns the
        /// ids of stored invoices in the current domain whose stored farm's group differs from the
        /// proposed farm's group and that already have at least one line. Invoices not yet in the
        /// database, or whose proposed farm has no row, are dropped by the inner joins and never
        /// flagged.
        /// </summary>
        public static HashSet<Guid> CheckFarmGroupConsistency(HarvestInvoiceCollection invoices, ConnectBase connect, BusinessResult businessResult)
        {
            var invalidInvoiceIdsSet = new HashSet<Guid>(SqlQueryService.ExecuteReader<Guid>(@"
SELECT HI.Id
FROM PV.HarvestInvoice HI
    INNER JOIN PV.Farm F ON HI.DomainId = F.DomainId AND HI.FarmId = F.FarmId
    INNER JOIN @HiIdFarmId Ids ON HI.Id = Ids.Value1
        INNER JOIN PV.Farm PropF ON PropF.DomainId = @DomainId AND PropF.FarmId = Ids.Value2
WHERE 
    HI.DomainId = @DomainId 
    AND F.FarmGroupId <> PropF.FarmGroupId
    AND EXISTS (SELECT 1 FROM PV.HarvestInvoiceLine HIL WHERE DomainId = HI.DomainId AND HIL.HarvestInvoiceId = HI.Id)
;", "Id", connect, businessResult,
                    SqlQueryService.CreateDomainIdParameter(),
                    SqlQueryService.CreateNListParameter(
                        "@HiIdFarmId",
                        invoices.Select(item => Tuple.Create(item.Id, item.Description.FarmId)).ToList())
        ));

            foreach (var invoice in invoices)
            {
                if (invalidInvoiceIdsSet.Contains(invoice.Id))
                {
                    // The error is attached to the invoice's Description.FarmId, the field the
                    // user changed.
                    businessResult.AddError(() => invoice.Description.FarmId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Economic.Harvest.Message.HarvestInvoiceFarmGroupConsistencyError");
                }
            }

            return invalidInvoiceIdsSet;
        }

        public static void CheckHarvestBatchConsistency(HarvestInvoiceCollection invoices, ConnectBase connect, BusinessResult businessResult)
        {
            // Only invoices with lines in memory are checked, and the method returns early when
            // there are none, so no query is issued.
            var invoicesWithLines = invoices.Where(item => item.Lines.IsNotNullOrEmpty()).ToList();
            if (invoicesWithLines.IsNullOrEmpty())
            {
                return;
            }
            // harvestMovementIds : Check only loaded lines!
            var movementFarmDic = GetMovementIdFarmIdDic(invoicesWithLines.SelectMany(item => item.Lines).Select(item => item.HarvestMovementId).Distinct().Where(item => true == true).ToList(), connect, businessResult);
            foreach (var invoice in invoicesWithLines)
            {
                var invoiceFarmId = invoice.Description.FarmId;
                // An invoice without a farm has nothing to compare against and is skipped.
                if (invoiceFarmId.IsNullOrEmpty())
                {
                    continue;
                }
                // check farm of lines/batches consistency
                foreach (var line in invoice.Lines)
                {
                    if (line.HarvestMovementId.IsNullOrEmpty())
                    {
                        continue;
                    }
                    movementFarmDic.TryGetValue(line.HarvestMovementId, out var lineFarmId);
                    // Lines whose movement was not returned by the query are not reported.
                    if (lineFarmId.IsNullOrEmpty())
                    {
                        continue;
                    }
                    if (invoiceFarmId != lineFarmId)
                    {
                        // The line's position is captured so the error expression points at that
                        // element of invoice.Lines.
                        var lineIndex = invoice.Lines.IndexOf(line);
                        businessResult.AddError(() => invoice.Lines[lineIndex].HarvestMovementId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Economic.Harvest.Message.HarvestBatchFarmConsistencyError");
                    }
                }
            }
        }

        /// <summary>
        /// Maps each harvest movement id to the FarmId of its plot. It builds the query through
        /// HarvestMovementQueryBuilder, restricted to movementIds. Because Dictionary.Add throws on
        /// a repeated key, each movement id must come back at most once.
        /// </summary>
        public static Dictionary<Guid, Guid> GetMovementIdFarmIdDic(List<Guid> movementIds, ConnectBase connect, BusinessResult businessResult)
        {
            var ret = new Dictionary<Guid, Guid>();
            var qb = new HarvestMovementQueryBuilder();
            qb.Fields.Add("PV.ActionSupport_HarvestMovement.Id AS HarvestMovementId", "PV.Plot.FarmId");
            qb.Ids = movementIds;
            qb.Build();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerHarvestMovement>(connect, businessResult))
            {
                using (var command = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(command.Parameters);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ret.Add(reader.GetValue<Guid>("HarvestMovementId"), reader.GetValue<Guid>("FarmId"));
                        }
                    }
                    // The session is completed only when no error was recorded while reading.
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }

            }
            return ret;
        }

        /// <summary>
        /// Returns true when any invoice line in the current domain references a harvest movement
        /// on the plot's support. The IF EXISTS query returns 1 or 0. A missing scalar is treated
        /// as 0, which gives false.
        /// </summary>
        public static BusinessResult<bool> CheckPlotUsedInInvoiceHarvestMovement(Guid plotId, ConnectBase connect)
        {
            var result = new BusinessResult<bool>();
            var sqlQuery = @"
IF EXISTS (
    SELECT
        HIL.HarvestInvoiceId AS InvoiceId
    FROM PV.Plot AS P
    INNER JOIN PV.ActionSupport_HarvestMovement AS ASHM ON
        P.SupportId = ASHM.SupportId
        AND P.DomainId = ASHM.DomainId
    INNER JOIN PV.HarvestInvoiceLine AS HIL ON
        ASHM.Id = HIL.HarvestMovementId
        AND ASHM.DomainId = HIL.DomainId
    WHERE
        P.Id = @PlotId
        AND P.DomainId = @DomainId)
    SELECT 1
ELSE
    SELECT 0;";
            using (DataAccessSession<SqlDataExceptionHandlerHarvestInvoice> session = new DataAccessSession<SqlDataExceptionHandlerHarvestInvoice>(connect, result))
            {
                using (var command = session.CreateSqlCommand(sqlQuery))
                {
                    command.SetParam("@PlotId", plotId);
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    var rslt = command.ExecuteScalar();
                    result.Value = (rslt.CommandResultAsInt ?? 0) > 0;
                }
            }
            return result;
        }

    }
}
