/*
 * Inserts the plot-to-source links held in PlotSources into PV.PlotSource for the current domain.
 * Execute builds a table-valued parameter through PlotSourceTable and runs a MERGE that inserts
 * only plots with no row yet. Errors go to BR, and the session is completed only while BR reports
 * success.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Core.Action;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot.Source
{
    public sealed class PlotSourceAdder
    {
        #region Properties

        public ConnectBase Connect { get; set; }

        private BusinessResult _br;
        public BusinessResult BR
        {
            get
            {
                // Created on first read, so Execute always has a result to report into.
                return _br ?? (_br = new BusinessResult());
            }

            set
            {
                _br = value;
            }
        }

        public IEnumerable<PlotSource> PlotSources { get; set; }

        #endregion

        #region Query

        /// <summary>
        /// Matches on PlotId alone, so a plot already stored keeps its SourceId. Example: plot P
        /// stored with source 1 and passed with source 2 stays at 1.
        /// </summary>
        private const string Query = @"
MERGE INTO PV.PlotSource AS PV
USING @PlotSourcesTable AS PS
ON PS.PlotId = PV.PlotId
WHEN NOT MATCHED THEN
    INSERT (PlotId, SourceId, DomainId)
    VALUES (PS.PlotId, PS.SourceId, PS.DomainId);
";

        #endregion

        #region Methods

        public void Execute()
        {
            // Returns before opening a session when there is nothing to add.
            if (Lanlavik.Data.EnumerableHelper.IsNullOrEmpty(PlotSources))
                return;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(Connect, BR))
            {
                using (var dtb = PlotSourceTable.Create())
                {
                    PlotSourceTable.Populate(dtb, PlotSources, SqlQueryService.GetCurrentDomainId());
                    using (var cmd = session.CreateSqlCommand(Query))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@PlotSourcesTable",
                            "PV.PlotSourceTableType", dtb));
                        cmd.ExecuteNonQuery();
                    }
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        #endregion
    }
}
