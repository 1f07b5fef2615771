/*
 * Records a history of user-entered canola fresh-weight values for ferti plots in PV.FertiPlotLog.
 * SaveUserInputBiomassHistory keeps the plots whose start N source is user input and loads each
 * one's latest logged begin- and end-of-winter values. It then passes only changed entries to
 * SaveBiomassHistory. That method builds one log row per changed column with
 * FertiPlotLogDataTableBuilder and sends the table as a table-valued parameter to an
 * INSERT…SELECT. Connect must be set before any call, and errors are collected in the shared
 * BusinessResult that the methods return.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Core.Spotifarm.Biomass;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Fertilizing
{
    internal class FertiPlotLogDalService
    {
        public ConnectBase Connect { get; set; }
        /// <summary>
        /// Created once per instance, so errors accumulate across calls.
        /// </summary>
        public BusinessResult BusinessResult { get; } = new BusinessResult();

        /// <summary>
        /// Returns the shared BusinessResult on every path. Any exception, including a database
        /// one, is caught and added as error code 1 rather than thrown.
        /// </summary>
        public BusinessResult SaveUserInputBiomassHistory(Guid userId, FertiPlotCollection fertiPlots)
        {
            try
            {
                // Leaving here avoids reading the domain and user when no plot carries user input.
                // A plot with a null description never matches.
                if (!fertiPlots.Any(fp => fp.FertiPlotDescription?.CanolaNBalanceStartNAbsKind == FertiDataSourceKind.UserInput))
                {
                    return BusinessResult;
                }

                var domainId = SqlQueryService.GetCurrentDomainId();
                // The user lookup gets the same BusinessResult, so its failures are collected
                // alongside this method's.
                var userLogin = Common.PVContextService.GetCurrentUserCode(Connect, BusinessResult);

                // Each PlotBiomassLog holds the new weights. Its Old values are filled in next
                // from the log table.
                var updatedPlots = fertiPlots
                    .Where(fp => fp.FertiPlotDescription?.CanolaNBalanceStartNAbsKind == FertiDataSourceKind.UserInput)
                    .Select(fp => new PlotBiomassLog
                    {
                        DomainId = domainId,
                        FertiPlotId = fp.Id,
                        PlotId = fp.FertiPlotDescription.PlotId,
                        PlotName = fp.FertiPlotDescription.Name,
                        FarmId = fp.FertiPlotDescription.FarmId,
                        HarvestYearId = fp.FertiPlotDescription.HarvestYearId,
                        UserId = userId,
                        UserLogin = userLogin,
                        CanolaFreshWeightBegWinter = fp.FertiPlotDescription?.CanolaFreshWeightBegWinter,
                        CanolaFreshWeightEndWinter = fp.FertiPlotDescription?.CanolaFreshWeightEndWinter,
                    }).ToList();

                if (updatedPlots.Count <= 0)
                {
                    return BusinessResult;
                }

                // Check if update is really needed
                SetLastFertiPlotBiomassLogValues(domainId, updatedPlots);
                // Only entries whose begin- or end-of-winter flag reports a change are kept for
                // saving.
                updatedPlots = updatedPlots.Where(newValue => (newValue.HasCanolaFreshWeightEndWinterChanged || newValue.HasCanolaFreshWeightBegWinterChanged)).ToList();

                if(updatedPlots.Count <= 0)
                {
                    return BusinessResult;
                }

                return SaveBiomassHistory(FertiPlotHistorySource.UserInput, updatedPlots);
            }
            catch (Exception ex)
            {
                BusinessResult.AddError(1, ex.Message);
                return BusinessResult;
            }
        }

        /// <summary>
        /// Fills each entry's OldCanolaFreshWeightBegWinter and OldCanolaFreshWeightEndWinter from
        /// the newest PV.FertiPlotLog row for that plot and column. Entries with no logged value
        /// keep their Old values as they were.
        /// </summary>
        private void SetLastFertiPlotBiomassLogValues(int domainId, IReadOnlyList<PlotBiomassLog> updates)
        {
            if(updates.Count <= 0)
            {
                return;
            }

            // Farm and harvest year come from the first entry only and filter the whole query.
            // Entries from another farm or year therefore get no old values.
            var farmId = updates[0].FarmId;
            var harvestYearId = updates[0].HarvestYearId;

            // The inner query finds the newest ActionTimeUTC per plot and column, and the join
            // brings back that row's value. If two rows share that time, both are returned and the
            // one read last wins.
            var sql = @"SELECT 
    fpl.FertiPlotId,
    fpl.PlotName,
    fpl.FarmId,
    fpl.HarvestYearId,
    fpl.ColumnName,
    fpl.PropertyValue
FROM PV.FertiPlotLog AS fpl
INNER JOIN (
    SELECT 
        FertiPlotId,
        ColumnName,
        MAX(ActionTimeUTC) AS MaxActionTimeUTC
    FROM PV.FertiPlotLog
    WHERE DomainId = @DomainId
        AND FarmId = @FarmId
        AND HarvestYearId = @HarvestYearId
        AND ColumnName IN (@BegWinterColumn, @EndWinterColumn)
        AND FertiPlotId IN (@FertiPlotIds)
    GROUP BY FertiPlotId, ColumnName
) AS latest
ON fpl.FertiPlotId = latest.FertiPlotId
    AND fpl.ColumnName = latest.ColumnName
    AND fpl.ActionTimeUTC = latest.MaxActionTimeUTC
WHERE fpl.DomainId = @DomainId
AND FarmId = @FarmId
AND HarvestYearId = @HarvestYearId";

            using(var cmd = Connect.CreateSqlCommand(sql))
            {
                cmd.Parameters.AddWithValue("@DomainId", domainId);
                cmd.Parameters.AddWithValue("@FarmId", farmId);
                cmd.Parameters.AddWithValue("@HarvestYearId", harvestYearId);
                cmd.Parameters.AddWithValue("@BegWinterColumn", "CanolaFreshWeightBegWinter");
                cmd.Parameters.AddWithValue("@EndWinterColumn", "CanolaFreshWeightEndWinter");
                // SqlQueryService replaces the @FertiPlotIds placeholder in the command text using
                // the entries' ids. This has to happen after the text is set and before execution.
                cmd.CommandText = SqlQueryService.CreateStringListParameter(cmd.CommandText, "@FertiPlotIds", updates.Select(u => u.FertiPlotId.ToString()));

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var fertiPlotId = reader.GetGuid(reader.GetOrdinal("FertiPlotId"));
                        var columnName = reader.GetString(reader.GetOrdinal("ColumnName"));
                        var columnValue = reader.GetString(reader.GetOrdinal("PropertyValue"));

                        // A returned row whose plot id matches no entry is ignored.
                        var update = updates.FirstOrDefault(u => u.FertiPlotId == fertiPlotId);

                        if (update != null)
                        {
                            if (columnName == "CanolaFreshWeightBegWinter")
                            {
                                // SaveBiomassHistory writes values as invariant-culture strings.
                                // So "12.5" parses to 12.5, while the empty string stored for a
                                // null weight fails to parse and gives null.
                                update.OldCanolaFreshWeightBegWinter = decimal.TryParse(columnValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var val) ? val : null;
                            }
                            else if (columnName == "CanolaFreshWeightEndWinter")
                            {
                                update.OldCanolaFreshWeightEndWinter = decimal.TryParse(columnValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var val) ? val : null;
                            }
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Writes one log row per plot and changed column, all sharing one timestamp. A plot with
        /// both weights changed gives two rows; one with only the end weight changed gives one.
        /// </summary>
        public BusinessResult SaveBiomassHistory(FertiPlotHistorySource source, IEnumerable<PlotBiomassLog> updatedPlots)
        {
            using (var logDataTableBuilder = new FertiPlotLogDataTableBuilder())
            {
                // Entries without HasChanged set are excluded before either column is considered.
                var plotsHavingHistoryChange = updatedPlots.Where(x => x.HasChanged).ToList();

                var builder = logDataTableBuilder
                    .Init()
                    .Insert(source, "CanolaFreshWeightBegWinter", plotsHavingHistoryChange.Where(x => x.HasCanolaFreshWeightBegWinterChanged), (row, plot) =>
                    {
                        row["PlotName"] = plot.PlotName ?? string.Empty;
                        // A null weight is stored as an empty string, so PropertyValue is never
                        // null.
                        row["PropertyValue"] = plot.CanolaFreshWeightBegWinter?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                    })
                    .Insert(source, "CanolaFreshWeightEndWinter", plotsHavingHistoryChange.Where(x => x.HasCanolaFreshWeightEndWinterChanged), (row, plot) =>
                    {
                        row["PlotName"] = plot.PlotName ?? string.Empty;
                        row["PropertyValue"] = plot.CanolaFreshWeightEndWinter?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                    });

                // The insert runs inside the using block because disposing the builder also
                // disposes the DataTable it hands out.
                return StructuredInsertFromBuilder(builder);
            }
        }
        private BusinessResult StructuredInsertFromBuilder(FertiPlotLogDataTableBuilder builder)
        {
            try
            {
                var dataTable = builder.Build();
                // The inner joins look up the farm name, year and plot name in PV tables. A row
                // whose plot, farm, third or harvest year is missing in the same domain is not
                // inserted. The stored PlotName comes from PV.Plot, not from the table's PlotName
                // column.
                var cmd = Connect.CreateSqlCommand(@"INSERT INTO PV.FertiPlotLog (
    Id,
    DomainId,
    FertiPlotLogSourceKindId,
    FertiPlotId,
    ActionTimeUTC,
    ActionUserId,
    ActionUserLogin,
    FarmId,
    FarmName,
    HarvestYearId,
    YearId,
    PlotName,
    TableName,
    ColumnName,
    PropertyValue
)
SELECT 
    NEWID() AS Id,
    dt.DomainId,
    dt.FertiPlotLogSourceKindId,
    dt.FertiPlotId,
    dt.ActionTimeUTC,
    dt.ActionUserId,
    dt.ActionUserLogin,
    dt.FarmId,
    t.Name AS FarmName,
    dt.HarvestYearId,
    hy.YearId,
    p.Name AS PlotName,
    dt.TableName,
    dt.ColumnName,
    dt.PropertyValue
FROM @FertiPlotLogs AS dt
INNER JOIN PV.FertiPlot fp ON fp.Id = dt.FertiPlotId AND fp.DomainId = dt.DomainId
INNER JOIN PV.Plot AS p ON p.id = fp.PlotId AND p.DomainId = dt.DomainId
INNER JOIN PV.Farm AS f ON f.FarmId = dt.FarmId AND f.DomainId = dt.DomainId
INNER JOIN PV.Third AS t ON (f.FarmId = t.Id AND f.DomainId = t.DomainId)
INNER JOIN PV.HarvestYear AS hy ON hy.Id = dt.HarvestYearId AND hy.DomainId = dt.DomainId;");
                
                cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@FertiPlotLogs", "PV.FertiPlotLogTableType", dataTable));

                int rows = cmd.ExecuteNonQuery();
                // Fewer inserted rows than table rows means some joins found nothing. The rows
                // that did insert stay, and the shortfall is reported as error code 1.
                if (rows != dataTable.Rows.Count)
                {
                    BusinessResult.AddError(1,
                        $"FertiPlotLog: {rows} ligne(s) insérée(s) sur {dataTable.Rows.Count} attendue(s). Des jointures ont échoué.");
                }
            }
            catch (Exception ex)
            {
                BusinessResult.AddError(1, ex.Message);
            }
            return BusinessResult;
        }
    }

    /// <summary>
    /// Builds the in-memory table of log rows. Init must be called once before Insert because it
    /// creates the columns; a second Init fails on duplicate column names.
    /// </summary>
    internal sealed class FertiPlotLogDataTableBuilder : IDisposable
    {
        private readonly DataTable _datatable = new DataTable();
        /// <summary>
        /// Captured once in Init, so every row of one build shares the same ActionTimeUTC.
        /// </summary>
        private DateTime _utcNow;

        public FertiPlotLogDataTableBuilder Init()
        {
            _datatable.Locale = CultureInfo.InvariantCulture;
            _datatable.Columns.Add("DomainId", typeof(int));
            _datatable.Columns.Add("FertiPlotLogSourceKindId", typeof(int));
            _datatable.Columns.Add("FertiPlotId", typeof(Guid));
            _datatable.Columns.Add("ActionTimeUTC", typeof(DateTime));
            _datatable.Columns.Add("ActionUserId", typeof(Guid));
            _datatable.Columns.Add("ActionUserLogin", typeof(string));
            _datatable.Columns.Add("FarmId", typeof(Guid));
            _datatable.Columns.Add("HarvestYearId", typeof(Guid));
            _datatable.Columns.Add("PlotName", typeof(string));
            _datatable.Columns.Add("TableName", typeof(string));
            _datatable.Columns.Add("ColumnName", typeof(string));
            _datatable.Columns.Add("PropertyValue", typeof(string));

            _utcNow = DateTime.UtcNow;
            return this;
        }

        /// <summary>
        /// Adds one row per item for the given column and returns the builder, so calls can be
        /// chained, one per logged column.
        /// </summary>
        public FertiPlotLogDataTableBuilder Insert<T>(FertiPlotHistorySource source, string columnName, IEnumerable<T> datas, Action<DataRow, T> setValues) where T : IFertiPlotAuditable
        {
            foreach (T data in datas)
            {
                Insert(source, columnName, data, setValues);
            }

            return this;
        }

        /// <summary>
        /// Fills the fields common to every row from the item, then lets setValues fill PlotName
        /// and PropertyValue. The callback runs last, so it can overwrite any field set here.
        /// </summary>
        private void Insert<T>(FertiPlotHistorySource source, string columnName, T data, Action<DataRow, T> setValues) where T : IFertiPlotAuditable
        {
            var row = _datatable.NewRow();
            row["TableName"] = "PV.FertiPlot";
            row["ActionTimeUTC"] = _utcNow;
            row["FertiPlotLogSourceKindId"] = (int)source;
            row["ColumnName"] = columnName;

            row["FertiPlotId"] = data.FertiPlotId;
            row["DomainId"] = data.DomainId;
            row["FarmId"] = data.FarmId;
            row["HarvestYearId"] = data.HarvestYearId;
            row["ActionUserId"] = data.UserId;
            row["ActionUserLogin"] = data.UserLogin;

            setValues(row, data);
            _datatable.Rows.Add(row);
        }

        /// <summary>
        /// Returns the builder's own table, not a copy, so it stays usable only until Dispose.
        /// </summary>
        public DataTable Build() => _datatable;

        public void Dispose() => _datatable.Dispose();
    }
}
