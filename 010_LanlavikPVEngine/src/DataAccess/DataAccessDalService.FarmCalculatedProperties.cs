/*
 * Computes the figures of one farm for a harvest year and returns them as a one-row reader for
 * printing. One command sends two SELECT statements. The first aggregates the farm's main and
 * secondary plots, optionally narrowed to a set of selected plot ids. The second counts the farm's
 * ferti plots in the given year and in the year before. Both single-row results are read in order
 * into locals, the connection is released, and the locals are copied into a detached DataTable
 * whose reader is returned.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using PV.Engine.Entities.Printing.DalFilters;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Returns a single-row reader of farm figures for the harvest year ("Exploitation_champs_calcules"):
        /// the number and area (SAU) of its main plots and of its main and secondary plots, restricted to
        /// the selected plots when there are any, and the state of its fertilizing advice: initialised in
        /// year N and in year N-1 (the farm has ferti plots that year), and finished (every ferti plot of
        /// year N checked). Each figure is 0 when the farm has nothing to count.
        /// </summary>
        public IDataReader LoadFarmCalculatedProperties(FarmCalculatedPropertiesPrintingFilter filter, Connect connect, BusinessResult businessResult)
        {
            // Only the filter must be non-null. A null businessResult is replaced by a local one,
            // so the catch block always has a target for its analysis, but the caller never sees
            // that instance.
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            if (businessResult == null) { businessResult = new BusinessResult(); }

            // These defaults are what the table carries when a result set gives no row to read.
            int mainPlotCount = 0;
            int mainAndSecondaryPlotCount = 0;
            decimal mainPlotArea = 0;
            decimal mainAndSecondaryPlotArea = 0;
            int isAdviceInitializedPreviousYear = 0;
            int isAdviceInitialized = 0;
            int isAdviceFinished = 0;
            // A null or empty selection means no plot filter, so every main and secondary plot of
            // the farm and year is counted. The selection never narrows the second statement.
            bool hasSelectedPlots = filter.SelectedPlotIds != null && filter.SelectedPlotIds.Count > 0;

            // The scope option is derived from the caller's connection. The scope is never
            // completed, which is enough here because the method only reads.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                var connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    // Both SELECTs aggregate without GROUP BY, so each always returns exactly one
                    // row, even when nothing matches. With no plot, COUNT gives 0 and the SUMs
                    // give NULL, which is why every read below passes a default. The WHERE already
                    // limits the plots to main and secondary kinds, so COUNT(Id) is the combined
                    // count and the CASE picks out the main ones. Example: 3 main plots of 2 ha
                    // and 1 secondary plot of 1 ha give 3, 4, 6 and 7.
                    var sqlStatement = @"
SELECT
    SUM(CASE WHEN PV.Plot.PVPlotKindId = @MainPlotKindId THEN 1 ELSE 0 END)                          AS NOMBRE_PARCELLES_PRINC,
    COUNT(PV.Plot.Id)                                                                                 AS NOMBRE_PARCELLES_PRINC_ET_SECOND,
    SUM(CASE WHEN PV.Plot.PVPlotKindId = @MainPlotKindId THEN ISNULL(PV.Plot.Surface, 0) ELSE 0 END) AS EXPLOIT_SAU,
    SUM(ISNULL(PV.Plot.Surface, 0))                                                                   AS EXPLOIT_SAU_PRINC_ET_SECOND
FROM PV.Plot
WHERE PV.Plot.DomainId = @DomainId
    AND PV.Plot.FarmId = @FarmId
    AND PV.Plot.HarvestYearId = @HarvestYearId
    AND PV.Plot.PVPlotKindId IN (@MainPlotKindId, @SecondaryPlotKindId) ";
                    if (hasSelectedPlots)
                    {
                        // This must be appended before the statement separator added below.
                        // Otherwise the condition would land in the second query.
                        sqlStatement += " AND PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";
                    }
                    // Each ferti plot of the farm, whatever its year, adds 1 to every CASE it
                    // matches. The previous year is the HarvestYear row of the same domain whose
                    // YearId is one less, for example YearId 12 for YearId 13. When no such row
                    // exists, the outer join yields NULL and the N-1 count stays 0. ISNULL turns
                    // the SUM of an empty set into 0.
                    sqlStatement += @";
SELECT
    ISNULL(SUM(CASE WHEN PV.Plot.HarvestYearId = @HarvestYearId THEN 1 ELSE 0 END), 0)                                          AS FERTIPLOTS_N,
    ISNULL(SUM(CASE WHEN PV.Plot.HarvestYearId = @HarvestYearId AND PV.FertiPlot.IsChecked = 1 THEN 1 ELSE 0 END), 0)          AS FERTIPLOTS_N_CHECKED,
    ISNULL(SUM(CASE WHEN PV.Plot.HarvestYearId = PreviousHarvestYear.Id THEN 1 ELSE 0 END), 0)                                  AS FERTIPLOTS_N_MOINS_UN
FROM PV.FertiPlot
    INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.FertiPlot.DomainId AND PV.Plot.Id = PV.FertiPlot.PlotId)
    INNER JOIN PV.HarvestYear ON (PV.HarvestYear.DomainId = PV.FertiPlot.DomainId AND PV.HarvestYear.Id = @HarvestYearId)
    LEFT OUTER JOIN PV.HarvestYear AS PreviousHarvestYear ON (PreviousHarvestYear.DomainId = PV.HarvestYear.DomainId AND PreviousHarvestYear.YearId = PV.HarvestYear.YearId - 1)
WHERE PV.FertiPlot.DomainId = @DomainId
    AND PV.Plot.FarmId = @FarmId;";

                    // One command carries both statements, and its reader exposes them as two
                    // result sets in the same order.
                    var command = connectLocal.CreateSqlCommand(sqlStatement);
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@MainPlotKindId", (int)PVPlotKinds.Main));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@SecondaryPlotKindId", (int)PVPlotKinds.Secondary));
                    if (hasSelectedPlots)
                    {
                        // The table parameter is added only when the SQL text references @PlotIds.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.SelectedPlotIds));
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            mainPlotCount = reader.GetValue<int>("NOMBRE_PARCELLES_PRINC", 0);
                            mainAndSecondaryPlotCount = reader.GetValue<int>("NOMBRE_PARCELLES_PRINC_ET_SECOND", 0);
                            mainPlotArea = reader.GetValue<decimal>("EXPLOIT_SAU", 0);
                            mainAndSecondaryPlotArea = reader.GetValue<decimal>("EXPLOIT_SAU_PRINC_ET_SECOND", 0);
                        }
                        // NextResult moves to the ferti plot counts, so these reads must follow
                        // the order of the SELECTs.
                        if (reader.NextResult() && reader.Read())
                        {
                            int fertiPlots = reader.GetValue<int>("FERTIPLOTS_N", 0);
                            int checkedFertiPlots = reader.GetValue<int>("FERTIPLOTS_N_CHECKED", 0);
                            isAdviceInitialized = fertiPlots > 0 ? 1 : 0;
                            // Finished requires at least one ferti plot, so a farm with none is
                            // not finished even though 0 checked equals 0 plots. Example: 4 plots
                            // with 4 checked give 1, and 4 plots with 3 checked give 0.
                            isAdviceFinished = fertiPlots > 0 && checkedFertiPlots == fertiPlots ? 1 : 0;
                            isAdviceInitializedPreviousYear = (reader.GetValue<int>("FERTIPLOTS_N_MOINS_UN", 0)) > 0 ? 1 : 0;
                        }
                    }
                }
                catch (SqlException e)
                {
                    // The SQL error is recorded in businessResult, and then throw rethrows it
                    // unchanged.
                    new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                    throw;
                }
                finally
                {
                    // This runs on success and on failure. DalHelper decides from the caller's
                    // connection whether the local one is really closed.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            var dataTable = new DataTable { Locale = CultureInfo.CurrentCulture };
            dataTable.Columns.Add("NOMBRE_PARCELLES_PRINC", typeof(int));
            dataTable.Columns.Add("NOMBRE_PARCELLES_PRINC_ET_SECOND", typeof(int));
            dataTable.Columns.Add("EXPLOIT_SAU", typeof(decimal));
            dataTable.Columns.Add("EXPLOIT_SAU_PRINC_ET_SECOND", typeof(decimal));
            // Rows.Add below assigns values by position, so this column order must match its
            // argument order. The N-1 flag comes before the N flag.
            dataTable.Columns.Add("CONSEIL_INIT_N_MOINS_UN", typeof(int));
            dataTable.Columns.Add("CONSEIL_INIT_N", typeof(int));
            dataTable.Columns.Add("CONSEIL_EST_TERMINE", typeof(int));
            dataTable.Rows.Add(mainPlotCount, mainAndSecondaryPlotCount, mainPlotArea, mainAndSecondaryPlotArea,
                isAdviceInitializedPreviousYear, isAdviceInitialized, isAdviceFinished);
            // The reader works on the in-memory table, so it stays readable after the connection
            // has been released.
            return dataTable.CreateDataReader();
        }
    }
}
