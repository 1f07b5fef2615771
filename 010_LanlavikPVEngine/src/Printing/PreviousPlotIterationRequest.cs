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
    /// Classe implémentant IterationRequest pour l'itération répétitive : PreviousPlot
    /// </summary>
    public class PreviousPlotIterationRequest : IterationRequestBase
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
                return "Parcelle_precedente";
            }
        }

        /// <summary>
        /// Callback appelée par le moteur d'impression pour initialiser l'itération publique en utilisant les paramètres fournis en soucription
        /// </summary>
        /// <param name="iteration">Itération</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // A direct plot parent is tried first, then a plot found anywhere in the tree when a
            // calculated-properties iteration is above this one.
            Iteration PlotIteration = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);
            if (PlotIteration != null)
            {
                idForDataContext = (Guid)PlotIteration.CurrentDataRecord["PARC_IDT"];
                InitCycleFromPlotId(idForDataContext.Value);
            }
            else if(IterationRequestBase.GetParentIterationInTree(PlotCalculatedPropertiesIterationRequest.StaticName, iteration) != null)
            {
                // This assumes a plot iteration exists in the tree, since its record is read just
                // below.
                PlotIteration = GetIterationInTree(PlotIterationRequest.StaticName, iteration);
                
                idForDataContext = (Guid)PlotIteration.CurrentDataRecord["PARC_IDT"];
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
            SelectedIds = null;

            List<Guid> myIds = new List<Guid>();

            try
            {
                Connect connect = Connect;
                // This query has no DomainId filter, unlike the other cycle queries, and at most
                // one row is expected for a plot id.
                string sql = 
                                    @"SELECT
                                        PV.Plot.PreviousPlotId                                                                             
                                    FROM
                                        PV.Plot ";

                sql += " WHERE (PV.Plot.Id = @PlotId)";

                SqlCommand command = connect.CreateSqlCommand(sql);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId",plotId));

                using (SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        // A plot without a previous plot still gives one row here, with a NULL
                        // PreviousPlotId.
                        myIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "PreviousPlotId"));
                    }
                }
            }
            catch (Exception Ex)
            {
                IterationExceptionHandler ExceptionHandler = new IterationExceptionHandler();
                ExceptionHandler.Analyze(Ex, this, null);
            }

            // With no rows, CycleIds keeps its previous value instead of becoming empty.
            if (myIds.Count > 0)
            {
                CycleIds = myIds;
            }
            return myIds.Count;
        }

    }
}
