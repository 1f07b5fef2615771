/*
 * Loads economic-margin rows per variety, crop and harvest year into Varieties. Callers set
 * Connect and the optional PlotIds and VarietyIds filters, then call Execute. Execute runs the SQL
 * from GetQuery with matching parameters and maps each row through PopulateVarieties. GetQuery and
 * Execute apply the same null-or-empty test to each filter, so a table parameter is bound exactly
 * when the query references it, and the two must change together. Errors go to BusinessResult, and
 * the session is completed only on success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.DataAccess.Economic.Margin.Variety
{
    /// <summary>
    /// Classe gérant le chargement des variétés pour la marge économique
    /// </summary>
    public sealed class MarginVarietyLoader
    {
        private BusinessResult _businessResult;
        /// <summary>
        /// Created on first read, so Execute can always hand a result object to the session and
        /// check IsSuccess afterwards.
        /// </summary>
        public BusinessResult BusinessResult
        {
            get
            {
                if (_businessResult == null)
                {
                    _businessResult = new BusinessResult();
                }
                return _businessResult;
            }
            set
            {
                _businessResult = value;
            }
        }

        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Ids des parcelles
        /// </summary>
        public IEnumerable<Guid> PlotIds { get; set; }

        /// <summary>
        /// Ids des variétés
        /// </summary>
        public IEnumerable<Guid> VarietyIds { get; set; }

        /// <summary>
        /// Execute appends to this list and never clears it, so a second Execute on the same
        /// instance adds its rows after the first call's rows. A null value is tolerated because
        /// PopulateVarieties recreates the list.
        /// </summary>
        public List<EconomicMarginVariety> Varieties { get; set; } = new();

        /// <summary>
        /// Only builds SQL text and opens no connection. The text depends on the current PlotIds
        /// and VarietyIds, and Execute calls this right before binding parameters.
        /// </summary>
        public string GetQuery()
        {
            // Theoretical feet is summed as Surface times Density: planted rows of 0.5 at 4000 and
            // 0.25 at 5000 give 2000 + 1250 = 3250. The sums are grouped by variety and crop only,
            // not by harvest year, so rows for different years of the same pair carry the same
            // totals.
            string query;

            // The first statement sums vine counts per variety and crop in a table variable. It
            // reads @VarietyIds and @SelectedPlotIds only when the lists are non-empty, as Execute
            // adds those parameters only then.
            query =
            "DECLARE @TableNumberFeetInPlantedGrapeTemp TABLE (VarietyId uniqueidentifier, CropId uniqueidentifier, NumberFeetReal int, NumberFeetTheoretical decimal(18,7), NumberFeetDead int) " +
            Environment.NewLine +
            Environment.NewLine +
            "INSERT INTO @TableNumberFeetInPlantedGrapeTemp (VarietyId, CropId, NumberFeetReal, NumberFeetTheoretical, NumberFeetDead) " +
            Environment.NewLine +

            " (SELECT Plot.VarietyId, " +
            "         Plot.CropId, " +
            "         SUM(PlantedGrape.RealVineFeetNumber), " +
            "         SUM(PlantedGrape.Surface*PlantedGrape.Density), " +
            "         SUM(PlantedGrape.DeadVineFeetNumber) " +
            " FROM PV.Plot AS Plot " +
            " INNER JOIN PV.PlantedGrape AS PlantedGrape ON (Plot.DomainId = PlantedGrape.DomainId AND Plot.Id = PlantedGrape.PlotId) " +
            " WHERE Plot.DomainId = @DomainId " +
            (VarietyIds != null && VarietyIds.Any() ? " AND Plot.VarietyId IN (SELECT Id FROM @VarietyIds) " : "") +
            (PlotIds != null && PlotIds.Any() ? " AND Plot.Id IN (SELECT Id FROM @SelectedPlotIds) " : "") +
            " GROUP BY Plot.VarietyId, Plot.CropId) " +
            Environment.NewLine +

            "SELECT PV.Variety.VarietyId AS VARIETE_IDT, " +
            "        PV.Variety.Code AS VARIETE_CODE, " +
            "        PV.Harvest.Name AS VARIETE_NOM, " +
            "        PV.Crop.CropId AS VARIETE_CULTURE_IDT, " +
            "        CropHarvest.Name AS VARIETE_CULTURE_NOM, " +
            "        HY.Id AS IDT_CAMPAGNE, " +
            "        HY.YearId AS CAMPAGNE, " +
            "        ISNULL(U_RES.Text, PV.Unit.Symbol) AS VARIETE_CULTURE_UNITE," +
            "        PV.Unit.Conversion AS VARIETE_CULTURE_CONVERSION," +
            "        ISNULL(TableNumberFeetInPlantedGrapeTemp.NumberFeetReal, 0) AS VARIETE_CULTURE_NBRE_PIEDS_REELS," +
            "        ISNULL(TableNumberFeetInPlantedGrapeTemp.NumberFeetTheoretical, 0) AS VARIETE_CULTURE_NBRE_PIEDS_THEORIQUE," +
            "        ISNULL(TableNumberFeetInPlantedGrapeTemp.NumberFeetDead, 0) AS VARIETE_CULTURE_NBRE_PIEDS_MORTS " +
            Environment.NewLine +

            "FROM PV.Variety " +
            " INNER JOIN PV.Harvest ON (PV.Harvest.DomainId = PV.Variety.DomainId AND PV.Harvest.Id = PV.Variety.VarietyId) " +
            " LEFT OUTER JOIN PV.Plot ON (PV.Variety.DomainId = PV.Plot.DomainId AND PV.Variety.VarietyId = PV.Plot.VarietyId) " +
            " LEFT OUTER JOIN PV.HarvestYear HY ON PV.Plot.HarvestYearId = HY.Id AND PV.Plot.DomainId = HY.DomainId " +
            " LEFT OUTER JOIN PV.Crop ON (PV.Plot.DomainId = PV.Crop.DomainId AND PV.Plot.CropId = PV.Crop.CropId) " +
            " LEFT OUTER JOIN PV.Harvest AS CropHarvest ON (PV.Crop.DomainId = CropHarvest.DomainId AND PV.Crop.CropId = CropHarvest.Id) " +
            " LEFT OUTER JOIN PV.Unit ON (PV.Unit.Id = PV.Crop.UnitId AND (PV.Unit.DomainId = PV.Crop.DomainId OR PV.Unit.DomainId = @LanlavikDomainId)) " +
            " LEFT OUTER JOIN @TableNumberFeetInPlantedGrapeTemp as TableNumberFeetInPlantedGrapeTemp ON (TableNumberFeetInPlantedGrapeTemp.CropId = PV.Plot.CropId AND TableNumberFeetInPlantedGrapeTemp.VarietyId = PV.Plot.VarietyId) ";

            bool moduleExist;
            // The select list reads U_RES.Text, so this join must define alias U_RES over PV.Unit
            // and must come after the other joins and before WHERE. Units with no translated text
            // fall back to PV.Unit.Symbol.
            query = query + SqlQueryService.GetResourceStringJoin("PV.Unit", "U_RES", "SymbolResourceId", out moduleExist);
            // Plots are left-joined, so a variety without plots still yields a row with null crop
            // and year columns and zero feet, unless the PlotIds filter below removes it.
            query = query +
            "WHERE PV.Variety.DomainId = @DomainId ";

            if (VarietyIds != null && VarietyIds.Any())
            {
                query = query +
                "AND PV.Variety.VarietyId IN (SELECT Id FROM @VarietyIds) ";
            }

            // Filtering on PV.Plot.Id drops rows whose left-joined plot is null, so with PlotIds
            // set, only varieties that have a selected plot remain.
            if (PlotIds != null && PlotIds.Any())
            {
                query = query +
                "   AND PV.Plot.Id IN (SELECT Id FROM @SelectedPlotIds) ";
            }
            // Grouping on every selected column collapses duplicates, so several plots sharing
            // variety, crop and harvest year give one row. The feet columns can sit in the key
            // because the table variable holds one row per variety and crop.
            query = query +
            "GROUP BY PV.Variety.VarietyId, PV.Variety.Code, PV.Harvest.Name, PV.Crop.CropId, CropHarvest.Name, PV.Unit.SymbolResourceId, PV.Unit.Symbol, U_RES.Text, PV.Unit.Conversion, TableNumberFeetInPlantedGrapeTemp.NumberFeetReal, TableNumberFeetInPlantedGrapeTemp.NumberFeetTheoretical, TableNumberFeetInPlantedGrapeTemp.NumberFeetDead, HY.Id, HY.YearId ";
            // Guid.Empty in VarietyIds asks for plots that have no variety. A null VarietyIds is
            // allowed, as in the earlier checks.
            if (VarietyIds != null && VarietyIds.Contains(Guid.Empty))
            {
                // This branch yields one row per harvest year that has plots without a variety,
                // with empty texts and zero figures. DISTINCT and UNION both remove repeats.
                query =
                query +
                "\r\nUNION   \r\n" +
                "\r\nSELECT  DISTINCT ISNULL(plotNull.VarietyId, cast(cast(0 as binary) as uniqueidentifier)) as VARIETE_IDT, " +
                "\r\n        '' as VARIETE_CODE, " +
                "\r\n        '' as VARIETE_NOM, " +
                "\r\n        cast(cast(0 as binary) as uniqueidentifier) as VARIETE_CULTURE_IDT, " +
                "\r\n        '' as VARIETE_CULTURE_NOM , " +
                "\r\n        hyNull.Id AS IDT_CAMPAGNE, " +
                "\r\n        hyNull.YearId AS CAMPAGNE, " +
                "\r\n        '' AS VARIETE_CULTURE_UNITE," +
                "\r\n        0 AS VARIETE_CULTURE_CONVERSION," +
                "\r\n        0 as VARIETE_CULTURE_NBRE_PIEDS_REELS, " +
                "\r\n        0 as VARIETE_CULTURE_NBRE_PIEDS_THEORIQUE, " +
                "\r\n        0 as VARIETE_CULTURE_NBRE_PIEDS_MORTS   " +
                "\r\nFROM PV.Plot plotNull " +
                "\r\nINNER JOIN PV.HarvestYear hyNull ON (hyNull.DomainId = plotNull.DomainId AND hyNull.Id = plotNull.HarvestYearId)";

                query = query +
                "WHERE plotNull.VarietyId IS NULL AND plotNull.DomainId = @DomainId ";

                // The same plot restriction as in the main branch, so rows without a variety
                // appear only for selected plots.
                if (PlotIds != null && PlotIds.Any())
                {
                    query = query +
                    "   AND plotNull.Id IN (SELECT Id FROM @SelectedPlotIds) ";
                }
            }
            // The ORDER BY applies to the combined result, so it uses the output aliases. Null and
            // empty names sort ahead of named rows.
            query = query +
            "ORDER BY VARIETE_CULTURE_NOM, VARIETE_NOM;";

            return query;
        }

        /// <summary>
        /// Always binds the domain and shared-domain ids, and binds each table parameter only when
        /// its list is non-empty. If GetQuery referenced a table variable that was not bound, the
        /// batch would fail because the variable is undeclared.
        /// </summary>
        public void Execute()
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandler<EconomicMarginVariety>>(Connect, BusinessResult))
            {
                using (var command = session.CreateSqlCommand(GetQuery()))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                    if (PlotIds != null && PlotIds.Any())
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", PlotIds));
                    }

                    if (VarietyIds != null && VarietyIds.Any())
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@VarietyIds", VarietyIds));
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        // Each row adds one EconomicMarginVariety, so an empty result leaves
                        // Varieties as it was.
                        while (reader.Read())
                        {
                            PopulateVarieties(reader);
                        }
                    }
                }

                // Complete is called only when BusinessResult still reports success after reading.
                if (BusinessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Maps the current row by column alias, so these aliases must exist in both branches of
        /// the union. Real and dead feet are read as int, matching the int sums, while theoretical
        /// feet, a decimal(18,7) product, is read as decimal.
        /// </summary>
        private void PopulateVarieties(DataAccessReaderResult reader)
        {
            if (Varieties == null)
            {
                Varieties = new();
            }

            var variety = new EconomicMarginVariety();
            variety.IsBlank = false;
            variety.Id = SqlQueryService.GetGuidFromDataReader(reader, "VARIETE_IDT");
            variety.Code = SqlQueryService.GetStringFromDataReader(reader, "VARIETE_CODE");
            variety.Name = SqlQueryService.GetStringFromDataReader(reader, "VARIETE_NOM");
            variety.CropId = SqlQueryService.GetGuidFromDataReader(reader, "VARIETE_CULTURE_IDT");
            variety.CropName = SqlQueryService.GetStringFromDataReader(reader, "VARIETE_CULTURE_NOM");
            variety.HarvestYearId = SqlQueryService.GetGuidFromDataReader(reader, "IDT_CAMPAGNE");
            variety.YearId = SqlQueryService.GetIntFromDataReader(reader, "CAMPAGNE");
            variety.UnitSymbol = SqlQueryService.GetStringFromDataReader(reader, "VARIETE_CULTURE_UNITE");
            variety.UnitConversion = SqlQueryService.GetDecimalFromDataReader(reader, "VARIETE_CULTURE_CONVERSION");
            variety.RealFeetNumber = SqlQueryService.GetIntFromDataReader(reader, "VARIETE_CULTURE_NBRE_PIEDS_REELS");
            variety.TheoreticalFeetNumber = SqlQueryService.GetDecimalFromDataReader(reader, "VARIETE_CULTURE_NBRE_PIEDS_THEORIQUE");
            variety.DeadFeetNumber = SqlQueryService.GetIntFromDataReader(reader, "VARIETE_CULTURE_NBRE_PIEDS_MORTS");

            Varieties.Add(variety);
        }
    }
}
