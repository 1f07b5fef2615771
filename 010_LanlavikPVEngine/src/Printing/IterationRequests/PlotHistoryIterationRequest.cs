/*
 * Supplies the history of one cultural plot to the report iteration named by StaticName. The class
 * has no access modifier, so it is internal to its assembly. InitCycleWithParameters takes the
 * plot id from the enclosing plot iteration and stores it as the data context id and as the only
 * entry of CycleIds. NeedIterationData then loads the history for that one plot through
 * DataAccessDalService.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Data;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Data.FormatState;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// PlotHistoryIterationRequest class.
    /// </summary>
    class PlotHistoryIterationRequest : IterationRequestBase
    {
        #region public properties

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override string Name
        {
            get { return StaticName; }
        }

        /// <summary>
        /// Parametres statiques
        /// </summary>
        public static string StaticName { get { return "Parcelle_culturale_historique"; } }
        #endregion

        #region constructors

        /// <summary>
        /// Inits the cycle with parameters.
        /// </summary>
        /// <param name="iteration">The iteration.</param>
        /// <returns></returns>
        public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Reporting.Data.ReportDescription.Iteration parentIteration = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);

            if (parentIteration != null)
            {
                // The unboxing cast requires a non-null Guid in PARC_IDT. Without a plot
                // iteration, nothing is set.
                idForDataContext = (Guid)parentIteration.CurrentDataRecord["PARC_IDT"];
                InitCycleFromPlotId(idForDataContext.Value);
            }
        }

        /// <summary>
        /// Inits the cycle from plot id.
        /// </summary>
        /// <param name="plotId">The plot id.</param>
        /// <returns></returns>
        public int InitCycleFromPlotId(Guid plotId)
        {
            // Resets SelectedIds and replaces CycleIds with a one-item list, so the method returns
            // 1.
            SelectedIds = null;
            List<Guid> plotIds = new List<Guid>(); // uniquement pour le compte de ce qui a ete trouve 
            plotIds.Add(plotId);           

            if (plotIds.Count > 0)
            {
                CycleIds = plotIds;
            }

            return plotIds.Count;
        }
        #endregion

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    PlotHistoryFilter filter;
                    BusinessResult res = new BusinessResult();
                    List<SortedColumn> columns = null;

                    filter = new PlotHistoryFilter();
                    // Only the first cycle id is used and SelectedIds is ignored, so
                    // InitCycleFromPlotId must have run first. A null or empty CycleIds throws
                    // here, outside the SqlException handler.
                    filter.PlotId = CycleIds[0];
                    e.DataSource = new DataAccessDalService().LoadPlotHistory(filter, GetOrderBy(e.Iteration.SortDescriptions, columns, this), null, res);
                }
                catch (SqlException ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this);
                    return true;
                }
            }
            else
            {
                NeedOtherIteration(this.Name, sender, e);
            }

            // Every path that completes, including a handled SQL error, returns true.
            return true;
        }
    }
}
