/*
 * Supplies the print engine with cadastral plot rows for the iteration named Parcelle_cadastrale.
 * InitCycleWithParameters runs first. It looks for a farm, plot or plot calculated properties
 * iteration around the current one and calls InitCycleFromFarmId or InitCycleFromPlotId. Each of
 * these runs a domain-scoped SQL query that fills CycleIds with cadastral plot ids.
 * NeedIterationData later turns SelectedIds, or failing that CycleIds, into a
 * CadastralPlotPrintingFilter and loads the rows through DataAccessDalService, ordered through
 * GetOrderBy. SelectedIds and CycleIds are the state the two phases share. Requests for any other
 * iteration name go to NeedOtherIteration.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System.Collections.Generic;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Microsoft.Data.SqlClient;
using System.Data;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Iteration = Lanlavik.Reporting.Data.ReportDescription.Iteration;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// Requête pour l'impression : parcelle cadastrale
    /// </summary>
    public class CadastralPlotIterationRequest : IterationRequestBase
    {
        #region Nom de l'itération
        /// <summary>
        /// Nom de l'itération courante
        /// </summary>
        public override string Name
        {
            get
            {
                return StaticName;
            }
        }
        #endregion

        #region Nom statique de l'itération
        /// <summary>
        /// Nom de l'itération courante
        /// </summary>
        public static string StaticName
        {
            get
            {
                return "Parcelle_cadastrale";
            }
        }
        #endregion

        #region Autres events des itérations
        /// <summary>
        /// Defini ce qu'il faut faire par rapport au ParentIteration Update
        /// </summary>
        /// <param name="sender">Objet déclencheur</param>
        /// <param name="e">Arguments de l'événement</param>
        /// <returns>Vrai si la requête à bien fonctionner</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only the iteration whose name equals StaticName is served here; every other name is
            // handed to NeedOtherIteration in the else branch.
            if (e.Iteration.Name == Name)
            {
                // Exceptions from reading parameters or loading go to IterationExceptionHandler
                // instead of leaving this method, and e.DataSource is then not assigned by this
                // call.
                try
                {
                    CadastralPlotPrintingFilter filter;

                    var bizRes = new BusinessResult();

                    // the sorted columns
                    List<SortedColumn> sortedColumns = null;

                    // Stays empty when neither SelectedIds nor CycleIds has entries, so the filter
                    // then receives an empty id list.
                    var listCadastralPlotIds = new List<Guid>();

                    // Récupération des paramètres de l'itération
                    if (IterationParameters != null)
                    {
                        // Without iteration parameters sortedColumns stays null, and GetOrderBy
                        // gets only the iteration's SortDescriptions.
                        sortedColumns = (IterationParameters as CadastralPlotIterationParameters).SortedColumns;
                    }

                    // On charge les ids sélectionnées seulement ou toutes celles du cycle
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        // A non-empty selection takes precedence over the cycle; the list
                        // reference itself is handed on, not a copy.
                        listCadastralPlotIds = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        listCadastralPlotIds = CycleIds;
                    }

                    // Créer le filter de l'impression
                    filter = new CadastralPlotPrintingFilter { CadastralPlotIds = listCadastralPlotIds };

                    // The result of the loader becomes the iteration's data source; bizRes is
                    // created fresh for this call and not read afterwards here.
                    e.DataSource = new DataAccessDalService().LoadCadastralPlot(filter, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, bizRes);
                }
                catch (Exception exception)
                {
                    new IterationExceptionHandler().Analyze(exception, this, null);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }

            // True is returned in every path: after loading, after a caught exception, and when
            // the name belonged to another iteration.
            return true;
        }
        #endregion

        /// <summary>
        /// Initialiser le cycle à partir des paramètres
        /// </summary>
        /// <param name="iteration">Iteration</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // Stays null when none of the three ancestor iterations is found, and in that case no
            // cycle query runs.
            idForDataContext = null;
            Iteration parentIterationInExploitation;
            Iteration parentIterationInPlot;
            Iteration parentIterationInPlotCalculatedProperties;

            // All three lookups run before any branch, and the if chain below gives the farm
            // priority over the plot, and the plot over plot calculated properties, when several
            // are present.
            parentIterationInExploitation = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            parentIterationInPlot = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);
            parentIterationInPlotCalculatedProperties = GetParentIterationInTree(PlotCalculatedPropertiesIterationRequest.StaticName, iteration);

            if (parentIterationInExploitation != null)
            {
                // The unboxing cast needs a Guid in EXPLOIT_IDT; a DBNull or any other type
                // throws, and this method has no catch for it.
                idForDataContext = (Guid)parentIterationInExploitation.CurrentDataRecord["EXPLOIT_IDT"];

                InitCycleFromFarmId(idForDataContext);
            }
            else if (parentIterationInPlot != null)
            {
                idForDataContext = (Guid)parentIterationInPlot.CurrentDataRecord["PARC_IDT"];

                InitCycleFromPlotId(idForDataContext);
            }
            else if (parentIterationInPlotCalculatedProperties != null)
            {
                // In this branch the plot iteration is found with GetIterationInTree rather than
                // as a parent, and CurrentDataRecord is read from it without a null check, so it
                // must exist.
                parentIterationInPlot = GetIterationInTree(PlotIterationRequest.StaticName, iteration);
                idForDataContext = (Guid)parentIterationInPlot.CurrentDataRecord["PARC_IDT"];

                InitCycleFromPlotId(idForDataContext);
            }
        }

        /// <summary>
        /// Initialiser le cycle à partir du farmId
        /// </summary>
        /// <param name="farmId">FarmId</param>
        /// <returns>Le nombre d'éléments dans l'itération</returns>
        public int InitCycleFromFarmId(Guid? farmId)
        {
            // Clearing SelectedIds makes NeedIterationData fall back to the CycleIds built here.
            SelectedIds = null;
            var list = new List<Guid>();
            try
            {
                // Selects the ids of the cadastral plots whose FarmId matches, limited to the
                // current domain through @DomainId.
                var command = this.Connect.CreateSqlCommand(@"SELECT
                                        PV.CadastralPlot.Id AS CadastralPlotId
                                    FROM
                                        PV.CadastralPlot
                                    WHERE
                                        PV.CadastralPlot.FarmId = @FarmId
                                        AND
                                        PV.CadastralPlot.DomainId = @DomainId ");
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));

                using (SqlDataReader dataReader = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (dataReader.Read())
                    {
                        list.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "CadastralPlotId"));
                    }

                    dataReader.Close();
                }
            }
            catch (Exception e)
            {
                new IterationExceptionHandler().Analyze(e, this, null);
            }

            // CycleIds is replaced only when rows were read, so after zero rows or a caught
            // exception the previous CycleIds stays while 0 is returned. A farm with three
            // cadastral plots gives CycleIds of three ids and a return of 3.
            if (list.Count > 0)
            {
                CycleIds = list;
            }

            //Retourner le nombre d'itération
            return list.Count;
        }


        /// <summary>
        /// Initialiser le cycle à partir du plotId
        /// </summary>
        /// <param name="plotId">PlotId</param>
        /// <returns>Le nombre d'éléments dans l'itération</returns>
        public int InitCycleFromPlotId(Guid? plotId)
        {
            SelectedIds = null;

            var list = new List<Guid>();

            try
            {
                // Reads cadastral plot ids through the Plot_CadastralPlot link table, so a plot
                // linked to two cadastral plots yields two ids.
                var command = this.Connect.CreateSqlCommand(@"SELECT
                                        PV.Plot_CadastralPlot.CadastralPlotId AS CadastralPlotId
                                    FROM
                                        PV.Plot_CadastralPlot
                                    WHERE
                                        PV.Plot_CadastralPlot.PlotId = @PlotId
                                        AND
                                        PV.Plot_CadastralPlot.DomainId = @DomainId ");
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PlotId", plotId));

                // The using block disposes the reader when the loop ends or throws.
                using (SqlDataReader dataReader = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (dataReader.Read())
                    {
                        list.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "CadastralPlotId"));
                    }
                }
            }
            catch (Exception e)
            {
                new IterationExceptionHandler().Analyze(e, this, null);
            }

            // As in the farm variant, an empty or failed read keeps the previous CycleIds.
            if (list.Count > 0)
            {
                CycleIds = list;
            }

            //Retourner le nombre d'itération
            return list.Count;
        }
    }
}
