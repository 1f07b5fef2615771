/*
 * Supplies the actions (interventions) linked to one ferti plot for its report iteration.
 * InitCycleWithParameters reads the plot-crop, ferti plot and support ids from the current record
 * of the enclosing FertiPlotIterationRequest iteration. InitCycleFromFertiPlotId stores the ferti
 * plot and support ids, then queries the distinct action ids reachable from that ferti plot
 * through the shared Connect connection; these ids become CycleIds. NeedIterationData builds a
 * FertiPlotActionPrintingFilter from the selected ids or the cycle ids plus FertiPlotId, and loads
 * the rows through a new DataAccessDalService.
 */
using System;
using System.Collections.Generic;

using System.Data.Common;
using Microsoft.Data.SqlClient;

using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;


namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class FertiPlotActionIterationRequest : IterationRequestBase
    {
        private Guid _supportId;
        public Guid SupportId
        {
            get { return _supportId; }
            set { _supportId = value; }
        }

        /// <summary>
        /// Kept after InitCycleFromFertiPlotId and sent to the filter together with the action ids.
        /// </summary>
        private Guid _fertiPlotId;
        public Guid FertiPlotId
        {
            get { return _fertiPlotId; }
            set { _fertiPlotId = value; }
        }

        /// <summary>
        /// Nom de l'itération
        /// </summary>
        public override string Name
        {
            get { return StaticName; }
        }

        public static string StaticName
        {
            get { return "Parcelle_fumure_interventions"; }
        }
        /// <summary>
        /// Only a SqlException thrown while building the filter or loading is handed to
        /// IterationExceptionHandler. Any other exception propagates to the caller.
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    global::Lanlavik.PV.Engine.Printing.DalFilters.FertiPlotActionPrintingFilter filter;
                    Data.BusinessResult result = new Data.BusinessResult();
                    List<Guid> actionIds = new List<Guid>();
                    // Selected ids take priority over cycle ids. When neither is present,
                    // ActionIds is an empty list.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        actionIds = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        actionIds = CycleIds;
                    }
                    filter = new global::Lanlavik.PV.Engine.Printing.DalFilters.FertiPlotActionPrintingFilter()
                    {
                        ActionIds = actionIds
                      ,
                        FertiPlotId = FertiPlotId
                    };
                    // GetOrderBy receives the iteration's sort descriptions and no extra sorted
                    // columns.
                    e.DataSource = new DataAccessDalService().LoadFertiPlotAction(filter, GetOrderBy(e.Iteration.SortDescriptions, null, this), null, result);
                }
                catch (SqlException ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this, null);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }
            return true;
        }
        public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            
                Lanlavik.Reporting.Data.ReportDescription.Iteration parentIteration;

                parentIteration = GetParentIterationInTree(FertiPlotIterationRequest.StaticName, iteration);

                if (parentIteration != null)
                {
                    // PARC_FUM_PARC_CULT_IDT becomes the data-context id, while PARC_FUM_IDT and
                    // PARC_FUM_SUPPORTID feed the cycle. Each cast requires a non-null Guid in its
                    // column.
                    idForDataContext = (Guid)parentIteration.CurrentDataRecord["PARC_FUM_PARC_CULT_IDT"];
                    Guid? supportId = null;
                    Guid? fertiPlotId = null;

                    fertiPlotId = (Guid)parentIteration.CurrentDataRecord["PARC_FUM_IDT"];
                    supportId = (Guid)parentIteration.CurrentDataRecord["PARC_FUM_SUPPORTID"];
                    
                    InitCycleFromFertiPlotId(fertiPlotId.Value, supportId.Value);
                }
        }
        

        /// <summary>
        /// Returns the number of action ids read. A query that finds nothing or fails before any
        /// row is read returns 0 and leaves CycleIds as it was. SelectedIds is cleared in every
        /// case.
        /// </summary>
        public int InitCycleFromFertiPlotId(Guid fertiPlotId, Guid supportId)
        {
            SupportId = supportId;
            FertiPlotId = fertiPlotId;

            SelectedIds = null;
            var idList = new List<Guid>();
            
                try
                {
                    // Actions are reached through ActionSupport, then the plot on the same
                    // support, then the ferti plot on that plot, all within the caller's domain.
                    // The condition on PV.FertiPlot.Id removes rows where the outer joins matched
                    // nothing. DISTINCT keeps one id when the joins produce the same action more
                    // than once.
                    var command = Connect.CreateSqlCommand(
                                        @"SELECT DISTINCT
                                                PV.Action.Id                    AS PARC_FUM_INTERV_IDINTERV
                                        FROM         
                                                PV.Action
                                                INNER JOIN PV.ActionSupport  ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
                                                LEFT OUTER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
                                                LEFT OUTER JOIN PV.FertiPlot  ON (PV.FertiPlot.DomainId = PV.Plot.DomainId AND PV.FertiPlot.PlotId = PV.Plot.Id)
                                        WHERE
                                                PV.Action.DomainId = @DomainId
                                                AND
                                                PV.FertiPlot.Id = @FertiPlotId ;");
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Only DomainId and FertiPlotId are bound. The support id is stored, but it
                    // takes no part in the query.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));

                    using (SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                    {
                        while (reader.Read())
                        {
                            idList.Add(SqlQueryService.GetGuidFromDataReader(reader, "PARC_FUM_INTERV_IDINTERV"));
                        }
                        reader.Close();
                    }
                }
                catch (Exception ex)
                {
                    // A failure is reported through IterationExceptionHandler. The ids read before
                    // the failure, if any, still become the cycle.
                    new IterationExceptionHandler().Analyze(ex, this, null);
                }
            

            if (idList.Count > 0)
            {
                CycleIds = idList;
            }

            return idList.Count;
        }
    }
}
