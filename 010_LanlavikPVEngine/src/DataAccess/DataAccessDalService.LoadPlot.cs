/*
 * Builds one parameterised SQL batch that lists the current domain's plots with the columns a plot
 * print reads, runs it and hands back the open reader. LoadPlot turns the filter into three flags.
 * AppendPlotConditions then writes the matching conditions twice: once into the vine-feet
 * pre-aggregation and once into the main SELECT, so both cover the same plot set. Parameters are
 * added only for flags that are set, which keeps the SQL text and the parameter list in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        /// <summary>
        /// The plots of the plot print and of the plot export (007): the plots of the filter (those given, of the harvest
        /// year given, of the kinds given), with the columns the print's blank-row path reads (PlotLoader): name, crop,
        /// surface, yield unit, farm, variety, vine feet, main plot, kind, ids and year. The order is the caller's
        /// ORDER BY clause. The reader closes the connection when it is disposed.
        /// </summary>
        public static IDataReader LoadPlot(PlotPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            // A null businessResult becomes a local one so the error analysis below always has a
            // target; in that case the caller never sees what it records.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // These flags drive both the SQL text and the parameter list. If one were tested
            // differently in the two places, the batch would reference an undeclared parameter. An
            // empty PlotIds list counts as no plot condition, so the domain's plots are then not
            // narrowed by id.
            bool byPlots = filter.PlotIds != null && filter.PlotIds.Count > 0;
            bool byHarvestYear = !GuidHelper.IsNullOrEmpty(filter.HarvestYearId);
            List<int> kindIds = filter.PVPlotKinds.GetAllSelectedItems(false).Select(kind => (int)kind).ToList();
            bool byKinds = kindIds.Count > 0;

            StringBuilder sb = new StringBuilder();
            // The table variable holds, per plot, the sum of real and dead vine feet over its
            // PlantedGrape rows; the join to Plot lets the same plot conditions narrow it.
            sb.AppendLine(@"
DECLARE @TableNumberFeetInPlantedGrapeTemp TABLE (PlotId uniqueidentifier, NumberFeetReal int, NumberFeetDead int)
INSERT INTO @TableNumberFeetInPlantedGrapeTemp (PlotId, NumberFeetReal, NumberFeetDead)
(SELECT PlantedGrape.PlotId, SUM(PlantedGrape.RealVineFeetNumber), SUM(PlantedGrape.DeadVineFeetNumber)
 FROM PV.PlantedGrape AS PlantedGrape
 INNER JOIN PV.Plot AS Plot ON (Plot.DomainId = PlantedGrape.DomainId AND Plot.Id = PlantedGrape.PlotId)
 WHERE PlantedGrape.DomainId = @DomainId");
            AppendPlotConditions(sb, "Plot", byPlots, byHarvestYear, byKinds);
            // Plots with no PlantedGrape rows miss the table variable and get 0 feet through
            // ISNULL. The INNER JOIN to HarvestYear drops plots that have no harvest year in their
            // domain. The yield unit may come from the crop's domain or from @LanlavikDomainId.
            sb.AppendLine(@" GROUP BY PlantedGrape.PlotId)
SELECT PV.Plot.Id AS PARC_IDT
    ,PV.Plot.PVPlotKindId AS PARC_IDT_TYPECULT
    ,PV.Plot.MainPlotId AS PARC_IDT_PRINC
    ,PV.Plot.SupportId AS PARC_SUPPORTID
    ,PV.Plot.Name AS PARC_NOM
    ,PV.Plot.Name AS PARC_NOM_TRI_OBLIGATOIRE
    ,PV.Plot.CropId AS PARC_IDCULTURE
    ,PV.Plot.Surface AS PARC_SURF
    ,PV.Harvest.Name AS PARC_NOMCULT
    ,ISNULL(U2.Text, Unit_2.Symbol) AS PARC_UNITE_RDT_CULTURE
    ,Unit_2.Conversion AS PARC_COEFF_UNITE_RDT_CULTURE
    ,PV.Third.Name AS PARC_NOMEXPLOIT
    ,Harvest_2.Name AS PARC_VARIETE
    ,ISNULL(TableNumberFeetInPlantedGrapeTemp.NumberFeetReal, 0) AS PARC_NBRE_PIEDS_REELS
    ,ISNULL(TableNumberFeetInPlantedGrapeTemp.NumberFeetDead, 0) AS PARC_NBRE_PIEDS_MORTS
    ,PV.HarvestYear.YearId AS PARC_CAMP
    ,PV.Islet.Code AS PARC_ILOT
FROM PV.Plot
LEFT OUTER JOIN PV.Crop ON (PV.Crop.DomainId = PV.Plot.DomainId AND PV.Crop.CropId = PV.Plot.CropId)
LEFT OUTER JOIN PV.Harvest ON (PV.Harvest.DomainId = PV.Plot.DomainId AND PV.Harvest.Id = PV.Plot.CropId)
LEFT OUTER JOIN PV.Unit AS Unit_2 ON (Unit_2.Id = PV.Crop.UnitId AND (Unit_2.DomainId = PV.Crop.DomainId OR Unit_2.DomainId = @LanlavikDomainId))
LEFT OUTER JOIN PV.Third ON (PV.Third.DomainId = PV.Plot.DomainId AND PV.Third.Id = PV.Plot.FarmId)
LEFT OUTER JOIN PV.Harvest AS Harvest_2 ON (Harvest_2.DomainId = PV.Plot.DomainId AND Harvest_2.Id = PV.Plot.VarietyId)
LEFT OUTER JOIN @TableNumberFeetInPlantedGrapeTemp TableNumberFeetInPlantedGrapeTemp ON (TableNumberFeetInPlantedGrapeTemp.PlotId = PV.Plot.Id)
LEFT OUTER JOIN PV.Islet ON (PV.Plot.IsletId = PV.Islet.Id AND PV.Plot.DomainId = PV.Islet.DomainId)
INNER JOIN PV.HarvestYear ON (PV.Plot.HarvestYearId = PV.HarvestYear.Id AND PV.Plot.DomainId = PV.HarvestYear.DomainId)");
            // Adds the join aliased U2 that ISNULL(U2.Text, Unit_2.Symbol) reads, so the unit's
            // own symbol is used when U2 gives no text.
            sb.AppendLine(SqlQueryService.GetResourceStringJoin("Unit_2", "U2", "SymbolResourceId", out bool _));
            sb.AppendLine(" WHERE PV.Plot.DomainId = @DomainId");
            AppendPlotConditions(sb, "PV.Plot", byPlots, byHarvestYear, byKinds);
            // orderBy is appended as is, so it must be a whole ORDER BY clause or empty; the
            // semicolon ends the batch.
            sb.Append(' ').Append(orderBy).Append(';');

            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                SqlCommand cmd = connectLocal.CreateSqlCommand(sb.ToString());
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                if (byPlots)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.PlotIds));
                }

                if (byHarvestYear)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId.Value));
                }

                if (byKinds)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", kindIds));
                }

                // The connection stays open while the reader is in use and closes when the caller
                // disposes it.
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException sqlException)
            {
                new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                throw;
            }
        }

        private static void AppendPlotConditions(StringBuilder sb, string plotTable, bool byPlots, bool byHarvestYear, bool byKinds)
        {
            if (byPlots)
            {
                sb.AppendLine($" AND {plotTable}.Id IN (SELECT Id FROM @PlotIds)");
            }

            if (byHarvestYear)
            {
                sb.AppendLine($" AND {plotTable}.HarvestYearId = @HarvestYearId");
            }

            if (byKinds)
            {
                sb.AppendLine($" AND {plotTable}.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds)");
            }
        }
    }
}
