/*
 * Builds and runs one SQL query that lists, for each selected main plot support and each operation
 * of the domain, the prorated duration and the operation, equipment, third and supply costs of
 * valid actions. LoadSupports first pairs every requested support, and each sub-plot support under
 * it, with its main support. Load passes those pairs as a table parameter so the CTEs can add
 * sub-plot actions onto the main support. Optional harvest year, date window and operation filters
 * are applied both in the action CTE and in the final SELECT. Equipment prices are loaded in C#
 * and sent as a parameter, and the open reader is handed back to the caller.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using System.Text;
using System.Runtime.CompilerServices;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing;

namespace Lanlavik.PV.Engine.DataAccess;

/// <summary>
/// Service de chargement de la vue comparative des couts d'operations culturales.
/// </summary>
public static class PlotOperationCostDalService
{
    /// <summary>
    /// Pairs a support with the main support its costs are reported under; a main support is paired
    /// with itself.
    /// </summary>
    private class Support
    {
        public Guid SupportId { get; set; }

        public Guid MainSupportId { get; set; }
    }

    /// <summary>
    /// Returns the sub-plot supports (plot kind 4) whose main plot's support is in supportIds, each
    /// paired with that main support, then one self-pair per input id. For example, input {M} with
    /// sub-plots S1 and S2 under M gives (S1,M), (S2,M), (M,M). An empty input gives an empty list.
    /// </summary>
    private static List<Support> LoadSupports(IReadOnlyCollection<System.Guid> supportIds, Progiciel.Data.Connect conn)
    {
        // The plot kind is written into the text with the invariant culture, not passed as a
        // parameter.
        string query = FormattableStringFactory.Create("""
SELECT SupportIds.Id AS MainSupportId, P.SupportId AS SupportId
FROM PV.Plot P 
    INNER JOIN PV.Plot MainPlot ON P.DomainId = MainPlot.DomainId AND P.MainPlotId = MainPlot.Id
        INNER JOIN @SupportIds SupportIds ON MainPlot.SupportId = SupportIds.Id
WHERE P.DomainId = @DomainId AND P.PVPlotKindId = {0}

""", 4).ToString(System.Globalization.CultureInfo.InvariantCulture);

        List<Support> ret = new();
        using (SqlCommand queryCmd = conn.CreateSqlCommand(query))
        {
            queryCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            queryCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));

            using (SqlDataReader dr = queryCmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    Support s = new()
                    {
                        SupportId = SqlQueryService.GetGuidFromDataReader(dr, "SupportId"),
                        MainSupportId = SqlQueryService.GetGuidFromDataReader(dr, "MainSupportId"),
                    };
                    ret.Add(s);
                }
            }
        }

        // Pour les parcelles dont le support n'est pas une sous-parcelle, le support principal est le support de la parcelle
        foreach (Guid supportId in supportIds)
        {
            // Self-pairs are added after the query rows, one per input id, so a duplicate input id
            // gives a duplicate pair.
            Support s = new()
            {
                SupportId = supportId,
                MainSupportId = supportId,
            };

            ret.Add(s);
        }

        return ret;
    }

    /// <summary>
    /// Charge la vue comparative des couts d'operations culturales.
    /// </summary>
    /// <param name="harvestYearId">Optionnel. Restreindre le chargement a cette id d'annee culturale.</param>
    /// <param name="operationIds">Optionnel. Restreindre le chargement aux operations</param>
    /// <param name="supportIds">Restreindre le chargement aux ids de supports principaux.</param>
    /// <param name="parameters">Parametres du document</param>
    /// <param name="orderBy">Tri de la sortie</param>
    /// <param name="conn">Connexion BD</param>
    /// <param name="br">BR</param>
    /// <returns>Datareader </returns>
    public static IDataReader Load(
        Guid? harvestYearId,
        IReadOnlyCollection<Guid>? operationIds,
        IReadOnlyCollection<Guid>? supportIds,
        ComparisonOperationDocumentParameters parameters,
        string orderBy,
        Progiciel.Data.Connect conn,
        Data.BusinessResult br)
    {
        // The supply price computation, the equipment price loader and both commands all use this
        // connection.
        var connLocal = DalHelper.GetConnectLocal(conn);

        List<Support> supports = LoadSupports(supportIds, connLocal);


        // Flat list of every involved support, main and sub, used for supply price computation and
        // equipment price lookup.
        var supportIdList = supports.Select(item => item.SupportId).ToList();

        // With supply cost kind 1, supply prices are recomputed for all involved supports before
        // the cost query runs, and their result is merged into br.
        if (parameters.SupplyCostKindId == 1)
        {
            br.Merge(PV.Engine.Economic.VelreTo.ComputeSupplyPrices(supportIdList, connLocal));
        }

        List<SqlParameter> parameterList = new();
        parameterList.Add(SqlQueryService.CreateDomainIdParameter());
        // Value1 carries the support and Value2 the main support, the order in which the Plots CTE
        // reads them back.
        parameterList.Add(SqlQueryService.CreateNListParameter("@SupportIds", supports.Select(item => Tuple.Create(item.SupportId, item.MainSupportId)).ToList()));

        StringBuilder query = new();
        query.Append(@"
WITH");        

query.Append(FormattableStringFactory.Create(@"
Plots(MainSupportId, SupportId) AS (
    SELECT Value2, Value1 FROM @SupportIds
),
").ToString(System.Globalization.CultureInfo.InvariantCulture));


        // Actions keeps each valid action once per selected support it touched, tagged with that
        // support's main support and the surface worked there. Its WHERE clause is left open so
        // the optional filters below can be appended.
        query.Append(FormattableStringFactory.Create(@"
Actions(DomainId, Id, OperationId, Duration, HarvestYearId, FarmGroupId, StartingDate, EndingDate, SupportId, MainSupportId, WorkedSurface) AS (
    SELECT A.DomainId, A.Id, A.OperationId, A.Duration, A.HarvestYearId, A.FarmGroupId, A.StartingDate, A.EndingDate, Act_Sup.SupportId, P.MainSupportId, Act_Sup.WorkedSurface
    FROM PV.Action A
        INNER JOIN PV.ActionSupport AS Act_Sup ON Act_Sup.ActionId = A.Id AND Act_Sup.DomainId = A.DomainId
            INNER JOIN Plots P on Act_Sup.SupportId = P.SupportId
    WHERE 
        A.ActionStatusId = {0} ", (int)ActionStatus.ValidAction).ToString(System.Globalization.CultureInfo.InvariantCulture));

        if (harvestYearId.HasValue)
        {
            // @HarvestYearId is added to the list once but is used here and again in the final
            // WHERE.
            query.Append("""
        AND A.HarvestYearId = @HarvestYearId 
""");
            parameterList.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));
        }

        if (parameters.PeriodKindId == (int)PeriodKind.ByDate)
        {
            // Only actions lying wholly inside the window are kept: they must start on or after
            // StartingDate and end on or before EndingDate.
            query.Append(""" 
        AND A.StartingDate >= @StartingDate
        AND A.EndingDate <= @EndingDate 
""");

            parameterList.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", parameters.StartingDate));
            parameterList.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", parameters.EndingDate));
        }


        // A null operationIds applies no operation filter, while an empty list matches no action;
        // @OperationIds is reused in the final WHERE.
        if (operationIds != null)
        {
            query.Append("""

        AND A.OperationId IN (SELECT Id FROM @OperationIds) 
""");
            parameterList.Add(SqlQueryService.CreateGuidTableParameter("@OperationIds", operationIds));
        }
        
        // Closes the Actions CTE, so it must come after every optional filter.
        query.Append("""

),
""");

        // Sums worked surface over all supports of each action, with no filter, so the prorating
        // denominator is the action's whole surface even when only some of its supports are
        // selected.
        query.Append("""
ActionTotalWorkedSurface(DomainId, ActionId, Surface) AS (
    SELECT A.DomainId, A.Id, SUM(Act_Sup.WorkedSurface)
    FROM PV.Action A 
        INNER JOIN PV.ActionSupport AS Act_Sup ON Act_Sup.ActionId = A.Id AND Act_Sup.DomainId = A.DomainId
    GROUP BY A.DomainId, A.Id
),
""");

// The duration is prorated by surface share. For example, an action of 10 h over 3 ha of which
// this plot worked 1 ha contributes 10 * 1 / 3 = 3.33 h. A total surface of zero gives no
// duration share.
query.Append("""
PlotOperationDuration (DomainId, OperationId, SupportId, Duration) AS (
    SELECT
        A.DomainId,
        A.OperationId,
        A.MainSupportId,
        SUM((A.WorkedSurface * A.Duration) / NULLIF(Surf.Surface, 0))
    FROM Actions A
        INNER JOIN ActionTotalWorkedSurface Surf ON Surf.DomainId = A.DomainId AND Surf.ActionId = A.Id
    GROUP BY A.DomainId, A.OperationId, A.MainSupportId
),
""");

// Surface price applies to the worked surface and hourly price to the prorated duration. A missing
// price counts as 0, and a zero total surface drops only the hourly part. For example, 20 per ha
// over 1 ha plus 30 per hour over 3.33 h gives 20 + 100 = 120.
query.Append("""
PlotOperationOperationCost (DomainId, OperationId, SupportId, Cost) AS (
    SELECT
        A.DomainId,
        A.OperationId,
        A.MainSupportId,
        SUM(
		    (ISNULL(PV.OperationPrice.SurfacePrice, 0) * (A.WorkedSurface)) +
		    (ISNULL(PV.OperationPrice.HourlyPrice, 0) * ISNULL((A.WorkedSurface * A.Duration) / NULLIF(Surf.Surface, 0), 0))
        )
    FROM Actions A
        INNER JOIN ActionTotalWorkedSurface Surf ON Surf.DomainId = A.DomainId AND Surf.ActionId = A.Id
        LEFT OUTER JOIN PV.OperationPrice ON PV.OperationPrice.DomainId = A.DomainId AND PV.OperationPrice.FarmGroupId = A.FarmGroupId AND PV.OperationPrice.HarvestYearId = A.HarvestYearId AND PV.OperationPrice.OperationId = A.OperationId
    GROUP BY A.DomainId, A.OperationId, A.MainSupportId
),
""");

// IsHourUnit acts as a 0/1 switch: hourly equipment is charged on its duration rounded to whole
// hours, other equipment on the worked surface. For example, price 15 with IsHourUnit 1 and a
// duration of 2.6 gives 15 * 3 = 45. Rows are matched on the actual support, then summed under the
// main support.
query.Append("""
PlotOperationEquipmentCost (DomainId, OperationId, SupportId, Cost) AS (
	SELECT
        A.DomainId,
        A.OperationId,
        A.MainSupportId,
	    SUM(
			    EP.Price
			    *
			    (CONVERT(int, ROUND(PV.ActionSupport_Equipment.Duration, 0)) * EP.IsHourUnit + A.WorkedSurface * (1 - EP.IsHourUnit))
	    )
	FROM Actions A
	    LEFT OUTER JOIN PV.ActionSupport_Equipment ON PV.ActionSupport_Equipment.ActionId = A.Id AND PV.ActionSupport_Equipment.SupportId = A.SupportId AND PV.ActionSupport_Equipment.DomainId = A.DomainId
	    LEFT OUTER JOIN @EquipmentPrices EP ON PV.ActionSupport_Equipment.DomainId = EP.DomainId AND EP.EquipmentId = PV.ActionSupport_Equipment.EquipmentId AND EP.HarvestYearId = A.HarvestYearId
    GROUP BY A.DomainId, A.OperationId, A.MainSupportId
),
""");

        // The equipment lookup covers all involved supports and uses the date window only when the
        // period kind is by date; both items of the returned pair are passed to loader.Load.
        Engine.Economic.Equipments.EquipmentPriceLoader loader = new(br, connLocal);
        var ids = loader.GetHarvestYearIdsEquipmentIds(
            null,
            supportIdList,
            parameters.PeriodKindId == (int)PeriodKind.ByDate ? parameters.StartingDate : null,
            parameters.PeriodKindId == (int)PeriodKind.ByDate ? parameters.EndingDate : null);

        // The same SupplyCostKindId that decided the supply price computation sets the cost kind
        // of the equipment prices.
        Engine.Economic.Equipments.EquipmentPrices equipmentPrices = loader.Load(ids.Item2, ids.Item1, new Engine.Economic.EconomicParams() { SupplyCostKind = (Common.Economic.SupplyCostKind)parameters.SupplyCostKindId });
        // Parameters are only bound after the text is complete, so adding this one after the
        // equipment CTE text is enough.
        parameterList.Add(Engine.Economic.Equipments.EquipmentPriceParameter.GetPrices(equipmentPrices.Content));

        // Without piece-work payment (null or 0), third cost is duration times the third price
        // valid at the action's ending date, where either price bound may be open. Otherwise it is
        // quantity times the operation's piece-work price. A null duration makes that term null,
        // which SUM skips.
        query.Append("""
PlotOperationThirdCost (DomainId, OperationId, SupportId, Cost) AS (
    SELECT
        A.DomainId,
        A.OperationId,
        A.MainSupportId,
	    SUM(
            CASE 
            WHEN PV.OperationPrice.PieceWorkPayement IS NULL OR PV.OperationPrice.PieceWorkPayement = 0
		    THEN  PV.ActionSupport_Third.Duration  * ISNULL(PV.ThirdPrice.Price, 0)
		    ELSE ISNULL(PV.ActionSupport_Third.Quantity, 0) * ISNULL(PV.OperationPrice.PieceWorkPrice, 0) 
            END
        )
	FROM Actions A
	    LEFT OUTER JOIN PV.OperationPrice ON (A.DomainId = PV.OperationPrice.DomainId AND A.OperationId = PV.OperationPrice.OperationId AND A.HarvestYearId = PV.OperationPrice.HarvestYearId AND A.FarmGroupId = PV.OperationPrice.FarmGroupId)
	    LEFT OUTER JOIN PV.ActionSupport_Third ON PV.ActionSupport_Third.ActionId = A.Id AND PV.ActionSupport_Third.SupportId = A.SupportId AND PV.ActionSupport_Third.DomainId = A.DomainId
        	LEFT OUTER JOIN PV.ThirdPrice ON PV.ThirdPrice.DomainId = PV.ActionSupport_Third.DomainId AND PV.ThirdPrice.ThirdId = PV.ActionSupport_Third.ThirdId AND (PV.ThirdPrice.StartingDate IS NULL OR A.EndingDate >= PV.ThirdPrice.StartingDate) AND (PV.ThirdPrice.EndingDate IS NULL OR A.EndingDate <= PV.ThirdPrice.EndingDate)
    GROUP BY A.DomainId, A.OperationId, A.MainSupportId
),
""");

        // Two totals come from the same quantities, one at weighted average price and one at unit
        // price. Each price is taken from the plot farm's purchase farm when a row exists there,
        // else from the plot's own farm, for the action's harvest year.
        query.Append("""
PlotOperationSupplyCost (DomainId, OperationId, SupportId, CostPMP, CostPU) AS (
    SELECT
        A.DomainId,
        A.OperationId,
        A.MainSupportId,
	    SUM(PV.ActionSupport_Supply.Quantity * ISNULL(SP_Purchase.WeightedAveragePrice, SP.WeightedAveragePrice)),
        SUM(PV.ActionSupport_Supply.Quantity * ISNULL(SP_Purchase.Price, SP.Price))
    FROM Actions A
        INNER JOIN PV.Plot ON (PV.Plot.DomainId = A.DomainId AND A.SupportId = PV.Plot.SupportId)
            INNER JOIN PV.Farm ON (PV.Plot.DomainId = PV.Farm.DomainId AND PV.Plot.FarmId = PV.Farm.FarmId)
	    LEFT OUTER JOIN PV.ActionSupport_Supply  ON PV.ActionSupport_Supply.DomainId = A.DomainId AND PV.ActionSupport_Supply.SupportId = A.SupportId AND PV.ActionSupport_Supply.ActionId = A.Id
            LEFT OUTER JOIN PV.SupplyPrice SP ON PV.ActionSupport_Supply.DomainId = SP.DomainId AND PV.ActionSupport_Supply.SupplyId = SP.SupplyId AND SP.HarvestYearId = A.HarvestYearId AND SP.FarmId = PV.Plot.FarmId
            LEFT OUTER JOIN PV.SupplyPrice SP_Purchase ON PV.ActionSupport_Supply.DomainId = SP_Purchase.DomainId AND PV.ActionSupport_Supply.SupplyId = SP_Purchase.SupplyId AND SP_Purchase.HarvestYearId = A.HarvestYearId AND SP_Purchase.FarmId = PV.Farm.PurchaseFarmId
    GROUP BY A.DomainId, A.OperationId, A.MainSupportId
)
""");

// The cross join gives one row per selected main plot and per operation of the domain, even with
// no action; the cost columns are then NULL, not 0. Limiting P.SupportId to Plots.MainSupportId
// keeps only main supports.
query.Append("""
SELECT 
    O.Id AS OPERATION_IDT,
    O.Name AS OPERATION_NOM,
    Duration.Duration AS DUREE,
    OpCost.Cost AS COUT_OPERATION,
    EquipmentCost.Cost AS COUT_MATERIEL,
    ThirdCost.Cost AS COUT_MAIN_DOEUVRE,
    SupplyCost.CostPMP AS COUT_APPRO_PMP,
    SupplyCost.CostPU AS COUT_APPRO_PU
FROM PV.Plot P
    CROSS JOIN PV.Operation O
    LEFT OUTER JOIN PlotOperationDuration Duration ON P.DomainId = Duration.DomainId AND P.SupportId = Duration.SupportId AND O.Id = Duration.OperationId
    LEFT OUTER JOIN PlotOperationOperationCost OpCost ON P.DomainId = OpCost.DomainId AND P.SupportId = OpCost.SupportId AND O.Id = OpCost.OperationId
    LEFT OUTER JOIN PlotOperationEquipmentCost EquipmentCost ON P.DomainId = EquipmentCost.DomainId AND P.SupportId = EquipmentCost.SupportId AND O.Id = EquipmentCost.OperationId
    LEFT OUTER JOIN PlotOperationThirdCost ThirdCost ON P.DomainId = ThirdCost.DomainId AND P.SupportId = ThirdCost.SupportId AND O.Id = ThirdCost.OperationId
    LEFT OUTER JOIN PlotOperationSupplyCost SupplyCost ON P.DomainId = SupplyCost.DomainId AND P.SupportId = SupplyCost.SupportId AND O.Id = SupplyCost.OperationId
WHERE 
    P.DomainId = @DomainId AND O.DomainId = @DomainId
    AND P.SupportId IN (SELECT MainSupportId FROM Plots)
""");

        if (operationIds != null)
        {
            query.Append("""

    AND O.Id IN (SELECT Id FROM @OperationIds)
""");
        }

        // The plot itself must also belong to the requested harvest year.
        if (harvestYearId.HasValue)
        {
            query.Append(""" 
    AND P.HarvestYearId = @HarvestYearId 
""");
        }

        // orderBy is appended verbatim after the last condition, which ends without a newline, so
        // it must be a full clause starting with whitespace, or empty.
        query.Append(orderBy);
        
        SqlCommand command = connLocal.CreateSqlCommand(query.ToString());
        foreach (SqlParameter parameter in parameterList)
        {
           command.Parameters.Add(parameter); 
        }

        // CloseConnection makes closing the returned reader also close the command's connection,
        // so the caller must close it.
        return command.ExecuteReader(CommandBehavior.CloseConnection);
    }
}
