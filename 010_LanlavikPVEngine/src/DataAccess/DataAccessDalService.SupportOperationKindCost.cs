/*
 * Computes, for each operation kind, the work duration and the operation, equipment, labor and
 * supply costs spent on a set of supports, and returns the rows as an open data reader.
 * LoadSupportOperationKindCost reads a filter and may run a supply price computation first. It
 * then concatenates one T-SQL batch in which each requested cost column gets a table variable
 * filled from validated actions grouped by operation kind. A final SELECT lists every operation
 * kind with those tables left-joined. The same filter tests decide which SQL text and which
 * parameters are emitted, so the two must change together. SQL errors are recorded in the
 * BusinessResult before being rethrown.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Equipments;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Engine.Printing;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Returns one row per operation kind of the Lanlavik domain with NOM, IDENTIFIANT and one
        /// column per code requested in filter.UsedFields, or all six when UsedFields is null. A
        /// kind with no matching actions still appears, with NULL in its cost columns, because
        /// every cost table is left-joined. The caller owns the reader and must close it, which
        /// also closes the connection.
        /// </summary>
        public static IDataReader LoadSupportOperationKindCost(SupportOperationKindCostFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            Connect connectLocal;
            string queryText = string.Empty;
            SqlCommand command;
            // Guid.Empty stands for no harvest year: the IsNullOrEmpty checks below then leave out
            // both the HarvestYearId condition and its parameter.
            Guid harvestYearId = Guid.Empty;
            // Stays null when the filter has no support list or an empty one; this value, not
            // filter.SupportIds, is bound to @SupportIds later.
            List <Guid> supportIds = null;

            // A null argument is replaced by a local instance so Merge and the SQL error handler
            // always have a target; messages written to that instance never reach the caller.
            businessResult = businessResult ?? new BusinessResult();

            if (filter.HarvestYearId.HasValue)
            {
                harvestYearId = filter.HarvestYearId.Value;
            }
            if (filter.SupportIds != null && filter.SupportIds.Count > 0)
            {
                supportIds = filter.SupportIds;
            }

            // connectLocal creates and runs the command, while ComputeSupplyPrices below is given
            // the caller's connect.
            connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                // Runs before any SQL is built, and only when SupplyCostKindId is 1 and at least
                // one support id is given; its result is merged so its messages come back
                // alongside the reader.
                if (filter.SupplyCostKindId == 1 && filter.SupportIds != null && filter.SupportIds.Any())
                {
                    businessResult.Merge(VelreTo.ComputeSupplyPrices(filter.SupportIds, connect));
                }
                //Durée
                if (filter.UsedFields == null || filter.UsedFields.Contains("DUREE"))
                {
                    // Prorates each action's duration over its supports by worked surface. Surf
                    // sums WorkedSurface over all supports of one action, whatever @SupportIds
                    // holds, and each support row adds WorkedSurface * Duration / that sum.
                    // Example: an action of 10 h on supports of 2 and 3 units gives Plot_Surface
                    // 5, so the supports get 4 h and 6 h; with only the first in @SupportIds the
                    // kind totals 4 h. Because Surf is inner-joined and limited to @ActionIds,
                    // only actions listed there count. NULLIF turns a zero surface into NULL,
                    // which SUM skips.
                    queryText += @"DECLARE @TableDuration TABLE (OperationKindId int, Duration decimal(18,6)) 
							   INSERT INTO @TableDuration (OperationKindId, Duration) 
								    (SELECT
	                                    PV.Operation.OperationKindId,
	                                    SUM((PV.ActionSupport.WorkedSurface * PV.Action.Duration)/NULLIF(Surf.Plot_Surface, 0))
								     FROM
	                                    PV.Action
	                                    INNER JOIN PV.ActionSupport ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
	                                    INNER JOIN PV.Operation ON (PV.Operation.Id = PV.Action.OperationId AND PV.Operation.DomainId = PV.Action.DomainId)
	                                    INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
                                        INNER JOIN (
                                            SELECT Act.DomainId AS DomainId, Act.Id AS ActId, SUM(Act_Sup.WorkedSurface) As Plot_Surface
                                            FROM PV.Action AS Act 
                                            INNER JOIN PV.ActionSupport AS Act_Sup ON (Act_Sup.ActionId = Act.Id AND Act_Sup.DomainId = Act.DomainId)
                                            WHERE Act.DomainId = @DomainId 
                                                AND Act.Id IN (SELECT Id FROM @ActionIds)
                                            GROUP BY Act.DomainId, Act.Id, Act.OperationId) AS Surf ON (Surf.DomainId = PV.Action.DomainId AND Surf.ActId = PV.Action.Id)
								     WHERE PV.Action.DomainId = @DomainId
                                     AND PV.Action.ActionStatusId = @ActionStatusId
                                     AND PV.Plot.SupportId IN (Select Id From @SupportIds) ";
                    // Mirrors the parameter added near the end: the text may mention
                    // @HarvestYearId only when that parameter exists, or SQL Server rejects the
                    // undeclared variable. The same pairing holds for this clause and the date
                    // clause in every block below.
                    if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                    {
                        queryText += " AND PV.Action.HarvestYearId = @HarvestYearId ";
                    }

                    // With a period filter an action counts only when it lies wholly inside the
                    // window: it must start on or after @StartingDate and end on or before
                    // @EndingDate.
                    if (filter.PeriodKindId == (int)DateFilterKind.Period)
                    {
                        queryText += @" AND PV.Action.StartingDate >= @StartingDate
                                    AND PV.Action.EndingDate <= @EndingDate ";
                    }
                    // Closes the INSERT's SELECT, so one row per operation kind goes into the
                    // table variable, rounded to six decimals by its decimal(18,6) column.
                    queryText += @"      GROUP BY PV.Operation.OperationKindId) 
                                ";
                }

                //Coût opération
                if (filter.UsedFields == null || filter.UsedFields.Contains("COUT_OPERATION"))
                {
                    // Adds a surface charge and an hourly charge per support row: SurfacePrice *
                    // WorkedSurface plus HourlyPrice times the prorated duration computed as in
                    // the duration block. Prices come from OperationPrice matched on farm group,
                    // harvest year and operation, and a missing price or a zero Plot_Surface
                    // counts as 0 through ISNULL. Example: SurfacePrice 50 on 2 units plus
                    // HourlyPrice 30 for a 4 h share gives 100 + 120 = 220. Through the Surf join
                    // it only sees actions in @ActionIds.
                    queryText += @"DECLARE @TableOperationCost TABLE (OperationKindId int, OperationCost decimal(18,6)) 
							   INSERT INTO @TableOperationCost (OperationKindId, OperationCost) 
								    (SELECT
	                                    PV.Operation.OperationKindId,
	                                    SUM(
		                                    (ISNULL(PV.OperationPrice.SurfacePrice,0) * (PV.ActionSupport.WorkedSurface))
		                                    +
		                                    (ISNULL(PV.OperationPrice.HourlyPrice,0) * ISNULL((PV.ActionSupport.WorkedSurface * PV.Action.Duration)/NULLIF(Surf.Plot_Surface, 0), 0))
	                                    )
								     FROM
	                                    PV.Action 
                                        INNER JOIN (
                                            SELECT Act.DomainId AS DomainId, Act.Id AS ActId, SUM(Act_Sup.WorkedSurface) As Plot_Surface
                                            FROM PV.Action AS Act 
                                            INNER JOIN PV.ActionSupport AS Act_Sup ON (Act_Sup.ActionId = Act.Id AND Act_Sup.DomainId = Act.DomainId)
                                            WHERE Act.DomainId = @DomainId 
                                                AND Act.Id IN (SELECT Id FROM @ActionIds)
                                            GROUP BY Act.DomainId, Act.Id, Act.OperationId) AS Surf ON (Surf.DomainId = PV.Action.DomainId AND Surf.ActId = PV.Action.Id)
	                                    INNER JOIN PV.ActionSupport ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
	                                    INNER JOIN PV.Operation ON (PV.Operation.Id = PV.Action.OperationId AND PV.Operation.DomainId = PV.Action.DomainId)
	                                    LEFT OUTER JOIN PV.OperationPrice ON (PV.OperationPrice.DomainId = PV.Action.DomainId AND PV.OperationPrice.FarmGroupId = PV.Action.FarmGroupId AND PV.OperationPrice.HarvestYearId = PV.Action.HarvestYearId AND PV.OperationPrice.OperationId = PV.Action.OperationId)
	                                    INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
								     WHERE PV.Action.DomainId = @DomainId
                                     AND PV.Action.ActionStatusId = @ActionStatusId
                                     AND PV.Plot.SupportId IN (Select Id From @SupportIds) ";
                    if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                    {
                        queryText += " AND PV.Action.HarvestYearId = @HarvestYearId ";
                    }

                    if (filter.PeriodKindId == (int)DateFilterKind.Period)
                    {
                        queryText += @" AND PV.Action.StartingDate >= @StartingDate
                                    AND PV.Action.EndingDate <= @EndingDate ";
                    }

                    queryText += @"      GROUP BY PV.Operation.OperationKindId) 
                            ";
                }

                //Coût matériel
                if (filter.UsedFields == null || filter.UsedFields.Contains("COUT_MATERIEL"))
                {
                    // Charges each equipment line of a support at its price from @EquipmentPrices,
                    // matched by equipment and the action's harvest year. IsHourUnit picks the
                    // unit: at 1 the price multiplies the equipment duration rounded to whole
                    // hours, and at 0 it multiplies the worked surface. Example: price 40 with 2.6
                    // h rounds to 3 and gives 120, while price 40 per unit on 2.5 units gives 100.
                    // Support rows without equipment or without a price yield NULL, which SUM
                    // ignores. Unlike the first two blocks, this one is not restricted to
                    // @ActionIds.
                    queryText += @"DECLARE @TableEquipmentCost TABLE (OperationKindId int, EquipmentCost decimal(18,6)) 
							   INSERT INTO @TableEquipmentCost (OperationKindId, EquipmentCost) 
								    (SELECT
	                                    PV.Operation.OperationKindId,
	                                    SUM(
		                                    Eq.Price
		                                    *
		                                    (CONVERT(int,ROUND(PV.ActionSupport_Equipment.Duration,0)) * Eq.IsHourUnit + PV.ActionSupport.WorkedSurface * (1-Eq.IsHourUnit))
	
	                                    )
								     FROM
	                                    PV.Action
	                                    INNER JOIN PV.ActionSupport ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
	                                    INNER JOIN PV.Operation ON (PV.Operation.Id = PV.Action.OperationId AND PV.Operation.DomainId = PV.Action.DomainId)
	                                    LEFT OUTER JOIN PV.ActionSupport_Equipment ON (PV.ActionSupport_Equipment.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_Equipment.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Equipment.DomainId = PV.ActionSupport.DomainId)
	                                    LEFT OUTER JOIN @EquipmentPrices Eq ON (PV.ActionSupport_Equipment.DomainId = Eq.DomainId AND Eq.EquipmentId = PV.ActionSupport_Equipment.EquipmentId AND Eq.HarvestYearId = PV.Action.HarvestYearId)
	                                    INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
								     WHERE PV.Action.DomainId = @DomainId
                                     AND PV.Action.ActionStatusId = @ActionStatusId
                                     AND PV.Plot.SupportId IN (Select Id From @SupportIds) ";
                    if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                    {
                        queryText += " AND PV.Action.HarvestYearId = @HarvestYearId ";
                    }

                    if (filter.PeriodKindId == (int)DateFilterKind.Period)
                    {
                        queryText += @" AND PV.Action.StartingDate >= @StartingDate
                                    AND PV.Action.EndingDate <= @EndingDate ";
                    }

                    queryText += @"      GROUP BY PV.Operation.OperationKindId) 
                                ";
                }
                //Coût main d'oeuvre
                if (filter.UsedFields == null || filter.UsedFields.Contains("COUT_MAIN_DOEUVRE"))
                {
                    // Labor cost per third line. When the operation's PieceWorkPayement is NULL or
                    // 0, the cost is the third's Duration times the ThirdPrice valid at the
                    // action's EndingDate, where a NULL price date leaves that bound open and a
                    // missing price counts as 0. Otherwise it is Quantity times the operation's
                    // PieceWorkPrice. Example: 5 h at 12 gives 60, and piece work of 300 units at
                    // 0.2 also gives 60.
                    queryText += @"DECLARE @TableThirdCost TABLE (OperationKindId int, ThirdCost decimal(18,6)) 
							   INSERT INTO @TableThirdCost (OperationKindId, ThirdCost) 
								    (SELECT
	                                    PV.Operation.OperationKindId,
	                                    SUM(CASE WHEN PV.OperationPrice.PieceWorkPayement IS NULL OR PV.OperationPrice.PieceWorkPayement = 0
		                                THEN  PV.ActionSupport_Third.Duration  * ISNULL(PV.ThirdPrice.Price, 0)
										ELSE ISNULL(PV.ActionSupport_Third.Quantity, 0) * ISNULL(PV.OperationPrice.PieceWorkPrice, 0) END)
								     FROM
	                                    PV.Action
	                                    INNER JOIN PV.ActionSupport ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
	                                    INNER JOIN PV.Operation ON (PV.Operation.Id = PV.Action.OperationId AND PV.Operation.DomainId = PV.Action.DomainId)
										LEFT OUTER JOIN PV.OperationPrice ON (PV.Operation.DomainId = PV.OperationPrice.DomainId AND PV.Operation.Id = PV.OperationPrice.OperationId AND PV.Action.HarvestYearId = PV.OperationPrice.HarvestYearId AND PV.Action.FarmGroupId = PV.OperationPrice.FarmGroupId)
	                                    LEFT OUTER JOIN PV.ActionSupport_Third ON (PV.ActionSupport_Third.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_Third.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Third.DomainId = PV.ActionSupport.DomainId)
	                                    LEFT OUTER JOIN PV.ThirdPrice ON (PV.ThirdPrice.DomainId = PV.ActionSupport_Third.DomainId AND PV.ThirdPrice.ThirdId = PV.ActionSupport_Third.ThirdId AND (PV.ThirdPrice.StartingDate IS NULL OR PV.Action.EndingDate >= PV.ThirdPrice.StartingDate) AND (PV.ThirdPrice.EndingDate IS NULL OR PV.Action.EndingDate <= PV.ThirdPrice.EndingDate))
	                                    INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
								     WHERE PV.Action.DomainId = @DomainId
                                     AND PV.Action.ActionStatusId = @ActionStatusId
                                     AND PV.Plot.SupportId IN (Select Id From @SupportIds) ";
                    if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                    {
                        queryText += " AND PV.Action.HarvestYearId = @HarvestYearId ";
                    }

                    if (filter.PeriodKindId == (int)DateFilterKind.Period)
                    {
                        queryText += @" AND PV.Action.StartingDate >= @StartingDate
                                    AND PV.Action.EndingDate <= @EndingDate ";
                    }

                    queryText += @"      GROUP BY PV.Operation.OperationKindId) 
                            ";
                }
                //Coût approvisionnement (prix pur)
                if (filter.UsedFields == null || filter.UsedFields.Contains("COUT_APPRO_PU"))
                {
                    // Values each supply quantity at the price set for the farm's PurchaseFarmId
                    // in the action's harvest year. When that lookup finds nothing, it falls back
                    // to the plot's own farm price. Example: quantity 10 with no purchase-farm
                    // price and a farm price of 3.5 adds 35.
                    queryText += @"DECLARE @TableSupplyCost TABLE (OperationKindId int, SupplyCost decimal(18,6)) 
							   INSERT INTO @TableSupplyCost (OperationKindId, SupplyCost) 
								    (SELECT
	                                    PV.Operation.OperationKindId,
	                                    SUM(    PV.ActionSupport_Supply.Quantity  * ISNULL(SP_Purchase.Price, PV.SupplyPrice.Price)  ) AS COUT_APPRO
								     FROM
	                                    PV.Action
	                                    INNER JOIN PV.ActionSupport ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
	                                    INNER JOIN PV.Operation ON (PV.Operation.Id = PV.Action.OperationId AND PV.Operation.DomainId = PV.Action.DomainId)
                                        INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
	                                    LEFT OUTER JOIN PV.ActionSupport_Supply  ON (PV.ActionSupport_Supply.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_Supply.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId)
	                                    LEFT OUTER JOIN PV.SupplyPrice ON (PV.ActionSupport_Supply.DomainId = PV.SupplyPrice.DomainId AND PV.ActionSupport_Supply.SupplyId = PV.SupplyPrice.SupplyId AND PV.SupplyPrice.HarvestYearId = PV.Action.HarvestYearId AND PV.SupplyPrice.FarmId = PV.Plot.FarmId) 
                                        LEFT OUTER JOIN PV.Farm ON (PV.Farm.DomainId = PV.Plot.DomainId AND PV.Farm.FarmId = PV.PLot.FarmId)
	                                    LEFT OUTER JOIN PV.SupplyPrice SP_Purchase ON (PV.ActionSupport_Supply.DomainId = SP_Purchase.DomainId AND PV.ActionSupport_Supply.SupplyId = SP_Purchase.SupplyId AND SP_Purchase.HarvestYearId = PV.Action.HarvestYearId AND SP_Purchase.FarmId = PV.Farm.PurchaseFarmId)
								     WHERE PV.Action.DomainId = @DomainId
                                     AND PV.Action.ActionStatusId = @ActionStatusId
                                     AND PV.Plot.SupportId IN (Select Id From @SupportIds) ";
                    if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                    {
                        queryText += " AND PV.Action.HarvestYearId = @HarvestYearId ";
                    }

                    if (filter.PeriodKindId == (int)DateFilterKind.Period)
                    {
                        queryText += @" AND PV.Action.StartingDate >= @StartingDate
                                    AND PV.Action.EndingDate <= @EndingDate ";
                    }

                    queryText += @"      GROUP BY PV.Operation.OperationKindId)
                                ";
                }
                //Coût approvisionnement (prix moyen pondéré)
                if (filter.UsedFields == null || filter.UsedFields.Contains("COUT_APPRO_PMP"))
                {
                    // Uses the same joins as the unit-price block, but takes WeightedAveragePrice
                    // from the purchase farm first and from the plot's farm second. Only the table
                    // name and the price column differ, so a change to one supply block usually
                    // belongs in both.
                    queryText += @"DECLARE @TableSupplyWeightedAveragePriceCost TABLE (OperationKindId int, SupplyCost decimal(18,6)) 
							   INSERT INTO @TableSupplyWeightedAveragePriceCost (OperationKindId, SupplyCost) 
								    (SELECT
	                                    PV.Operation.OperationKindId,
	                                    SUM(    PV.ActionSupport_Supply.Quantity  * ISNULL(SP_Purchase.WeightedAveragePrice, PV.SupplyPrice.WeightedAveragePrice)     ) AS COUT_APPRO
								     FROM
	                                    PV.Action
	                                    INNER JOIN PV.ActionSupport ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
	                                    INNER JOIN PV.Operation ON (PV.Operation.Id = PV.Action.OperationId AND PV.Operation.DomainId = PV.Action.DomainId)
                                        INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
	                                    LEFT OUTER JOIN PV.ActionSupport_Supply  ON (PV.ActionSupport_Supply.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_Supply.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId)	                                    
	                                    LEFT OUTER JOIN PV.SupplyPrice ON (PV.ActionSupport_Supply.DomainId = PV.SupplyPrice.DomainId AND PV.ActionSupport_Supply.SupplyId = PV.SupplyPrice.SupplyId AND PV.SupplyPrice.HarvestYearId = PV.Action.HarvestYearId AND PV.SupplyPrice.FarmId = PV.Plot.FarmId) 
                                        LEFT OUTER JOIN PV.Farm ON (PV.Farm.DomainId = PV.Plot.DomainId AND PV.Farm.FarmId = PV.PLot.FarmId)
	                                    LEFT OUTER JOIN PV.SupplyPrice SP_Purchase ON (PV.ActionSupport_Supply.DomainId = SP_Purchase.DomainId AND PV.ActionSupport_Supply.SupplyId = SP_Purchase.SupplyId AND SP_Purchase.HarvestYearId = PV.Action.HarvestYearId AND SP_Purchase.FarmId = PV.Farm.PurchaseFarmId)
	                                    
								     WHERE PV.Action.DomainId = @DomainId
                                     AND PV.Action.ActionStatusId = @ActionStatusId
                                     AND PV.Plot.SupportId IN (Select Id From @SupportIds) ";
                    if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                    {
                        queryText += " AND PV.Action.HarvestYearId = @HarvestYearId ";
                    }

                    if (filter.PeriodKindId == (int)DateFilterKind.Period)
                    {
                        queryText += @" AND PV.Action.StartingDate >= @StartingDate
                                    AND PV.Action.EndingDate <= @EndingDate ";
                    }

                    queryText += @"      GROUP BY PV.Operation.OperationKindId) 
                            ";
                }

                // The column aliases match the UsedFields codes, so a reader column exists under a
                // code only when that code was requested. NOM is whatever SQL text
                // GetResourceString returns, spliced into the select list.
                queryText += @"SELECT
                                " + SqlQueryService.GetResourceString("PV_System.OperationKind.NameResourceId") + @" as NOM,
                                Id AS IDENTIFIANT ";


                // Each column below needs its table variable declared above and its join added
                // after FROM under the same UsedFields test; selecting a column whose join was
                // skipped makes the batch fail.
                if (filter.UsedFields == null || filter.UsedFields.Contains("COUT_OPERATION"))
                {
                    queryText += @" , TableOperationCost.OperationCost AS COUT_OPERATION ";
                }

                if (filter.UsedFields == null || filter.UsedFields.Contains("COUT_MATERIEL"))
                {
                    queryText += @" , TableEquipmentCost.EquipmentCost AS COUT_MATERIEL ";
                }
                if (filter.UsedFields == null || filter.UsedFields.Contains("COUT_MAIN_DOEUVRE"))
                {
                    queryText += @" , TableThirdCost.ThirdCost AS COUT_MAIN_DOEUVRE ";
                }
                if (filter.UsedFields == null || filter.UsedFields.Contains("COUT_APPRO_PU"))
                {
                    queryText += @" , TableSupplyCost.SupplyCost AS COUT_APPRO_PU ";
                }
                if (filter.UsedFields == null || filter.UsedFields.Contains("COUT_APPRO_PMP"))
                {
                    queryText += @" , TableSupplyWeightedAveragePriceCost.SupplyCost AS COUT_APPRO_PMP ";
                }
                if (filter.UsedFields == null || filter.UsedFields.Contains("DUREE"))
                {
                    queryText += @" , TableDuration.Duration AS DUREE ";
                }

                // Operation kinds form the driving table, so every kind is listed even when no
                // cost table has a row for it.
                queryText += @"
                          FROM
                                PV_System.OperationKind ";
                if (filter.UsedFields == null || filter.UsedFields.Contains("COUT_OPERATION"))
                {
                    queryText += @" LEFT OUTER JOIN @TableOperationCost TableOperationCost ON (TableOperationCost.OperationKindId = PV_System.OperationKind.Id) ";
                }

                if (filter.UsedFields == null || filter.UsedFields.Contains("COUT_MATERIEL"))
                {
                    queryText += @" LEFT OUTER JOIN @TableEquipmentCost TableEquipmentCost ON (TableEquipmentCost.OperationKindId = PV_System.OperationKind.Id) ";
                }
                if (filter.UsedFields == null || filter.UsedFields.Contains("COUT_MAIN_DOEUVRE"))
                {
                    queryText += @" LEFT OUTER JOIN @TableThirdCost TableThirdCost ON (TableThirdCost.OperationKindId = PV_System.OperationKind.Id) ";
                }
                if (filter.UsedFields == null || filter.UsedFields.Contains("COUT_APPRO_PU"))
                {
                    queryText += @" LEFT OUTER JOIN @TableSupplyCost TableSupplyCost ON (TableSupplyCost.OperationKindId = PV_System.OperationKind.Id) ";
                }
                if (filter.UsedFields == null || filter.UsedFields.Contains("COUT_APPRO_PMP"))
                {
                    queryText += @" LEFT OUTER JOIN @TableSupplyWeightedAveragePriceCost TableSupplyWeightedAveragePriceCost ON (TableSupplyWeightedAveragePriceCost.OperationKindId = PV_System.OperationKind.Id) ";
                }
                if (filter.UsedFields == null || filter.UsedFields.Contains("DUREE"))
                {
                    queryText += @" LEFT OUTER JOIN @TableDuration TableDuration ON (TableDuration.OperationKindId = PV_System.OperationKind.Id) ";
                }

                // Kinds are filtered on @LanlavikDomainId, while the actions in the cost blocks
                // are filtered on @DomainId; both parameters are bound below.
                queryText += @"
                          WHERE
                                PV_System.OperationKind.DomainId = @LanlavikDomainId ";

                // orderBy is appended verbatim after the WHERE clause, so it must be empty or a
                // complete clause such as ORDER BY NOM that uses the output aliases.
                queryText = queryText + orderBy;

                command = connectLocal.CreateSqlCommand(queryText);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                // Supplies the @EquipmentPrices table read by the equipment block; it is built
                // from businessResult and connectLocal and is added whether or not that block is
                // present.
                command.Parameters.Add(EquipmentPriceParameter.Create(businessResult, connectLocal));
                // Only actions whose status equals ValidatedAction enter any cost table.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)IntValues.ValidatedAction));
                // If @SupportIds holds no rows, every IN filter matches nothing and all cost
                // columns come back NULL.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));
                // filter.ActionIds is bound as given. Only the duration and operation-cost blocks
                // read @ActionIds, and an action absent from it adds nothing to those two columns.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", filter.ActionIds));

                // SQL Server accepts unused parameters, but every variable in the text needs one,
                // so these conditions must stay identical to those used when the text was built.
                if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                }

                if (filter.PeriodKindId == (int)DateFilterKind.Period)
                {
                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", filter.StartingDate));
                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", filter.EndingDate));
                }

                // CloseConnection ties the connection's lifetime to the reader: closing the reader
                // closes the connection, so nothing here closes it on success.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException ex)
            {
                // The error is recorded in businessResult and then rethrown with throw; so the
                // original stack trace is kept. Exceptions other than SqlException pass through
                // untouched.
                var handler = new SqlDataExceptionHandler<object>();
                handler.Analyze(ex, businessResult);
                throw;
            }
        }
    }
}
