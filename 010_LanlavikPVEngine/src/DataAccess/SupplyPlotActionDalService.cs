/*
 * Builds and runs one SQL batch that lists supplies for a printing filter, with optional
 * per-supply cost, quantity, action-count and farm totals and an optional level read from risk
 * phrase codes. Load checks the filter, gets the SQL text from ComputeQuery, binds only the
 * parameters that text uses under the same filter conditions, and returns an open reader.
 * ComputeQuery declares a table variable and fills it when a price-related field is requested,
 * after merging a price computation into the BusinessResult. It then selects supply rows
 * left-joined to that table. The level fragments must be emitted in order: declare, fill, then
 * field.
 */
using System;
using System.Data;
using System.Data.Common;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.DataAccess
{
    public static class SupplyPlotActionDalService
    {
        /// <summary>
        /// Returns an open reader over one row per matching supply. Because of
        /// CommandBehavior.CloseConnection, closing the reader also closes the connection, so the
        /// caller must dispose it.
        /// </summary>
        public static IDataReader Load(SupplyPlotActionPrintingFilter filter, string orderBy, Connect connect,
            BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            // A null businessResult is replaced by a local one, so ComputeQuery's price merge and
            // the SQL error analysis always have a target.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            var connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                // ComputeQuery may run the price computation before the command exists, so its
                // messages reach businessResult even if the query later fails.
                var sqlQuery = ComputeQuery(filter, orderBy, businessResult, connect);

                var sqlCmd = connectLocal.CreateSqlCommand(sqlQuery);

                sqlCmd.Parameters.Clear();


                // Both domain parameters are always added, because the final WHERE clause and the
                // botanical species join reference them in every query.
                sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                // Each conditional parameter below mirrors a condition in ComputeQuery that adds
                // text referencing it. Both sides must change together, or the batch names an
                // undeclared variable.
                if (!filter.HarvestId.IsNullOrEmpty())
                {
                    sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter(
                        "@HarvestYearId",
                        filter.HarvestId));
                }

                // A null or empty SupplyIds adds no parameter, and ComputeQuery then filters on
                // Supply.Id IS NULL, so the reader returns no rows.
                if (filter.SupplyIds != null && filter.SupplyIds.Count > 0)
                {
                    sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter(
                        "@SupplyIds",
                        filter.SupplyIds));
                }

                if (filter.SelectedPlotIds != null && filter.SelectedPlotIds.Count > 0)
                {
                    sqlCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter(
                        "@PlotIds",
                        filter.SelectedPlotIds));
                }

                if (filter.ActionStatuses != null && filter.ActionStatuses.Count > 0)
                {
                    sqlCmd.Parameters.Add(SqlQueryService.CreateIntTableParameter(
                        "@ActionStatusIds",
                        filter.ActionStatuses));
                }

                // Dates are bound only for a range period, matching the date clause ComputeQuery
                // adds in the same case.
                if (filter.PeriodKindId == PeriodKind.Range)
                {
                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableDateParameter(
                        "@StartingDate",
                        filter.StartingDate));

                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableDateParameter(
                        "@EndingDate",
                        filter.EndingDate));
                }


                return sqlCmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException sqlException)
            {
                var sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                sqlDataExceptionHandler.Analyze(sqlException, businessResult);

                throw;
            }
        }


        /// <summary>
        /// The table variable exists only within the batch, so this declaration must come before
        /// GetInitPhytoCmrTable and GetCmrLevelField in the same query text.
        /// </summary>
        public static string GetDeclarePhytoCmrTable()
        {
            return "\r\nDECLARE @PhytoCmr TABLE(RiskPhraseId int, Level int);";
        }


        public static string GetInitPhytoCmrTable()
        {
            // Each risk phrase gets level 1 if its code contains H340, H350 or H360, level 2 for
            // H341, H351 or H361, and NULL otherwise.
            return @"
INSERT INTO @PhytoCmr
SELECT RP.Id,
CASE 
    WHEN (RP.Code LIKE '%H340%' OR RP.Code LIKE '%H350%' OR RP.Code LIKE '%H360%') THEN 1
    WHEN (RP.Code LIKE '%H341%' OR RP.Code LIKE '%H351%' OR RP.Code LIKE '%H361%') THEN 2
    ELSE NULL
END
FROM PV_System.RiskPhrase RP;";
        }


        public static string GetCmrLevelField(string aliasName)
        {
            // This is a correlated subquery on the outer PV.Supply row, so it is only valid inside
            // a query selecting from PV.Supply. MIN makes level 1 win: a supply with phrases at
            // levels 2 and 1 gets 1, and one with no matching phrase gets NULL.
            return FormattableString.Invariant($@"
    (
        SELECT MIN(PhytoCmr.Level)
        FROM PV.Supply_RiskPhrase SRP
            INNER JOIN @PhytoCmr PhytoCmr on SRP.RiskPhraseId = PhytoCmr.RiskPhraseId
        WHERE
            SRP.DomainId = PV.Supply.DomainId and SRP.SupplyId = PV.Supply.Id 
    ) AS {aliasName}");
        }


        private static string ComputeQuery(SupplyPlotActionPrintingFilter filter,
            string orderBy, BusinessResult businessResult, Connect connect)
        {
            string query = "";

            //Dans la clause SELECT, les opérations effectuées pour calcul des prix sont assez lourdes. On exécute
            // ce calcul seulement si un de ces champs a été choisi dans l'éditeur. Ces champs correspondent à ceux qui utilisent les prix.
            bool needToComputePrices =
                   filter.UsedFields == null
                || filter.UsedFields.Contains("COUT_PU_TOTAL")
                || filter.UsedFields.Contains("COUT_PMP_TOTAL")
                || filter.UsedFields.Contains("QUANTITE_TOTALE")
                || filter.UsedFields.Contains("NB_INTERVENTIONS_CONCERNEES")
                || filter.UsedFields.Contains("NOM_EXPLOITATION");

            bool needToComputeCmrLevel =
                   filter.UsedFields == null
                || filter.UsedFields.Contains("CMR_NIVEAU");


            // The table is always declared, even when it stays empty, because the final SELECT
            // always left-joins it. When prices are skipped, every cost, quantity and farm column
            // comes out NULL.
            query += "\r\nDECLARE @TableCostAndQtyTotals TABLE (Supply_Id uniqueidentifier, DomainId int, Quantity decimal(18,7), PMPCost decimal(18,7), PUCost decimal(18,7), Nb_Actions_Affected int, Farm_Name nvarchar(max) ) ";

            if (needToComputeCmrLevel)
            {
                query += GetDeclarePhytoCmrTable();
                query += GetInitPhytoCmrTable();
            }

            // Totals are grouped per supply and domain over the action supports of the selected
            // plots. They are filtered by the same plot, status and date parameters that Load
            // binds.
            if (needToComputePrices)
            {
                // Calcule tous les prix produits.
                businessResult.Merge(VelreTo.ComputeSupplyPrices(DataAccessDalService.GetSupportIds(filter.SelectedPlotIds, connect), connect));

                query += "\r\nINSERT INTO @TableCostAndQtyTotals (Supply_Id, DomainId, Quantity, PMPCost, PUCost, Nb_Actions_Affected, Farm_Name) ";
                // ISNULL prefers the price recorded for the farm's PurchaseFarmId over the plot
                // farm's own price. For example, quantity 10 with a purchase-farm weighted average
                // of 2.5 gives PMPCost 25. If neither price row exists, the product is NULL and
                // SUM skips it. COUNT counts joined support rows, so one action on two plots
                // counts 2.
                query += FormattableString.Invariant($@" 
(SELECT
    PV.ActionSupport_Supply.SupplyId as Supply_Id,
    PV.ActionSupport_Supply.DomainId,
    SUM(PV.ActionSupport_Supply.Quantity)       AS Quantity,
    SUM(PV.ActionSupport_Supply.Quantity * ISNULL(Sp_FarmPurchase.WeightedAveragePrice, PV.SupplyPrice.WeightedAveragePrice))    AS PMPCost,
    SUM(PV.ActionSupport_Supply.Quantity * ISNULL(Sp_FarmPurchase.Price, PV.SupplyPrice.Price))    AS PUCost,
    COUNT(PV.Action.Id)     AS Nb_Actions_Affected,
    {(filter.SelectedFarmNumber == 1 || filter.IsGroupedByFarm ? "PV.Third.Name" : "NULL")} AS Farm_Name
FROM PV.ActionSupport_Supply
    INNER JOIN PV.Plot ON (PV.ActionSupport_Supply.DomainId = PV.Plot.DomainId AND PV.ActionSupport_Supply.SupportId = PV.Plot.SupportId)
        INNER JOIN PV.Third ON (PV.Plot.DomainId = PV.Third.DomainId AND PV.Plot.FarmId = PV.Third.Id)
    INNER JOIN PV.Action ON (PV.ActionSupport_Supply.DomainId = PV.Action.DomainId AND PV.ActionSupport_Supply.ActionId = PV.Action.Id)
    LEFT OUTER JOIN PV.SupplyPrice ON (PV.ActionSupport_Supply.DomainId = PV.SupplyPrice.DomainId AND PV.ActionSupport_Supply.SupplyId = PV.SupplyPrice.SupplyId AND PV.Plot.FarmId = PV.SupplyPrice.FarmId AND PV.SupplyPrice.HarvestYearId = @HarvestYearId )
        LEFT OUTER JOIN PV.Farm AS F ON (PV.Plot.DomainId = F.DomainId AND PV.Plot.FarmId = F.FarmId )
        LEFT OUTER JOIN PV.SupplyPrice AS Sp_FarmPurchase ON (F.DomainId = Sp_FarmPurchase.DomainId AND Sp_FarmPurchase.SupplyId = PV.ActionSupport_Supply.SupplyId AND Sp_FarmPurchase.HarvestYearId = @HarvestYearId AND Sp_FarmPurchase.FarmId = F.PurchaseFarmId)
WHERE
    PV.ActionSupport_Supply.DomainId = @DomainId ");


                if (filter.SelectedPlotIds != null && filter.SelectedPlotIds.Count > 0)
                {
                    query += "\r\n    AND PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";
                }

                if (filter.ActionStatuses != null && filter.ActionStatuses.Count > 0)
                {
                    query += "\r\n    AND PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds) ";
                }

                // Only actions lying wholly inside the range are kept: they must start on or after
                // StartingDate and end on or before EndingDate.
                if (filter.PeriodKindId == PeriodKind.Range)
                {
                    query += @"
    AND PV.Action.StartingDate >= @StartingDate
    AND PV.Action.EndingDate <= @EndingDate ";
                }
                query += "\r\nGROUP BY PV.ActionSupport_Supply.SupplyId, PV.ActionSupport_Supply.DomainId";
                // Farm_Name is PV.Third.Name only for one selected farm or farm grouping, so the
                // name must also be grouped. A supply used on two farms then yields two total
                // rows, and two output rows after the final join. Otherwise a NULL constant keeps
                // one row per supply.
                if (filter.SelectedFarmNumber == 1 || filter.IsGroupedByFarm)
                {
                    query += ", PV.Third.Name";
                }
                query += "\r\n) ";
            }

            // IDT_TRI_METIER maps category id 2 to 1, 4 to 2, 1 to 3, 8 to 4, and any other id to
            // 0.
            query += FormattableString.Invariant($@"
SELECT
	PV.Supply.Id                        AS IDT,
	PV.Supply.Name                      AS NOM,
    PV.Supply.Code AS CODE,
    {SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyKind.NameResourceId")} AS NOM_FAMILLE,
    {SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyCategory.NameResourceId")} AS NOM_CATEGORIE,
    PV_System.SupplyCategory.Id         AS ID_CATEGORIE,
	ISNULL({SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId")}, PV.Unit.Symbol) AS UNITE_APPRO,
	PV.Unit.Conversion                  AS COEFF_CONV_UNITE_APPRO,
	(CASE PV_System.SupplyCategory.Id
			WHEN 1 THEN 3
			WHEN 2 THEN 1
			WHEN 4 THEN 2
			WHEN 8 THEN 4
			ELSE 0
		END)                            AS IDT_TRI_METIER,
    PV_System.SupplyFertilizerKind.Id   AS TYPE_FERTILISANT,
	PV.FertilizerDataSet.N              AS TENEUR_N,
	PV.FertilizerDataSet.P2O5           AS TENEUR_P,
	PV.FertilizerDataSet.K2O            AS TENEUR_K,
	ISNULL({SqlQueryService.GetResourceString("Unit_2.SymbolResourceId")}, Unit_2.Symbol) AS UNITE_TENEUR_APPRO,
    Unit_2.Conversion AS COEFF_CONV_UNITE_TENEUR_APPRO,
    PV_System.SupplyKind.Id             AS ID_FAMILLE,
    TableCostAndQtyTotals.PUCost                   AS COUT_PU_TOTAL,
    TableCostAndQtyTotals.PMPCost                  AS COUT_PMP_TOTAL,
    TableCostAndQtyTotals.Quantity                 AS QUANTITE_TOTALE,
    TableCostAndQtyTotals.Nb_Actions_Affected      AS NB_INTERVENTIONS_CONCERNEES,
    PV.Phyto.LastDateForUse                        AS DATE_FIN_UTILISATION,");
            if (needToComputeCmrLevel)
            {
                // The trailing comma is added here because the next fragment starts with another
                // column.
                query += GetCmrLevelField("CMR_NIVEAU") + ",";
            }
            // CAMPAGNE_SELECTIONNEE is a literal NULL when there is no harvest, since
            // @HarvestYearId is then never bound.
            query += FormattableString.Invariant($@"
    TableCostAndQtyTotals.Farm_name AS NOM_EXPLOITATION,
    {(filter.HarvestId.IsNullOrEmpty() ? "NULL" : "@HarvestYearId")} AS CAMPAGNE_SELECTIONNEE,
    PV_System.CuadernoFertilizerMaterial.Name       AS NOM_MAT_FERT,    
    PV.Fertilizer.IsStandardizedOrApproved			    AS FERTILISANT_NORME_OU_HOMOLOGUE,
    PV.FertilizerDataSet.LivestockOrigin               AS POURCENTAGE_ORIGINE_ELEVAGE,
    PV_System.BotanicalSpecies.Name AS Nom_SP_BOTA
FROM PV.Supply
	INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId
	INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
	    INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id
        LEFT OUTER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)
        LEFT OUTER JOIN PV_System.CuadernoFertilizerMaterial ON (PV.Fertilizer.CuadernoFertilizerMaterialId = PV_System.CuadernoFertilizerMaterial.Id)
        LEFT OUTER JOIN PV_System.SupplyFertilizerKind ON PV_System.SupplyFertilizerKind.Id = PV_System.SupplyKind.SupplyFertilizerKindId 
        LEFT OUTER JOIN PV.Unit as Unit_2 ON Unit_2.Id = PV_System.SupplyKind.ComponentDataUnitId
    LEFT OUTER JOIN @TableCostAndQtyTotals AS TableCostAndQtyTotals ON (TableCostAndQtyTotals.DomainId = PV.Supply.DomainId AND TableCostAndQtyTotals.Supply_Id = PV.Supply.Id )
    LEFT OUTER JOIN PV.Phyto ON PV.Supply.DomainId = PV.Phyto.DomainId AND PV.Supply.Id = PV.Phyto.PhytoId
    LEFT OUTER JOIN PV.Seed ON (PV.Seed.SeedId = PV.Supply.Id AND PV.Seed.DomainId = PV.Supply.DomainId)
    LEFT OUTER JOIN PV.Harvest ON (PV.Seed.VarietyId = PV.Harvest.Id AND PV.Seed.DomainId = PV.Harvest.DomainId)
    LEFT OUTER JOIN PV_System.BotanicalSpecies ON (PV_System.BotanicalSpecies.Id = PV.Harvest.BotanicalSpeciesId AND PV_System.BotanicalSpecies.DomainId = @LanlavikDomainId)
    LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND ");

            // With a harvest, a fertilizer data set matches if it belongs to that year or has no
            // year. Without a harvest, only data sets with no year match.
            query += filter.HarvestId.IsNullOrEmpty() ? "PV.FertilizerDataSet.HarvestYearId IS NULL" : "(PV.FertilizerDataSet.HarvestYearId = @HarvestYearId OR PV.FertilizerDataSet.HarvestYearId IS NULL)";
            query += ")";
            query += "\r\nWHERE PV.Supply.DomainId = @DomainId";

            // Both branches end with a space, so orderBy can be appended directly, for example as
            // "ORDER BY NOM". An empty or null SupplyIds deliberately matches no supply.
            if (filter.SupplyIds != null && filter.SupplyIds.Count > 0)
            {
                query += "\r\n    AND PV.Supply.Id IN (SELECT Id FROM @SupplyIds) ";
            }
            else
            {
                query += "\r\n    AND PV.Supply.Id IS NULL ";
            }

            // orderBy is appended verbatim as the last clause of the batch, so it must be a
            // complete ORDER BY clause or empty.
            query += orderBy;

            return query;
        }

    }
}
