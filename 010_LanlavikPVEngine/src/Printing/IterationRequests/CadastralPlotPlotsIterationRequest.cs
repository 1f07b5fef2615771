/*
 * Supplies the print engine with the plots linked to one cadastral plot through
 * Plot_CadastralPlot, for the iteration named Parcelle_cadastrale_parcelles_culturales.
 * InitCycleWithParameters reads the IDT of the enclosing cadastral plot iteration. It then calls
 * InitCycleFromCadastralPlotId, which stores that id in CadastralPlotId and fills CycleIds with
 * the linked plot ids. NeedIterationData builds a CadastralPlotPlotsFilter from CadastralPlotId
 * and the selected or cycle plot ids, then loads the rows. CadastralPlotId, SelectedIds and
 * CycleIds carry state between the calls, so the cycle has to be set up before data is requested.
 */
using Lanlavik.Data;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Data.FormatState;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// Requête pour l'impression : parcelle cadastrale - terrains
    /// </summary>
    public class CadastralPlotPlotsIterationRequest : IterationRequestBase
    {
        #region Private Fields
        /// <summary>
        /// Guid.Empty until set. In this class it is written only by InitCycleFromCadastralPlotId
        /// and read when the filter is built.
        /// </summary>
        private Guid _cadastralPlotId;
        #endregion

        #region Public Properties
        /// <summary>
        /// Identifiant de la parcelle cadastrale
        /// </summary>
        public Guid CadastralPlotId
        {
            get { return _cadastralPlotId; }
            set { _cadastralPlotId = value; }
        }
        #endregion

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
                return "Parcelle_cadastrale_parcelles_culturales";
            }
        }
        #endregion


        #region Méthodes virtuelles
        /// <summary>
        /// Initialiser le cycle à partir des paramètres
        /// </summary>
        /// <param name="iteration">Iteration</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Iteration parentIterationInCadastralPlot;

            // Only a CadastralPlotIterationRequest ancestor is considered; without one
            // idForDataContext stays null and no cycle is built.
            parentIterationInCadastralPlot = GetParentIterationInTree(CadastralPlotIterationRequest.StaticName, iteration);

            if (parentIterationInCadastralPlot != null)
            {
                // The parent record's IDT column must hold a Guid for this unboxing cast to
                // succeed.
                idForDataContext = (Guid)parentIterationInCadastralPlot.CurrentDataRecord["IDT"];

                InitCycleFromCadastralPlotId(idForDataContext);
            }
        }

        /// <summary>
        /// Initialiser le cycle à partir du cadastralPlotId
        /// </summary>
        /// <param name="cadastralPlotId">CadastralPlotId</param>
        /// <returns>Le nombre d'éléments dans l'itération</returns>
        public int InitCycleFromCadastralPlotId(Guid? cadastralPlotId)
        {
            // Cleared so that NeedIterationData uses the CycleIds built below.
            this.SelectedIds = null;

            var list = new List<Guid>();
            // A null or empty id leaves CadastralPlotId at its earlier value, yet the query below
            // still runs with the given id as its parameter.
            if (cadastralPlotId != null && cadastralPlotId != Guid.Empty)
            {
                this.CadastralPlotId = cadastralPlotId.Value;
            }

            try
            {
                // Lists the plots linked to the cadastral plot within the current domain; each
                // link row yields one plot id.
                var command = this.Connect.CreateSqlCommand(@"SELECT
                                        PV.Plot_CadastralPlot.PlotId as PlotId
                                    FROM
                                        PV.Plot_CadastralPlot
                                    WHERE
                                        PV.Plot_CadastralPlot.CadastralPlotId = @CadastralPlotId
                                        AND
                                        PV.Plot_CadastralPlot.DomainId = @DomainId ");
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CadastralPlotId", cadastralPlotId));

                using (SqlDataReader dataReader = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (dataReader.Read())
                    {
                        list.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "PlotId"));
                    }


                    dataReader.Close();
                }
            }
            catch (Exception e)
            {
                new IterationExceptionHandler().Analyze(e, this, null);
            }

            // An empty result or a caught exception keeps the previous CycleIds. The return is the
            // number of ids read, for example 2 for a cadastral plot linked to two plots.
            if (list.Count > 0)
            {
                this.CycleIds = list;
            }

            //Retourner le nombre d'itération
            return list.Count;
        }

        /// <summary>
        /// Defini ce qu'il faut faire par rapport au ParentIteration Update
        /// </summary>
        /// <param name="sender">Objet déclencheur</param>
        /// <param name="e">Arguments de l'événement</param>
        /// <returns>Vrai si la requête à bien fonctionner</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    CadastralPlotPlotsFilter filter;

                    var bizRes = new BusinessResult();

                    // the sorted columns
                    List<SortedColumn> sortedColumns = null;

                    // Holds the plot ids for the filter: SelectedIds if non-empty, else CycleIds
                    // if non-empty, else this empty list.
                    var listCadastralPlotIds = new List<Guid>();

                    // On charge les ids sélectionnées seulement ou toutes celles du cycle
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        listCadastralPlotIds = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        listCadastralPlotIds = CycleIds;
                    }

                    // Créer le filter de l'impression
                    filter = new CadastralPlotPlotsFilter
                    {
                        CurrentCadastralPlotId = CadastralPlotId,
                        PlotIds = listCadastralPlotIds
                    };

                    // The filter pairs the current cadastral plot id with the plot ids.
                    // sortedColumns is never assigned in this method, so GetOrderBy works from the
                    // iteration's SortDescriptions alone.
                    e.DataSource = new DataAccessDalService().LoadCadastralPlotPlots(filter, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, bizRes);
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

            // Returns true in every path, including after a caught exception.
            return true;
        }
        #endregion
    }
}
