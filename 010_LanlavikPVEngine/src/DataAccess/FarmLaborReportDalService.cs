/*
 * Builds and runs a labor-cost report query, returning a reader of rows that hold summed surface,
 * duration and total cost per grouping. LoadFarmLaborReport asks GetFarmLaborReportQuery for the
 * SQL text and then binds the parameters that this text refers to, so the two must agree on which
 * parameters exist. The query text is built in one StringBuilder: an optional table-variable
 * declaration, an outer SELECT over a derived table U, then grouping and ordering. U always holds
 * the action rows and, for the FarmLabor, Tasks and OperationCategory concepts, also the
 * equipment-maintenance rows joined by UNION ALL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.DataAccess
{
    public static class FarmLaborReportDalService
    {
        /// <summary>
        /// Returns an open reader; because of CommandBehavior.CloseConnection, disposing the reader
        /// also closes the connection, so the caller must dispose it.
        /// </summary>
        public static IDataReader LoadFarmLaborReport(FarmLaborReportFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            SqlCommand command = DalHelper.GetConnectLocal(connect).CreateSqlCommand(GetFarmLaborReportQuery(filter, orderBy));
            command.Parameters.Clear();
            
            // The three parameters bound here are bound for every filter; the query text always
            // uses @DomainId and @ActionStatusId.
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)ActivityStatus.Execute));
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@EMStatusId", EnumHelper.GetNumericValue(Lanlavik.PV.Common.Equipment.Status.Confirm)));

            //Additional filters
            if (filter.FarmLaborIds != null && filter.FarmLaborIds.Count > 0)
            {
                // Bound only when the list is non-empty, which is the same test the query builders
                // use before referencing @FarmLaborIds.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmLaborIds", filter.FarmLaborIds));
            }

            if (filter.PeriodKindId == (int)PeriodKind.Period)
            {
                // With PeriodKind.Period both dates must have values; Nullable.Value throws
                // InvalidOperationException on a null date.
                command.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", filter.StartingDate.Value));
                command.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", filter.EndingDate.Value));
            }
            else if (filter.PeriodKindId == (int)PeriodKind.HarvestYear)
            {
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", filter.HarvestYearId));
            }

            // @FarmIds is bound on both branches because every query text filters on it and the
            // repartition function receives it too.
            if (filter.PageBreak == (int)FarmLaborReportPageBreak.ByFarm)
            {
                var farmIds = new List<Guid>();
                // When ParentFarmId is null the table parameter is empty, and the IN (SELECT Id
                // From @FarmIds) filters then match no farm, so the report has no rows.
                if (filter.ParentFarmId != null)
                {
                    farmIds.Add(filter.ParentFarmId.Value);
                }
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.SelectedFarmIds));
            }
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }

        /// <summary>
        /// Returns the full batch text; orderBy is appended as-is, except for the Tasks concept.
        /// </summary>
        private static string GetFarmLaborReportQuery(FarmLaborReportFilter filter, string orderBy)
        {
            StringBuilder sb = new StringBuilder();

            //All columns
            bool isWithEM = filter.FarmLaborConcept == Concept.FarmLabor || filter.FarmLaborConcept == Concept.Tasks || filter.FarmLaborConcept == Concept.OperationCategory;
            if (isWithEM)
            {
                // The table variable must be declared before the SELECT that reads it, because the
                // maintenance branch joins @EquipmentRepartition; it is declared only when that
                // branch is included.
                GetEquipmentRepartitionTableVariableQuery(sb);
            }
            // The outer SUMs add up the per-group sums of both branches; maintenance rows carry a
            // NULL SURFACE, which SUM ignores, so surface comes from actions only.
            sb.AppendLine(@"
SELECT SUM(U.SURFACE) AS SURFACE
, SUM(U.DUREE) AS DUREE
, SUM(U.COUT_TOTAL) AS COUT_TOTAL
");
            //all grouped columns
            if (filter.FarmLaborConcept == Concept.OperationCategory)
            {
                // These output columns and the matching GROUP BY further down must list the same U
                // columns, or SQL Server rejects the non-aggregated ones.
                sb.AppendLine(@"
, U.NOM_PARCELLE AS NOM_PARCELLE
, U.PARC_IDT_TYPECULT AS PARC_IDT_TYPECULT
, U.EXPLOIT_NOM AS EXPLOIT_NOM
, U.EXPLOIT_IDT AS EXPLOIT_IDT
, U.IDT_SUPPORT AS IDT_SUPPORT

");
            }
            else if (filter.FarmLaborConcept == Concept.Tasks)
            {
                sb.AppendLine(", SUM(U.QUANTITE) AS QUANTITE, U.NOM_OPERATION AS NOM_OPERATION, U.PRIX_TACHE AS PRIX_TACHE, U.UNITE_TACHE AS UNITE_TACHE");
            }
            else if (filter.FarmLaborConcept == Concept.Harvest)
            {
                sb.AppendLine(", U.NOM_CULTURE AS NOM_CULTURE");
            }
            else if (filter.FarmLaborConcept == Concept.FarmLabor || filter.FarmLaborConcept == Concept.Equipment)
            {
                sb.AppendLine(@"
, U.PRENOM AS PRENOM
, U.NOM AS NOM
");
            }

            // UNION ALL pairs columns by position, not by name, so each concept's columns are
            // emitted in the same order in both branches.
            sb.AppendLine("FROM (");
            GetActionQueryForFarmLaborReportQuery(filter, sb);
            if (isWithEM)
            {
                sb.AppendLine("UNION ALL");
                GetEquipmentMaintenanceQueryForFarmLaborReportQuery(filter, sb);
            }
            sb.AppendLine(") U");

            // Group columns
            if (filter.FarmLaborConcept == Concept.OperationCategory)
            {
                sb.AppendLine("GROUP BY U.NOM_PARCELLE, U.PARC_IDT_TYPECULT, U.EXPLOIT_NOM, U.EXPLOIT_IDT, U.IDT_SUPPORT ");
            }
            else if (filter.FarmLaborConcept == Concept.Tasks)
            {
                // Grouping also on ORDRE_OPERATION keeps an operation that appears in both actions
                // (0) and maintenance (1) as two separate rows.
                sb.AppendLine("GROUP BY U.ORDRE_OPERATION, U.NOM_OPERATION, U.PRIX_TACHE, U.UNITE_TACHE");
            }
            else if (filter.FarmLaborConcept == Concept.Harvest)
            {
                sb.AppendLine("GROUP BY U.NOM_CULTURE");
            }
            else if (filter.FarmLaborConcept == Concept.FarmLabor || filter.FarmLaborConcept == Concept.Equipment)
            {
                // For a concept not matched above, there are no extra columns and no GROUP BY, so
                // the result is one row of grand totals.
                sb.AppendLine("GROUP BY U.NOM, U.PRENOM");
            }

            // ORDER BY
            string orderBySelect = orderBy;
            if (filter.FarmLaborConcept == Concept.Tasks)
            {
                // For Tasks the whole orderBy text is upper-cased, then ORDRE_OPERATION is put as
                // the first sort key, so action rows come before maintenance rows; for example
                // "order by U.NOM_OPERATION;" becomes "ORDER BY U.ORDRE_OPERATION ASC,
                // U.NOM_OPERATION;".
                if (orderBySelect.IndexOf("ORDER BY", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    orderBySelect = orderBySelect.ToUpperInvariant().Replace("ORDER BY", "ORDER BY U.ORDRE_OPERATION ASC, ");
                }
                // An orderBy made only of the statement terminator still gets the ORDRE_OPERATION
                // sort; any other text without ORDER BY is appended unchanged.
                if (orderBySelect == ";")
                {
                    orderBySelect = "ORDER BY U.ORDRE_OPERATION ASC;";
                }
            }

            sb.AppendLine(orderBySelect);

            return sb.ToString();
        }

        /// <summary>
        /// Appends the action branch of U, one row per group, limited to actions in the executed
        /// status.
        /// </summary>
        private static void GetActionQueryForFarmLaborReportQuery(FarmLaborReportFilter filter, StringBuilder sb)
        {
            //Columns
            sb.AppendLine(@"
SELECT
SUM(PV.ActionSupport.WorkedSurface) AS SURFACE
, SUM(PV.ActionSupport_Third.Duration) AS DUREE
,  SUM(case WHEN PV.OperationPrice.PieceWorkPayement IS NULL OR PV.OperationPrice.PieceWorkPayement = 0 THEN PV.ActionSupport_Third.Duration * ISNULL(PV.ThirdPrice.Price, 0) ELSE ISNULL(PV.ActionSupport_Third.Quantity, 0) * ISNULL(PV.OperationPrice.PieceWorkPrice, 0) END) AS COUT_TOTAL
");
            //Other columns
            if (filter.FarmLaborConcept == Concept.OperationCategory)
            {
                sb.AppendLine(@"
, PV.Plot.Name as NOM_PARCELLE
, PV.Plot.PVPlotKindId AS PARC_IDT_TYPECULT
, Farm.Name AS EXPLOIT_NOM
, Farm.Id AS EXPLOIT_IDT
, PV.ActionSupport.SupportId AS IDT_SUPPORT
");
            }
            else if (filter.FarmLaborConcept == Concept.Tasks)
            {
                // ORDRE_OPERATION is the constant 0 here and 1 in the maintenance branch, marking
                // the source of each row for the outer grouping and ordering.
                sb.AppendLine(@"
, PV.Operation.Name AS NOM_OPERATION
, 0 AS ORDRE_OPERATION
, SUM(PV.ActionSupport_Third.Quantity) AS QUANTITE
, PV.OperationPrice.PieceWorkPrice AS PRIX_TACHE
, PV.OperationPrice.PieceWorkUnit AS UNITE_TACHE
");
            }
            else if (filter.FarmLaborConcept == Concept.Harvest)
            {
                sb.AppendLine(", PV.Harvest.Name as NOM_CULTURE");
            }
            else if (filter.FarmLaborConcept == Concept.FarmLabor || filter.FarmLaborConcept == Concept.Equipment)
            {
                sb.AppendLine(@"
, PV.Third.FirstName AS PRENOM
, PV.Third.Name AS NOM
");
            }
            // ThirdPrice is matched on the action's EndingDate falling within the price's date
            // range, where a NULL bound leaves that side open; OperationPrice is matched by
            // harvest year and farm group of the action.
            sb.AppendLine(@"
FROM
PV.Action as Action1
INNER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = Action1.DomainId AND PV.ActionSupport.ActionId = Action1.Id)
INNER JOIN PV.ActionSupport_Third ON (PV.ActionSupport.DomainId = PV.ActionSupport_Third.DomainId AND PV.ActionSupport.ActionId = PV.ActionSupport_Third.ActionId AND PV.ActionSupport.SupportId = PV.ActionSupport_Third.SupportId)
INNER JOIN PV.Third ON (PV.Third.DomainId = PV.ActionSupport_Third.DomainId AND PV.Third.Id = PV.ActionSupport_Third.ThirdId) 
LEFT OUTER JOIN PV.ThirdPrice ON (PV.ThirdPrice.DomainId = PV.Third.DomainId AND PV.ThirdPrice.ThirdId = PV.Third.Id AND (PV.ThirdPrice.StartingDate IS NULL OR Action1.EndingDate >= PV.ThirdPrice.StartingDate) AND (PV.ThirdPrice.EndingDate IS NULL OR Action1.EndingDate <= PV.ThirdPrice.EndingDate))
INNER JOIN PV.Operation ON (PV.Operation.DomainId = Action1.DomainId AND PV.Operation.Id = Action1.OperationId)
LEFT OUTER JOIN PV.OperationPrice ON (PV.Operation.DomainId = PV.OperationPrice.DomainId AND PV.Operation.Id = PV.OperationPrice.OperationId AND Action1.HarvestYearId = PV.OperationPrice.HarvestYearId AND Action1.FarmGroupId = PV.OperationPrice.FarmGroupId)
");
            //Other Joins
            if (filter.FarmLaborConcept == Concept.OperationCategory)
            {
                // Every concept joins PV.Plot because the farm filter below reads PV.Plot.FarmId;
                // without that join the WHERE clause would name an unknown table.
                sb.AppendLine(@"
INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
INNER JOIN PV.Third as Farm ON (Farm.DomainId = PV.Plot.DomainId AND PV.Plot.FarmId = Farm.Id)
");
            }
            else if (filter.FarmLaborConcept == Concept.Tasks)
            {
                sb.AppendLine(@"
INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)");
            }
            else if (filter.FarmLaborConcept == Concept.Harvest)
            {
                sb.AppendLine(@"
INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
LEFT OUTER JOIN PV.Harvest ON (PV.Harvest.Id = PV.Plot.CropId AND PV.Harvest.DomainId = PV.Plot.DomainId)
");
            }
            else if (filter.FarmLaborConcept == Concept.FarmLabor || filter.FarmLaborConcept == Concept.Equipment)
            {
                sb.AppendLine(@"INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)");
            }
            //Main filter
            sb.AppendLine(@"
WHERE
Action1.DomainId = @DomainId
AND
Action1.ActionStatusId = @ActionStatusId
");
            // With Period, an action counts only if it lies wholly within the range: it starts on
            // or after @StartingDate and ends on or before @EndingDate.
            if (filter.PeriodKindId == (int)PeriodKind.Period)
            {
                sb.AppendLine(@"
AND Action1.StartingDate >= @StartingDate
AND Action1.EndingDate <= @EndingDate
");
            }
            else if (filter.PeriodKindId == (int)PeriodKind.HarvestYear)
            {
                sb.AppendLine("AND Action1.HarvestYearId = @HarvestYearId");
            }
            // Farms are filtered through the plot's farm, so only actions on plots of the selected
            // farms are counted.
            sb.AppendLine("AND PV.Plot.FarmId IN (SELECT Id From @FarmIds)");

            //Other filters
            if (filter.FarmLaborIds != null && filter.FarmLaborIds.Count > 0)
            {
                sb.AppendLine("AND PV.Third.Id IN (SELECT Id FROM @FarmLaborIds)");
            }
            else
            {
                // With no workers selected, the rows of every worker are kept.
                sb.AppendLine(" AND PV.Third.Id IS NOT NULL");
            }

            //Group By
            if (filter.FarmLaborConcept == Concept.OperationCategory)
            {
                sb.AppendLine("GROUP BY PV.Plot.Name, PV.Plot.PVPlotKindId, Farm.Name, Farm.Id, PV.ActionSupport.SupportId ");
            }
            else if (filter.FarmLaborConcept == Concept.Tasks)
            {
                sb.AppendLine("GROUP BY PV.Operation.Name, PV.OperationPrice.PieceWorkPrice, PV.OperationPrice.PieceWorkUnit");
            }
            else if (filter.FarmLaborConcept == Concept.Harvest)
            {
                sb.AppendLine("GROUP BY PV.Harvest.Name");
            }
            else if (filter.FarmLaborConcept == Concept.FarmLabor || filter.FarmLaborConcept == Concept.Equipment)
            {
                sb.AppendLine("GROUP BY PV.Third.Name, PV.Third.FirstName");
            }
        }

        /// <summary>
        /// Appends the maintenance branch of U: worker time spent on confirmed maintenance of
        /// equipment, shared out over the farms of the equipment's farm group.
        /// </summary>
        private static void GetEquipmentMaintenanceQueryForFarmLaborReportQuery(FarmLaborReportFilter filter, StringBuilder sb)
        {
            // Columns
            sb.AppendLine(@"
SELECT NULL AS SURFACE
, ROUND(SUM(EMFL.Duration * ER.Perc), 0) AS DUREE
, SUM(EMFL.Duration * TP.Price * ER.Perc) AS COUT_TOTAL
");
            // Optionnal columns
            if (filter.FarmLaborConcept == Concept.Tasks)
            {
                sb.AppendLine(@"
, O.Name AS NOM_OPERATION
, 1 AS ORDRE_OPERATION
, 0 AS QUANTITE
, NULL AS PRIX_TACHE
, NULL AS UNITE_TACHE
");
            }
            // Unlike the action branch, only FarmLabor is tested here, since Equipment never
            // reaches this method.
            if (filter.FarmLaborConcept == Concept.FarmLabor)
            {
                sb.AppendLine(@"
, T.FirstName AS PRENOM
, T.Name AS NOM
");
            }
            if (filter.FarmLaborConcept == Concept.OperationCategory)
            {
                // Maintenance is not tied to a plot, so plot columns are NULL and these rows group
                // per farm only in the outer query.
                sb.AppendLine(@"
, NULL AS NOM_PARCELLE
, NULL AS PARC_IDT_TYPECULT
, TF.Name AS EXPLOIT_NOM
, TF.Id AS EXPLOIT_IDT
, NULL AS IDT_SUPPORT
");
            }
            sb.AppendLine(@"
FROM PV.EquipmentMaintenance EM
INNER JOIN PV.EquipmentMaintenanceFarmLabor EMFL ON EM.Id = EMFL.EquipmentMaintenanceId AND EM.DomainId = EMFL.DomainId
INNER JOIN PV.Third T ON EMFL.FarmLaborId = T.Id AND EMFL.DomainId = T.DomainId
LEFT OUTER JOIN PV.ThirdPrice TP ON TP.DomainId = T.DomainId AND TP.ThirdId = T.Id AND (TP.StartingDate IS NULL OR EM.StartingDate >= TP.StartingDate) AND (TP.EndingDate IS NULL OR EM.StartingDate <= TP.EndingDate)
INNER JOIN PV.Equipment E ON EM.EquipmentId = E.Id AND EM.DomainId = E.DomainId
INNER JOIN PV.Farm F ON E.FarmGroupId = F.FarmGroupId AND E.DomainId = F.DomainId
INNER JOIN PV.Third TF ON F.FarmId = TF.Id AND F.DomainId = TF.DomainId
INNER JOIN PV.Operation O ON EM.OperationId = O.Id AND EM.DomainId = O.DomainId
INNER JOIN @EquipmentRepartition ER ON E.Id = ER.EquipmentId AND F.FarmId = ER.FarmId AND EM.HarvestYearId = ER.HarvestYearId AND E.DomainId = ER.DomainId
");
            sb.AppendLine(@"
WHERE EM.DomainId = @DomainId
AND EM.EquipmentMaintenanceStatusId = @EMStatusId
");
            // For maintenance both period bounds are tested against StartingDate alone.
            if (filter.PeriodKindId == (int)PeriodKind.Period)
            {
                sb.AppendLine("AND EM.StartingDate >= @StartingDate AND EM.StartingDate <= @EndingDate");
            }
            if (filter.PeriodKindId == (int)PeriodKind.HarvestYear)
            {
                sb.AppendLine("AND EM.HarvestYearId = @HarvestYearId");
            }
            // Here the farm comes from the equipment's farm group, not from a plot.
            sb.AppendLine(" AND F.FarmId IN (SELECT Id From @FarmIds)");
            if (filter.FarmLaborIds != null && filter.FarmLaborIds.Count > 0)
            {
                sb.AppendLine("AND T.Id IN (SELECT Id FROM @FarmLaborIds)");
            }
            else
            {
                // Same worker rule as the action branch: an empty or null FarmLaborIds keeps the
                // rows of every worker.
                sb.AppendLine("AND T.Id IS NOT NULL");
            }
            // This GROUP BY matches the columns emitted above for the same concept; the SURFACE
            // and ORDRE_OPERATION constants need no grouping.
            if (filter.FarmLaborConcept == Concept.Tasks)
            {
                sb.AppendLine("GROUP BY O.Name");
            }
            if (filter.FarmLaborConcept == Concept.OperationCategory)
            {
                sb.AppendLine("GROUP BY TF.Name, TF.Id");
            }
            if (filter.FarmLaborConcept == Concept.FarmLabor)
            {
                sb.AppendLine("GROUP BY T.Name, T.FirstName");
            }
        }

        private static void GetEquipmentRepartitionTableVariableQuery(StringBuilder sb)
        {
            sb.AppendLine(@"
DECLARE @EquipmentRepartition TABLE (
    FarmId uniqueidentifier NOT NULL,
    EquipmentId uniqueidentifier NOT NULL,
    HarvestYearId uniqueidentifier NOT NULL,
    DomainId int NOT NULL,
    Perc decimal(18, 7) NOT NULL
);
INSERT INTO @EquipmentRepartition (FarmId, EquipmentId, HarvestYearId, DomainId, Perc)
SELECT FarmId, EquipmentId,  HarvestYearId , DomainId, Perc FROM PV.fn_EquipmentRepartition(@DomainId, @FarmIds);
");
        }
    }
}
