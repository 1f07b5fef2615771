/*
 * Supplies the print engine with records for the iteration named "Parcelle_inter_prec".
 * InitCycleWithParameters takes the plot id from a parent plot iteration. InitCycleFromPlotId uses
 * it to query the plots sharing that plot's main plot and having the kind given by
 * @PrevUndersownPlotKindId. Those ids go into CycleIds, and NeedIterationData loads them, or
 * SelectedIds when set, through DataAccessDalService.LoadPreviousUndersownPlot.
 */
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System;
using System.Collections.Generic;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Classe implémentant IterationRequest pour l'itération répétitive : PreviousUndersownPlot
    /// </summary>
    public class PreviousUndersownPlotIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// Nom de l'itération associé à cette request
        /// </summary>
        public override string Name
        {
            get
            {
                return StaticName;
            }
        }

        /// <summary>
        /// Nom de l'itération associé à cette request (statique)
        /// </summary>
        public static string StaticName
        {
            get
            {
                return "Parcelle_inter_prec";
            }
        }

        /// <summary>
        /// Callback appelée par le moteur d'impression pour jouer la requête SQL sur la base de données
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only a request for this iteration's name is served here; any other name is forwarded
            // in the else branch.
            if (e.Iteration.Name == Name)
            {
                try
                {
                    PreviousUndersownPlotPrintingFilter Filter;

                    BusinessResult BusinessResult = new BusinessResult();

                    // Never assigned in this method, so GetOrderBy receives null for the sorted
                    // columns and has only the iteration's sort descriptions to work from.
                    List<SortedColumn> SortedColumns = null;
                    List<Guid> Ids = new List<Guid>();

                    // A non-empty selection takes priority over the cycle; with both empty the
                    // filter gets an empty id list.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        Ids = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        Ids = CycleIds;
                    }

                    Filter = new PreviousUndersownPlotPrintingFilter()
                    {
                        PlotIds = Ids,
                    };

                    // Unlike the farm request, the load is called on the type itself, and the
                    // filter carries only plot ids, with no field list.
                    e.DataSource = DataAccessDalService.LoadPreviousUndersownPlot(Filter, GetOrderBy(e.Iteration.SortDescriptions, SortedColumns, this), null, BusinessResult);
                }
                catch (Exception Ex)
                {
                    IterationExceptionHandler ExceptionHandler = new IterationExceptionHandler();
                    // An exception leaves e.DataSource unassigned by this method and is handed to
                    // the shared handler.
                    ExceptionHandler.Analyze(Ex, this, null);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }

            // True is returned whichever branch ran.
            return true;
        }

        /// <summary>
        /// Callback appelée par le moteur d'impression pour initialiser l'itération publique en utilisant les paramètres fournis en soucription
        /// </summary>
        /// <param name="iteration">Itération</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // Without a parent plot iteration no id is read and idForDataContext stays null.
            Iteration PlotIteration = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);
            if (PlotIteration != null)
            {
                idForDataContext = (Guid)PlotIteration.CurrentDataRecord["PARC_IDT"];
                // The record value is unboxed to Guid and also returned as the data context id.
                InitCycleFromPlotId(idForDataContext.Value);
            }
        }

        /// <summary>
        /// Initialise le cycle d'itération de manière spécifique:
        /// <para>Quand on trie sur la parcelle (contexte de la liste des parcelles) on veut les parcelles précédentes (des parcelles principales)</para>
        /// </summary>
        /// <param name="plotId">idt de la parcelle</param>
        /// <returns>Nombre éléments du cycle</returns>
        public int InitCycleFromPlotId(Guid plotId)
        {
            // Clearing the selection lets NeedIterationData use the CycleIds filled below.
            SelectedIds = null;

            List<Guid> myIds = new List<Guid>();
            Connect connect = Connect;
            try
            {

               // The given plot must have one of the two kinds bound below; its MainPlotId leads
               // to the main plot, and the left outer join keeps that row even when no plot of the
               // bound kind hangs off the main plot, leaving Id null then.
               string sql = 
                                    @" SELECT PrevUndersownPlot.Id
                                        FROM PV.Plot
                                        INNER JOIN PV.Plot AS MainPlot  ON (MainPlot.DomainId = PV.Plot.DomainId AND MainPlot.Id = PV.Plot.MainPlotId)
                                        LEFT OUTER JOIN PV.Plot AS PrevUndersownPlot  ON (PrevUndersownPlot.DomainId = PV.Plot.DomainId 
                                                                                            AND PrevUndersownPlot.MainPlotId = MainPlot.Id 
                                                                                            AND PrevUndersownPlot.PVPlotKindId = @PrevUndersownPlotKindId)
                                        WHERE PV.Plot.DomainId = @DomainId
                                        AND PV.Plot.Id = @PlotId
                                        AND (PV.Plot.PVPlotKindId = @MainPlotKindId OR PV.Plot.PVPlotKindId = @SecondaryPlotKindId) ";

                SqlCommand command = connect.CreateSqlCommand(sql);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                // The three integer kinds are bound here as parameters and are not built into the
                // SQL text.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@PrevUndersownPlotKindId", 4));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@MainPlotKindId", 1));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@SecondaryPlotKindId", 2));

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // One entry per returned row; several matching plots on the same main plot
                        // all enter the cycle.
                        myIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                    }
                }
            }
            catch (Exception Ex)
            {
                IterationExceptionHandler ExceptionHandler = new IterationExceptionHandler();
                ExceptionHandler.Analyze(Ex, this, null);
            }

            // When the query returns no rows or fails, the previous CycleIds are kept.
            if (myIds.Count > 0)
            {
                CycleIds = myIds;
            }
            // Returns the row count read, which is 0 after a handled exception.
            return myIds.Count;
        }




     }
}
