/*
 * Builds and runs one SQL Server batch that reports, for each requested operation, its prorated
 * duration and four cost figures: operation price, equipment, labour and supply. Load appends five
 * helper fragments in a fixed order. Each fragment declares a table variable and, when its output
 * column is wanted, fills it with an aggregate grouped by operation. Load then appends a final
 * SELECT that left-joins all five tables onto PV.Operation. The helpers share the same action
 * filters, so the parameters Load adds must match the clauses they append. The equipment helper
 * also loads equipment prices and passes an extra parameter back through a shared list.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Equipments;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Microsoft.Data.SqlClient;
#endregion

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Class <see cref="OperationDetailDalService" />.
    /// </summary>
    public static class OperationDetailDalService
    {
        #region Methods

        /// <summary>
        /// <para>Loads the operation details with their durations and costs.</para>
        /// </summary>
        /// <param name="filter">Operation detail filter.</param>
        /// <param name="connect">Document param connect.</param>
        /// <param name="orderBy">Order by clause appended to the request.</param>
        /// <param name="br">Business result.</param>
        /// <returns>IDataReader.</returns>
        public static IDataReader Load(OperationDetailFilter filter, Connect connect, string orderBy, BusinessResult br)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            var request = new StringBuilder();
            // Callers may pass a null result holder; a fresh one is created so later merges and
            // the equipment price loader always have a target.
            br ??= new BusinessResult();
            var conn = DalHelper.GetConnectLocal(connect);
            // This step runs only for the cumulated-average supply cost kind and only when
            // supports are selected. It must run before the batch executes, because that kind
            // makes the supply fragment read the WeightedAveragePrice columns. Its outcome is
            // merged into br rather than thrown.
            if (filter.SupplyCostKindId == (int)SupplyCostKind.CumulatedAverage && filter.SelectedSupportIds.IsNotNullOrEmpty())
            {
                br.Merge(VelreTo.ComputeSupplyPrices(filter.SelectedSupportIds, conn));
            }
            // Collects parameters that the helpers create while they build SQL; only the equipment
            // helper adds to it. Load attaches them to the command once it exists.
            var sqlParams = new List<SqlParameter>();
            // The five calls must precede the final SELECT, which joins every table variable they
            // declare. Each helper declares its table even when its column is not requested, so
            // the batch still compiles and that column comes back NULL through the LEFT OUTER
            // JOIN.
            AddTableDuration(request, filter);
            AddTableOperationCost(request, filter);
            AddTableEquipmentCost(request, filter, sqlParams, conn, br);
            AddTableThirdCost(request, filter);
            AddTableSupplyCost(request, filter);
            request.Append(@"   
SELECT
    PV.Operation.Name                               AS OPERATIONDETAIL_NOM,
    PV.Operation.Id                                 AS OPERATIONDETAIL_IDT,
    PV.Operation.OperationKindId                    AS OPERATIONDETAIL_KINDIDT,
    TableOperationCost.OperationCost                AS COUT_OPERATION,
    TableEquipmentCost.EquipmentCost                AS COUT_MATERIEL,
    TableThirdCost.ThirdCost                        AS COUT_MAIN_DOEUVRE,
    TableSupplyCost.SupplyCost                      AS COUT_APPRO,
    TableDuration.Duration                          AS DUREE 
FROM PV.Operation
    LEFT OUTER JOIN @TableOperationCost TableOperationCost ON (TableOperationCost.OperationId = PV.Operation.Id)
    LEFT OUTER JOIN @TableEquipmentCost TableEquipmentCost ON (TableEquipmentCost.OperationId = PV.Operation.Id)
    LEFT OUTER JOIN @TableThirdCost TableThirdCost ON (TableThirdCost.OperationId = PV.Operation.Id)
    LEFT OUTER JOIN @TableSupplyCost TableSupplyCost ON (TableSupplyCost.OperationId = PV.Operation.Id)
    LEFT OUTER JOIN @TableDuration TableDuration ON (TableDuration.OperationId = PV.Operation.Id)
WHERE
    PV.Operation.Id IN (SELECT Id FROM @OperationIds)
    AND PV.Operation.DomainId = @DomainId ");
            // orderBy is appended verbatim after the WHERE clause, so it must be a complete clause
            // or empty. The trailing space in the preceding text keeps it from running into
            // @DomainId.
            request.Append(orderBy);
            SqlCommand sqlCommand = conn.CreateSqlCommand(request.ToString());
            sqlCommand.Parameters.Clear();
            // Domain, operation ids, action ids and the validated status are always bound, because
            // every fragment references them whatever the filter holds.
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OperationIds", filter.OperationIds));
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", filter.ActionIds));
            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)EActionStatus.Validated));
            foreach (SqlParameter sqlParameter in sqlParams)
                sqlCommand.Parameters.Add(sqlParameter);
            // These conditional parameters follow the same tests the helpers use to append
            // @FarmId, the date bounds and @HarvestYearId. If a test changes in one place and not
            // the other, the batch either references an undeclared variable or receives an unused
            // one.
            if (!GuidHelper.IsNullOrEmpty(filter.FarmId))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter(
                    "@FarmId",
                    filter.FarmId));
            }
            // @SupportIds is bound unconditionally because every fragment restricts plots to the
            // selected supports. An empty list therefore makes every aggregate empty, and every
            // cost column comes back NULL.
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter(
                "@SupportIds",
                filter.SelectedSupportIds));
            if (filter.PeriodKindId == (int)EPeriodKind.FreeSelection)
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter(
                    "@StartingDate",
                    filter.StartingDate));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter(
                    "@EndingDate",
                    filter.EndingDate));
            }
            if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter(
                    "@HarvestYearId",
                    filter.HarvestYearId));
            }
            // CloseConnection ties the connection's lifetime to the returned reader, so the caller
            // must dispose the reader to release the connection.
            return sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
        }

        private static void AddTableDuration(StringBuilder request, OperationDetailFilter filter)
        {
            request.Append(@"
DECLARE @TableDuration TABLE (OperationId uniqueidentifier, Duration decimal(18,6))");
            // A null UsedFields means every column is computed. Otherwise the table stays declared
            // but empty when its column name is absent.
            if (filter.UsedFields != null && !filter.UsedFields.Contains("DUREE")) return;
            request.Append(@"
INSERT INTO @TableDuration (OperationId, Duration) 
(SELECT
	PV.Operation.Id,
	SUM((PV.ActionSupport.WorkedSurface * PV.Action.Duration)/NULLIF(Surf.Plot_Surface, 0))
FROM PV.Action
	INNER JOIN PV.ActionSupport ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
	INNER JOIN PV.Operation ON (PV.Operation.Id = PV.Action.OperationId AND PV.Operation.DomainId = PV.Action.DomainId)
	    INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
    INNER JOIN (
        SELECT Act.DomainId AS DomainId, Act.Id AS ActId, SUM(Act_Sup.WorkedSurface) As Plot_Surface
        FROM PV.Action AS Act 
            INNER JOIN PV.ActionSupport AS Act_Sup ON (Act_Sup.ActionId = Act.Id AND Act_Sup.DomainId = Act.DomainId)
        WHERE Act.DomainId = @DomainId 
            AND Act.Id IN (SELECT Id FROM @ActionIds)
            AND Act.OperationId IN (SELECT Id FROM @OperationIds)
        GROUP BY Act.DomainId, Act.Id, Act.OperationId
        ) AS Surf ON (Surf.DomainId = PV.Action.DomainId AND Surf.ActId = PV.Action.Id)
WHERE PV.Action.DomainId = @DomainId
    AND PV.Action.ActionStatusId = @ActionStatusId
    AND PV.Plot.SupportId IN (SELECT Id FROM @SupportIds)
    AND PV.Operation.Id IN (SELECT Id FROM @OperationIds)");
            if (!GuidHelper.IsNullOrEmpty(filter.FarmId)) request.Append(@"
    AND PV.Plot.FarmId = @FarmId");
            // In free-selection mode an action counts only if it lies wholly inside the range: it
            // must start on or after the start bound and end on or before the end bound.
            if (filter.PeriodKindId == (int)EPeriodKind.FreeSelection)
                request.Append(@"
    AND PV.Action.StartingDate >= @StartingDate
    AND PV.Action.EndingDate <= @EndingDate");
            if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
                request.Append(@"
    AND PV.Action.HarvestYearId = @HarvestYearId");
            request.Append(@"
GROUP BY PV.Operation.Id)");
        }

        /// <summary>
        /// Operation cost adds a surface part and an hourly part. For example, a surface price of
        /// 20 on 3 ha gives 60, and an hourly price of 15 on the 6 h prorated duration gives 90,
        /// for 150. A missing price row or a zero total surface yields 0 for that part through
        /// ISNULL. The price row is matched on farm group, harvest year and operation of the
        /// action.
        /// </summary>
        private static void AddTableOperationCost(StringBuilder request, OperationDetailFilter filter)
        {
            request.Append(@"
DECLARE @TableOperationCost TABLE (OperationId uniqueidentifier, OperationCost decimal(18,6)) ");
            if (filter.UsedFields != null && !filter.UsedFields.Contains("COUT_OPERATION")) return;
            request.Append(@"
INSERT INTO @TableOperationCost (OperationId, OperationCost) 
(SELECT
	PV.Operation.Id,
	SUM(
		(ISNULL(PV.OperationPrice.SurfacePrice,0) * (PV.ActionSupport.WorkedSurface))
		+
		(ISNULL(PV.OperationPrice.HourlyPrice,0) * ISNULL((PV.ActionSupport.WorkedSurface * PV.Action.Duration)/NULLIF(Surf.Plot_Surface, 0), 0))
	)
FROM PV.Action
    INNER JOIN (
        SELECT Act.DomainId AS DomainId, Act.Id AS ActId, SUM(Act_Sup.WorkedSurface) As Plot_Surface
        FROM PV.Action AS Act 
        INNER JOIN PV.ActionSupport AS Act_Sup ON (Act_Sup.ActionId = Act.Id AND Act_Sup.DomainId = Act.DomainId)
        WHERE Act.DomainId = @DomainId 
            AND Act.Id IN (SELECT Id FROM @ActionIds)
            AND Act.OperationId IN (SELECT Id FROM @OperationIds)
        GROUP BY Act.DomainId, Act.Id, Act.OperationId) AS Surf ON (Surf.DomainId = PV.Action.DomainId AND Surf.ActId = PV.Action.Id)
	INNER JOIN PV.ActionSupport ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
	INNER JOIN PV.Operation ON (PV.Operation.Id = PV.Action.OperationId AND PV.Operation.DomainId = PV.Action.DomainId)
	    LEFT OUTER JOIN PV.OperationPrice ON (PV.OperationPrice.DomainId = PV.Action.DomainId AND PV.OperationPrice.FarmGroupId = PV.Action.FarmGroupId AND PV.OperationPrice.HarvestYearId = PV.Action.HarvestYearId AND PV.OperationPrice.OperationId = PV.Action.OperationId)
	    INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
WHERE PV.Action.DomainId = @DomainId
    AND PV.Action.ActionStatusId = @ActionStatusId
    AND PV.Plot.SupportId IN (SELECT Id FROM @SupportIds)
    AND PV.Operation.Id IN (SELECT Id FROM @OperationIds)");
            if (!GuidHelper.IsNullOrEmpty(filter.FarmId)) request.Append(@"
    AND PV.Plot.FarmId = @FarmId");
            if (filter.PeriodKindId == (int)EPeriodKind.FreeSelection)
                request.Append(@"
    AND PV.Action.StartingDate >= @StartingDate
    AND PV.Action.EndingDate <= @EndingDate");
            if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
                request.Append(@"
    AND PV.Action.HarvestYearId = @HarvestYearId");
            request.Append(@"
GROUP BY PV.Operation.Id )");
        }

        private static void AddTableEquipmentCost(StringBuilder request, OperationDetailFilter filter, List<SqlParameter> sqlParams, Connect conn, BusinessResult br)
        {
            request.Append(@"
DECLARE @TableEquipmentCost TABLE (OperationId uniqueidentifier, EquipmentCost decimal(18,6))");
            // Returning here also skips the price loading below, so no @EquipmentPrices parameter
            // is added when the equipment column is excluded; the SQL that reads it is skipped
            // too.
            if (filter.UsedFields != null && !filter.UsedFields.Contains("COUT_MATERIEL")) return;
            request.Append(@"
INSERT INTO @TableEquipmentCost (OperationId, EquipmentCost) 
(SELECT
	PV.Operation.Id,
	SUM(
			EP.Price
			*
			(CONVERT(int,ROUND(PV.ActionSupport_Equipment.Duration,0)) * EP.IsHourUnit + PV.ActionSupport.WorkedSurface * (1-EP.IsHourUnit))
	)
FROM PV.Action
	INNER JOIN PV.ActionSupport ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
	INNER JOIN PV.Operation ON (PV.Operation.Id = PV.Action.OperationId AND PV.Operation.DomainId = PV.Action.DomainId)
    	LEFT OUTER JOIN PV.ActionSupport_Equipment ON (PV.ActionSupport_Equipment.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_Equipment.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Equipment.DomainId = PV.ActionSupport.DomainId)
        	LEFT OUTER JOIN @EquipmentPrices EP ON (PV.ActionSupport_Equipment.DomainId = EP.DomainId AND EP.EquipmentId = PV.ActionSupport_Equipment.EquipmentId AND EP.HarvestYearId = PV.Action.HarvestYearId)
    	INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
WHERE
    PV.Action.DomainId = @DomainId
    AND PV.Action.ActionStatusId = @ActionStatusId
    AND PV.Plot.SupportId IN (SELECT Id FROM @SupportIds)
    AND PV.Operation.Id IN (SELECT Id FROM @OperationIds)");
            if (!GuidHelper.IsNullOrEmpty(filter.FarmId)) request.Append(@"
    AND PV.Plot.FarmId = @FarmId");
            if (filter.PeriodKindId == (int)EPeriodKind.FreeSelection)
                request.Append(@"
    AND PV.Action.StartingDate >= @StartingDate
    AND PV.Action.EndingDate <= @EndingDate");
            if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
                request.Append(@"
    AND PV.Action.HarvestYearId = @HarvestYearId");
            request.Append(@"
GROUP BY PV.Operation.Id )");
            var loader = new EquipmentPriceLoader(br, conn);
            // Price lookup uses the selected supports. Dates are passed only in free-selection
            // mode, so otherwise the loader receives null bounds. Both parts of the returned tuple
            // feed the Load call below.
            var msResult = loader.GetHarvestYearIdsEquipmentIds(null, filter.SelectedSupportIds, filter.PeriodKindId == (int)EPeriodKind.FreeSelection ? filter.StartingDate : null, filter.PeriodKindId == (int)EPeriodKind.FreeSelection ? filter.EndingDate : null);
            // The filter's supply cost kind is passed through EconomicParams, so equipment prices
            // are priced under the same kind as supply prices.
            var prices = loader.Load(msResult.Item2, msResult.Item1, new EconomicParams { SupplyCostKind = (SupplyCostKind)filter.SupplyCostKindId });
            // The parameter goes into the shared list, not onto a command, because Load creates
            // the command only after all fragments are built.
            sqlParams.Add(EquipmentPriceParameter.GetPrices(prices.Content));
        }

        /// <summary>
        /// Labour cost has two modes, chosen by the operation price's PieceWorkPayement. When it is
        /// null or 0, cost is hours times the third's price, e.g. 5 h × 12 = 60. Otherwise it is
        /// quantity times the piece-work price, e.g. 100 × 0.5 = 50. A third price row applies when
        /// the action's ending date falls within its validity window, and a null bound leaves that
        /// side open. A row with no third duration in time mode produces NULL, which SUM skips.
        /// </summary>
        private static void AddTableThirdCost(StringBuilder request, OperationDetailFilter filter)
        {
            request.Append(@"
DECLARE @TableThirdCost TABLE (OperationId uniqueidentifier, ThirdCost decimal(18,6))");
            if (filter.UsedFields != null && !filter.UsedFields.Contains("COUT_MAIN_DOEUVRE")) return;
            request.Append(@"
INSERT INTO @TableThirdCost (OperationId, ThirdCost) 
(SELECT
	PV.Operation.Id,
	SUM(CASE WHEN PV.OperationPrice.PieceWorkPayement IS NULL OR PV.OperationPrice.PieceWorkPayement = 0
		THEN  PV.ActionSupport_Third.Duration  * ISNULL(PV.ThirdPrice.Price, 0)
		ELSE ISNULL(PV.ActionSupport_Third.Quantity, 0) * ISNULL(PV.OperationPrice.PieceWorkPrice, 0) END)
FROM PV.Action
	INNER JOIN PV.ActionSupport ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
	INNER JOIN PV.Operation ON (PV.Operation.Id = PV.Action.OperationId AND PV.Operation.DomainId = PV.Action.DomainId)
	    LEFT OUTER JOIN PV.OperationPrice ON (PV.Operation.DomainId = PV.OperationPrice.DomainId AND PV.Operation.Id = PV.OperationPrice.OperationId AND PV.Action.HarvestYearId = PV.OperationPrice.HarvestYearId AND PV.Action.FarmGroupId = PV.OperationPrice.FarmGroupId)
    	LEFT OUTER JOIN PV.ActionSupport_Third ON (PV.ActionSupport_Third.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_Third.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Third.DomainId = PV.ActionSupport.DomainId)
	        LEFT OUTER JOIN PV.ThirdPrice ON (PV.ThirdPrice.DomainId = PV.ActionSupport_Third.DomainId AND PV.ThirdPrice.ThirdId = PV.ActionSupport_Third.ThirdId AND (PV.ThirdPrice.StartingDate IS NULL OR PV.Action.EndingDate >= PV.ThirdPrice.StartingDate) AND (PV.ThirdPrice.EndingDate IS NULL OR PV.Action.EndingDate <= PV.ThirdPrice.EndingDate))
	    INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
WHERE PV.Action.DomainId = @DomainId
    AND PV.Action.ActionStatusId = @ActionStatusId
    AND PV.Plot.SupportId IN (SELECT Id FROM @SupportIds)
    AND PV.Operation.Id IN (SELECT Id FROM @OperationIds)");
            if (!GuidHelper.IsNullOrEmpty(filter.FarmId)) request.Append(@"
    AND PV.Plot.FarmId = @FarmId");
            if (filter.PeriodKindId == (int)EPeriodKind.FreeSelection)
                request.Append(@"
    AND PV.Action.StartingDate >= @StartingDate
    AND PV.Action.EndingDate <= @EndingDate");
            if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
                request.Append(@"
    AND PV.Action.HarvestYearId = @HarvestYearId");
            request.Append(@"
GROUP BY PV.Operation.Id )");
        }

        /// <summary>
        /// Supply cost is quantity times a unit price. The price from the farm named by the plot
        /// farm's PurchaseFarmId (SP_Purchase) takes precedence, and the plot's own farm price is
        /// the fallback. Both prices are matched on the action's harvest year.
        /// </summary>
        private static void AddTableSupplyCost(StringBuilder request, OperationDetailFilter filter)
        {
            request.Append(@"
DECLARE @TableSupplyCost TABLE (OperationId uniqueidentifier, SupplyCost decimal(18,6))");
            if (filter.UsedFields != null && !filter.UsedFields.Contains("COUT_APPRO")) return;
            request.Append(@"
INSERT INTO @TableSupplyCost (OperationId, SupplyCost) 
(SELECT
	PV.Operation.Id,
	SUM(    PV.ActionSupport_Supply.Quantity * ");
            // table préparée en amont si cout moyen pondéré
            if (filter.SupplyCostKindId == (int)SupplyCostKind.CumulatedAverage)
            {
                // The weighted-average column is chosen here to pair with the preparation step
                // that Load runs for this kind. The else branch uses the plain price for every
                // other kind.
                request.Append(@"
        ISNULL(SP_Purchase.WeightedAveragePrice, PV.SupplyPrice.WeightedAveragePrice)");
            }
            else
            {
                request.Append(@"
        ISNULL(SP_Purchase.Price, PV.SupplyPrice.Price)");
            }
            // The COUT_APPRO alias has no effect on the insert, which fills columns by position.
            // Because the supply joins are outer joins, an action without supplies contributes
            // NULL and does not change the sum.
            request.Append(@"
    ) AS COUT_APPRO
FROM PV.Action
	INNER JOIN PV.ActionSupport ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
	INNER JOIN PV.Operation ON (PV.Operation.Id = PV.Action.OperationId AND PV.Operation.DomainId = PV.Action.DomainId)
        INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
	    LEFT OUTER JOIN PV.ActionSupport_Supply  ON (PV.ActionSupport_Supply.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_Supply.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId)
	        LEFT OUTER JOIN PV.SupplyPrice ON (PV.ActionSupport_Supply.DomainId = PV.SupplyPrice.DomainId AND PV.ActionSupport_Supply.SupplyId = PV.SupplyPrice.SupplyId AND PV.SupplyPrice.HarvestYearId = PV.Action.HarvestYearId AND PV.SupplyPrice.FarmId = PV.Plot.FarmId) 
            LEFT OUTER JOIN PV.Farm ON (PV.Plot.DomainId = PV.Farm.DomainId AND PV.Plot.FarmId = PV.Farm.FarmId)
                LEFT OUTER JOIN PV.SupplyPrice SP_Purchase ON (PV.ActionSupport_Supply.DomainId = SP_Purchase.DomainId AND PV.ActionSupport_Supply.SupplyId = SP_Purchase.SupplyId AND SP_Purchase.HarvestYearId = PV.Action.HarvestYearId AND SP_Purchase.FarmId = PV.Farm.PurchaseFarmId) 
WHERE PV.Action.DomainId = @DomainId
    AND PV.Action.ActionStatusId = @ActionStatusId
    AND PV.Plot.SupportId IN (SELECT Id FROM @SupportIds)
    AND PV.Operation.Id IN (SELECT Id FROM @OperationIds)");
            if (!GuidHelper.IsNullOrEmpty(filter.FarmId)) request.Append(@"
    AND PV.Plot.FarmId = @FarmId");
            if (filter.PeriodKindId == (int)EPeriodKind.FreeSelection)
                request.Append(@"
    AND PV.Action.StartingDate >= @StartingDate
    AND PV.Action.EndingDate <= @EndingDate");
            // The clauses appended under this test are the same as in the other helpers. They must
            // match the @HarvestYearId binding in Load.
            if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
                request.Append(@"
AND PV.Action.HarvestYearId = @HarvestYearId");
            // Grouping by operation gives one row per operation, matching the one-to-one LEFT
            // OUTER JOIN in the final SELECT, so operation rows are not duplicated.
            request.Append(@"
GROUP BY PV.Operation.Id )");
        }
        #endregion
    } // Class OperationDetailDalService
} // Namespace Lanlavik.PV.Engine.DataAccess
