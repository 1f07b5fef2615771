/*
 * Supplies the cadastral plots linked to one plot as a report iteration. When a plot iteration is
 * an ancestor, InitCycleWithParameters reads its PARC_IDT value, and InitCycleFromPlotId queries
 * PV.Plot_CadastralPlot for the linked cadastral plot ids and keeps them as the cycle.
 * NeedIterationData answers the engine's later data request. It prefers SelectedIds over CycleIds,
 * puts them with PlotId into a PlotCadastralPlotFilter, and sets the loaded rows as the
 * iteration's data source. Requests for any other iteration name are handed to NeedOtherIteration.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Microsoft.Data.SqlClient;
using System.Data;


namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    ///     Classe permettant de rapatrier les parcelles cadastrales d'une parcelle
    /// </summary>
    public class PlotCadastralPlotIterationRequest : IterationRequestBase
    {

        /// <summary>
        /// Backing field for PlotId. It keeps its last value when InitCycleFromPlotId receives null
        /// or Guid.Empty, so NeedIterationData then filters on the previous plot.
        /// </summary>
        private Guid _plotId;
        public Guid PlotId
        {
            get { return _plotId; }
            set { _plotId = value; }
        }
        /// <summary>
        ///     Obtient le nom présent dans le schéma
        /// </summary>
        public static string StaticName => "Parcelle_parcelles_cadastrales";

        /// <summary>
        ///     Obtient le nom présent dans le schéma
        /// </summary>
        public override string Name => StaticName;

        /// <summary>
        ///     Mise à jour du cycle à partir du bloc parent
        /// </summary>
        /// <param name="iteration">L'iteration de référence</param>
        /// <param name="idForDataContext">Identifiant de l'iteration parente</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // Only an ancestor of the plot kind is looked for. Without one, idForDataContext stays
            // null and the current cycle is not touched.
            var parentIteration = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);
            if (parentIteration != null)
            {
                // PARC_IDT of the parent's current record is the plot id. It is returned to the
                // caller as the data context and also drives the cadastral plot query.
                idForDataContext = (Guid?)parentIteration.CurrentDataRecord["PARC_IDT"];
                InitCycleFromPlotId(idForDataContext);
            }
        }

        public int InitCycleFromPlotId(Guid? plotId)
        {
            // Clearing SelectedIds makes NeedIterationData fall back to the CycleIds computed
            // here.
            SelectedIds = null;
            var cycleIds = new List<Guid>();

            if(plotId != null && plotId != Guid.Empty)
                this.PlotId = (Guid)plotId;
            try
            {
                var dbManager = Connect;
                var selectStatement = @"SELECT
                                        PV.Plot_CadastralPlot.CadastralPlotId AS CadastralPlotId
                                    FROM
                                        PV.Plot_CadastralPlot
                                    WHERE
                                        PV.Plot_CadastralPlot.PlotId = @PlotId
                                        AND
                                        PV.Plot_CadastralPlot.DomainId = @DomainId ";

                var command = dbManager.CreateSqlCommand(selectStatement);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PlotId", plotId));

                using (var dataReader = command.ExecuteReader(CommandBehavior.Default))
                {
                    // Each row adds one cadastral plot id, in whatever order the server returns
                    // them, since the query has no ORDER BY.
                    while (dataReader.Read())
                        cycleIds.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "CadastralPlotId"));

                    dataReader.Close();
                }
            }
            catch (Exception dbException)
            {
                // Connection or query errors go to the iteration exception handler instead of
                // propagating, and the method carries on with the ids read so far.
                var iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(dbException, this);
            }

            if (cycleIds.Count > 0)
                CycleIds = cycleIds;

            // The result is the number of ids read: 0 when none matched or when the query failed
            // before the first row.
            return cycleIds.Count;
        }

        /// <summary>
        ///     Méthode déclenchée sur l'évènement d'Isaprint indiquant que l'itération courante a besoin d'être resolue
        /// </summary>
        /// <param name="sender">L'objet qui a declenché l'evènement</param>
        /// <param name="e">Les propriétés de l'évènement</param>
        /// <returns>Vrai, si c'est lancé avec succès</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // The try/catch is the whole body of this if, so the else below belongs to it and only
            // a request for this iteration's name is served here.
            if (e.Iteration.Name == this.Name)
                //Lancement des traitements
                try
                {
                    var outBusinessResult = new BusinessResult();
                    List<SortedColumn> sortedColumns = null;

                    var cycleIds = new List<Guid>();

                    // Ids chosen by the user win over the cycle. When both are null or empty, an
                    // empty list goes to the filter.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                        cycleIds = SelectedIds;
                    else if (CycleIds != null && CycleIds.Count > 0)
                        cycleIds = CycleIds;

                    var INPlotCadastralPlotFilter = new PlotCadastralPlotFilter();
                    INPlotCadastralPlotFilter.CurrentPlotId = PlotId;
                    INPlotCadastralPlotFilter.CadastralPlotIds = cycleIds;

                    var dataAccessDalService = new DataAccessDalService();

                    // No extra sorted columns are given, so GetOrderBy works from the iteration's
                    // sort descriptions with a null column list.
                    e.DataSource = dataAccessDalService.LoadPlotCadastralPlot(INPlotCadastralPlotFilter, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, outBusinessResult);
                }
                catch (Exception dbException)
                {
                    var iterationExceptionHandler = new IterationExceptionHandler();
                    iterationExceptionHandler.Analyze(dbException, this);
                }
            else
                NeedOtherIteration(Name, sender, e);

            // True is returned on every path, including after a caught error or a delegated
            // request.
            return true;
        }
    }
}
