/*
 * Supplies the rows of the "Parcelle_inter_suiv" report iteration, which lists the next-undersown
 * plots attached to the same main plot as a given plot. InitCycleWithParameters reads the current
 * plot id from the enclosing plot iteration and passes it to InitCycleFromPlotId. That method runs
 * a SQL query, gathers the matching plot ids and stores them in CycleIds. When the report engine
 * later asks for data, NeedIterationData builds a filter from SelectedIds or, failing that,
 * CycleIds, and loads the rows through the data access service. Requests for any other iteration
 * are passed on to NeedOtherIteration.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using Lanlavik.Data.FormatState;
using System.Data.Common;
using Lanlavik.Reporting.Data.Behaviors.Request;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Iteration des parcelles d'intersemis suivantes d'une parcelle
    /// </summary>
    public class NextUndersownPlotIterationRequest : IterationRequestBase
    {
        #region IterationRequestBase implementation

        /// <summary>
        /// Le nom de l'Iteration
        /// </summary>
        public override string Name => StaticName;

        /// <summary>
        /// Le nom statique de l'Iteration
        /// </summary>
        public static string StaticName => "Parcelle_inter_suiv";

        /// <summary>
        /// Méthode de mise à jour de l'itération
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only the iteration whose name equals StaticName is served here; any other name is
            // forwarded in the else branch.
            if(e.Iteration.Name == Name)
            {
                try
                {
                    NextUndersownPlotPrintingFilter filter;

                    BusinessResult result = new BusinessResult();

                    List<SortedColumn> columns = null;

                    List<Guid> ids = new List<Guid>();

                    _ = this.IterationParameters;

                    //Identifiants de la parcelle
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                    {
                       // Ids picked by the user take priority over the ids computed by
                       // InitCycleFromPlotId.
                       ids = this.SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        ids = this.CycleIds;
                    }

                    // If neither SelectedIds nor CycleIds holds any id, the filter gets an empty
                    // list rather than null.
                    filter = new NextUndersownPlotPrintingFilter()
                    {
                        PlotIds = ids,
                    };

                    // The sort order comes from the iteration's sort descriptions; the column list
                    // passed to GetOrderBy is null.
                    e.DataSource = DataAccessDalService.LoadNextUndersownPlot(filter, GetOrderBy(e.Iteration.SortDescriptions, columns, this), null, result);

                }
                catch (Exception exc)
                {
                    // The exception is handed to the handler and not rethrown, so the method still
                    // returns true and e.DataSource may be left unset.
                    new IterationExceptionHandler().Analyze(exc, this);
                }
            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }
   
        /// <summary>
        /// Init Cycle With Parameters
        /// </summary>
        public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            // This stays null when no enclosing plot iteration exists, and the cycle is then left
            // as it was.
            idForDataContext = null;            

            Reporting.Data.ReportDescription.Iteration plotIteration = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);

            if (plotIteration != null)
            {
                // The explicit unboxing cast throws if PARC_IDT holds DBNull in the parent's
                // current record.
                idForDataContext = (Guid)plotIteration.CurrentDataRecord["PARC_IDT"];
                this.InitCycleFromPlotId(idForDataContext.Value);

            }
        }

        #endregion

        /// <summary>
        /// Initialisation de la collection des identifiants de la table PV_PARCELLES a partir de l'identifiant de parcelle en parametre.
        /// </summary>
        /// <param name="plotId"> L'identifiant de la parcelle</param>
        /// <returns>Le nombre d'identifiants chargés</returns>
        public int InitCycleFromPlotId(Guid plotId)
        {

            // Clearing SelectedIds makes NeedIterationData fall back to the CycleIds computed
            // below.
            SelectedIds = null;

            List<Guid> ids = new List<Guid>();

            Lanlavik.Progiciel.Data.Connect cnn = this.Connect;


            try
            {
                // The source plot must be a main or undersown plot whose MainPlotId points to a
                // plot in the same domain. Next-undersown plots that share that main plot are then
                // joined. Because the join is a left outer join, a source plot with no such
                // sibling still returns one row whose Id is NULL.
                const string plotQueryText = @" SELECT NextUndersownPlot.Id
                                        FROM PV.Plot
                                        INNER JOIN PV.Plot AS MainPlot  ON (MainPlot.DomainId = PV.Plot.DomainId AND MainPlot.Id = PV.Plot.MainPlotId)
                                        LEFT OUTER JOIN PV.Plot AS NextUndersownPlot  ON (NextUndersownPlot.DomainId = PV.Plot.DomainId 
                                                                                            AND NextUndersownPlot.MainPlotId = MainPlot.Id 
                                                                                            AND NextUndersownPlot.PVPlotKindId = @NextUndersownPlotKindId)
                                        WHERE PV.Plot.DomainId = @DomainId
                                        AND PV.Plot.Id = @PlotId
                                        AND (PV.Plot.PVPlotKindId = @MainPlotKindId OR PV.Plot.PVPlotKindId = @SecondaryPlotKindId) ";

                SqlCommand sqlCmd = cnn.CreateSqlCommand(plotQueryText);

                sqlCmd.Parameters.Clear();

                //chargement de la liste des Parcelle du cycle
                sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                // Plot kinds are passed as the integer values of the PVPlotKind enum.
                sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NextUndersownPlotKindId", (int)Common.PVPlotKind.NextUndersownPlot));
                sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@MainPlotKindId", (int)Common.PVPlotKind.MainPlot));
                sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SecondaryPlotKindId", (int)Common.PVPlotKind.Undersownplot));

                using (SqlDataReader reader = sqlCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                    }
                }

            }
            catch (Exception exc)
            {
                // Errors are handed to the handler; ids keeps whatever rows were read before the
                // failure.
                new IterationExceptionHandler().Analyze(exc, this);

            }

            // With zero ids, the previous CycleIds are kept rather than cleared.
            if (ids.Count > 0)
            {
                this.CycleIds = ids;
            }

            return ids.Count;
        }
    }
}
