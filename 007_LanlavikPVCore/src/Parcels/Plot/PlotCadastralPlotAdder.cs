/*
 * Buffers links between a plot and its cadastral plots in a DataTable and writes them in bulk to
 * PV.Plot_CadastralPlot. Insert validates a batch through the rule service, optionally converts
 * each worked area to the reference unit, caps it, and appends rows. Flush sends the buffered rows
 * as one table-valued parameter and empties the buffer. The session and command are created on the
 * first Flush and reused, and Dispose completes the session only while BusinessResult reports
 * success, so callers should Flush before disposing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class PlotCadastralPlotAdder : IDisposable
    {
        /// <summary>
        /// Opened lazily by GetCommand and shared by every Flush, so all flushed inserts go through
        /// one session that Dispose completes or not.
        /// </summary>
        private DataAccessSession<SqlDataExceptionHandlerPlot> _session;
        private DataAccessCommand _cmd;
        private DataTable _table;
        /// <summary>
        /// The area unit is looked up once and kept for later Insert calls.
        /// </summary>
        private Unit _plotUnit;

        public Connect Connect { get; private set; }
        public BusinessResult BusinessResult { get; private set; }

        public PlotCadastralPlotAdder(Connect connect, BusinessResult br)
        {
            Connect = connect;
            BusinessResult = br;
        }

        ~PlotCadastralPlotAdder()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (null != _table)
                    _table.Dispose();

                if (null != _cmd)
                    _cmd.Dispose();

                if (null != _session)
                {
                    // Complete is skipped whenever any violation was recorded, including ones from
                    // validation or the unit lookup.
                    if (BusinessResult.IsSuccess)
                        _session.Complete();
                    _session.Dispose();
                }
            }

            _table = null;
            _cmd = null;
            _session = null;
        }

        public void Insert(ICollection<PlotCadastralPlot> plotCadastralPlots, Common.Parcels.Plot.Plot plot, UnitConversionMode convMode)
        {
            // An empty batch returns before validation, so it adds no violations.
            if (plotCadastralPlots.Count == 0) return;

            new PlotCadastralPlotRuleService
            {
                Connection = Connect,
                BusinessResult = BusinessResult
            }.CheckPlotCadastralPlots(plotCadastralPlots, plot);

            // A failed validation stops this batch before any row is buffered, while rows from
            // earlier calls stay in the table.
            if (!BusinessResult.IsSuccess) return;

            if (convMode == UnitConversionMode.ToReference && null == _plotUnit)
            {
                BusinessResult<Unit> br = CadastralPlotDalService.GetUnit(Connect, PlotKindSurfaceUnitType.Area);
                BusinessResult.Merge(br);
                // On a failed lookup the cached unit stays null, and the lookup runs again on the
                // next call.
                if (!br.HasViolations())
                    _plotUnit = br.Value;
            }

            int domainId = SqlQueryService.GetCurrentDomainId();
            if (_table == null)
            {
                _table = PlotCadastralPlotDataTable.Create();
            }
            const decimal CONTROL_VALUE = 99999999999m;

            // Null entries are skipped without any violation.
            foreach (PlotCadastralPlot cp in plotCadastralPlots.Where(item => null != item))
            {
                decimal area = cp.WorkedArea;
                if (convMode == UnitConversionMode.ToReference)
                {
                    area = UnitHelper.ConvertToReferenceUnit(_plotUnit, cp.WorkedArea).Value;
                }
                // Areas above the cap are clamped, so 120000000000 is stored as 99999999999.
                if (CONTROL_VALUE < area)
                {
                    area = CONTROL_VALUE;
                }
                PlotCadastralPlotDataTable.Insert(_table, domainId, plot.Id, cp.CadastralPlot.Id, area, cp.DGCCropBeginDate,
                                                    cp.IdentificadorCultivo);
            }
        }

        public void Flush()
        {
            if (null == _table || _table.Rows.Count == 0)
                return;

            DataAccessCommand cmd = GetCommand();

            cmd.Parameters.Clear();
            cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@plot_cadastralplot", "PV.PlotCadastralPlotTableType", _table));
            cmd.ExecuteNonQuery();

            // Rows are cleared only after the command returns, so a throwing insert leaves them
            // buffered.
            _table.Rows.Clear();
        }

        private DataAccessCommand GetCommand()
        {
            if (null == _cmd)
            {
                _session = new DataAccessSession<SqlDataExceptionHandlerPlot>(Connect, BusinessResult);
                _cmd = _session.CreateSqlCommand(@"
INSERT INTO PV.Plot_CadastralPlot (CadastralPlotId, PlotId, DomainId, WorkedArea, DGCCropBeginDate, IdentificadorCultivo)
SELECT CadastralPlotId, PlotId, DomainId, WorkedArea, DGCCropBeginDate, IdentificadorCultivo
FROM @plot_cadastralplot
");
            }
            return _cmd;
        }
    }
}
