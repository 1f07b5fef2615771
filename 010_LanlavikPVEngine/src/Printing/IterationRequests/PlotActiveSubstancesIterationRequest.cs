/*
 * Supplies the active substances used on one cultural plot to the report iteration named by
 * StaticName. InitCycleWithParameters takes the plot id from the enclosing plot iteration's
 * current record. It makes that id both the data context id and the single entry of CycleIds.
 * NeedIterationData then loads the plot's active substances through DataAccessDalService, filtered
 * on those plot ids and on the action status ids from the iteration parameters. Requests for other
 * iteration names go to NeedOtherIteration.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Data;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Data.FormatState;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// PlotActiveSubstancesIterationRequest class.
    /// </summary>
    public class PlotActiveSubstancesIterationRequest : IterationRequestBase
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
        public static string StaticName { get { return "Parcelle_culturale_substances_actives"; } }
        #endregion

        #region constructors

        /// <summary>
        /// Inits the cycle with parameters.
        /// </summary>
        /// <param name="iteration">The iteration.</param>
        /// <returns></returns>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Reporting.Data.ReportDescription.Iteration parentIteration = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);

            if (parentIteration != null)
            {
                // The unboxing cast requires a non-null Guid in PARC_IDT. Without an enclosing
                // plot iteration, idForDataContext stays null and CycleIds keeps its earlier
                // value.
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
            // Clearing SelectedIds lets NeedIterationData use the new CycleIds. The list holds
            // only the given plot id, so the method returns 1.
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
                    PlotActiveSubstancesFilter filter;
                    BusinessResult res = new BusinessResult();
                    List<SortedColumn> columns = null;
                    // IterationParameters must be PlotActiveSubstancesIterationParameters.
                    // Otherwise the cast throws an InvalidCastException, which the SqlException
                    // handler below does not catch.
                    List<int> actionStatus = ((PlotActiveSubstancesIterationParameters)IterationParameters).ActionStatusIds;

                    filter = new PlotActiveSubstancesFilter();
                    filter.ActionStatusIds = actionStatus;
                    // SelectedIds with items overrides CycleIds, and a null CycleIds is passed on
                    // as it is.
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                    {
                        filter.PlotIds = this.SelectedIds;
                    }
                    else
                    {
                        filter.PlotIds = this.CycleIds;
                    }

                    e.DataSource = new DataAccessDalService().LoadPlotActiveSubstances(filter, GetOrderBy(e.Iteration.SortDescriptions, columns, this), null, res);
                }
                catch (SqlException ex)
                {
                    // Only SQL errors are handled here; true is returned and e.DataSource is left
                    // unassigned.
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
