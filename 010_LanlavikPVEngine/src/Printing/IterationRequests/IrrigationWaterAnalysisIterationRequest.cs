using System;
using System.Collections.Generic;
using System.Data;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Common.DalTools;

using Microsoft.Data.SqlClient;


namespace Lanlavik.PV.Engine.Printing.IterationRequests
{

    /// <summary>
    /// Iteration - Résultats d'analyse d'eau d'irrigation.
    /// </summary>
    public class IrrigationWaterAnalysisIterationRequest : IterationRequestBase
    {

        /// <summary>
        /// Name
        /// </summary>
        public override string Name { get { return StaticName; } }


        /// <summary>
        /// StaticName
        /// </summary>
        public static string StaticName { get { return "Analyse_eau_irrigation"; } }



        /// <summary>
        /// Méthode appelée au début d'un cycle. Initialise le cycle à partir des parametres de l'itération comme la date de début,
        /// la campagne, ...
        /// </summary>
        /// <param name="iteration">Itération analyse d'eau d'irrigation</param>
        /// <param name="idForDataContext">IDT d'une itération en lecture seule</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // Stays null when none of the farm group, farm or plot parents is found, and then
            // CycleIds is not set here.
            idForDataContext = null;

            // Initialisation du cycle de l'itération Analyse_eau_irrigation. 
            Iteration parentFarmGroup = GetParentIterationInTree(FarmGroupIterationRequest.StaticName, iteration);
            if (parentFarmGroup != null)
            {
                idForDataContext = (Guid)parentFarmGroup.CurrentDataRecord["IDT"];

                this.InitCycleFromFarmGroupId(idForDataContext);
                return;
            }

            Iteration parentFarm = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (parentFarm != null)
            {
                idForDataContext = (Guid)parentFarm.CurrentDataRecord["EXPLOIT_IDT"];

                this.InitCycleFromFarmId(idForDataContext);
                return;
            }

            Iteration parentPlot = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);
            if (parentPlot != null)
            {
                idForDataContext = (Guid)parentPlot.CurrentDataRecord["PARC_IDT"];

                // The id is rewrapped as a nullable for the plot overload; the value is the
                // PARC_IDT Guid read just above.
                this.InitCycleFromPlotId(new Guid?(idForDataContext.Value));
            }
        }

        /// <summary>
        /// Initialise l'id de cycle, à partir des identifiants de la sélection de l'emplacement de l'eau d'irrigation.
        /// </summary>
        /// <param name="farmGroupId">farmGroupId</param>
        /// <returns>NbRows</returns>
        public int InitCycleFromFarmGroupId(Guid? farmGroupId)
        {
            // La sélection d'opérations sur la carte résultante n'est plus supportée
            SelectedIds = null;

            List<Guid> ids = new List<Guid>();

            Connect connectProvider = this.Connect;
            try
            {
                // Every analysis of the current domain is selected; the farm-group filter is
                // appended only when an id is given.
                string cmdText = @"SELECT
                                            PV.IrrigationWaterAnalysis.Id  AS IRRIGATIONWATERANALYSIS_ID
                                       FROM
                                            PV.IrrigationWaterAnalysis
                                       WHERE
                                            PV.IrrigationWaterAnalysis.DomainId = @DomainId ";

                // Construction de la requête en fonction des paramètres en entrée
                if (farmGroupId.HasValue && farmGroupId != Guid.Empty)
                {
                    cmdText += " AND PV.IrrigationWaterAnalysis.FarmGroupId = @FarmGroupId ";
                }

                SqlCommand cmd = connectProvider.CreateSqlCommand(cmdText);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The parameter is added even when the query text does not reference it, which SQL
                // Server accepts.
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", farmGroupId));


                using (SqlDataReader resultSetReader = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    while (resultSetReader.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(resultSetReader, "IRRIGATIONWATERANALYSIS_ID"));

                    }
                    resultSetReader.Close();
                }
            }
            catch (Exception e)
            {
                IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(e, this, null);
            }

            // A query that fails or returns no rows keeps the previous CycleIds; the return value
            // still reports zero.
            if (ids.Count > 0)
            {
                CycleIds = ids;
            }

            return ids.Count;
        }

        /// <summary>
        /// Initialise l'id de cycle, à partir des identifiants de la sélection de l'exploitation.
        /// </summary>
        /// <param name="farmId">farmId</param>
        /// <returns>NbRows</returns>
        public int InitCycleFromFarmId(Guid? farmId)
        {
            // La sélection d'opérations sur la carte résultante n'est plus supportée
            SelectedIds = null;

            List<Guid> ids = new List<Guid>();

            Connect connectProvider = this.Connect;
            try
            {
                // Analyses are linked to a farm through its farm group, so each analysis of the
                // farm's group is returned.
                string cmdText = @"SELECT
                                            IWA.Id  AS IRRIGATIONWATERANALYSIS_ID
                                       FROM
                                            PV.IrrigationWaterAnalysis AS IWA
                                            INNER JOIN PV.Farm AS F ON (F.FarmGroupId = IWA.FarmGroupId AND F.DomainId = IWA.DomainId)
                                       WHERE
                                            IWA.DomainId = @DomainId ";

                // Construction de la requête en fonction des paramètres en entrée
                if (farmId.HasValue && farmId != Guid.Empty)
                {
                    cmdText += " AND F.FarmId = @FarmId ";
                }

                SqlCommand cmd = connectProvider.CreateSqlCommand(cmdText);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));

                using (SqlDataReader resultSetReader = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    while (resultSetReader.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(resultSetReader, "IRRIGATIONWATERANALYSIS_ID"));
                    }
                    resultSetReader.Close();
                }
            }
            catch (Exception e)
            {
                IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(e, this, null);
            }

            if (ids.Count > 0)
            {
                CycleIds = ids;
            }

            return ids.Count;
        }

        /// <summary>
        /// Initialise l'id de cycle, à partir des identifiants de la sélection de la parcelle.
        /// </summary>
        /// <param name="plotId">plotId</param>
        /// <returns>NbRows</returns>
        public int InitCycleFromPlotId(Guid? plotId)
        {
            // La sélection d'opérations sur la carte résultante n'est plus supportée
            SelectedIds = null;

            List<Guid> ids = new List<Guid>();

            Connect connectProvider = this.Connect;
            try
            {
                // Analyses reach a plot through PlotPtAnalysis rows; an analysis attached to
                // several points of the plot is returned once per row.
                string cmdText = @"SELECT
                                            IWA.Id  AS IRRIGATIONWATERANALYSIS_ID
                                       FROM
                                            PV.PlotPtAnalysis AS P 
                                            INNER JOIN PV.IrrigationWaterAnalysis AS IWA ON (P.IrrigationWaterAnalysisId = IWA.Id AND P.DomainId = IWA.DomainId)
                                       WHERE
                                            P.DomainId = @DomainId ";

                // Construction de la requête en fonction des paramètres en entrée
                if (plotId.HasValue && plotId != Guid.Empty)
                {
                    cmdText += " AND P.PlotId = @PlotId ";
                }

                SqlCommand cmd = connectProvider.CreateSqlCommand(cmdText);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PlotId", plotId));

                using (SqlDataReader resultSetReader = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    while (resultSetReader.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(resultSetReader, "IRRIGATIONWATERANALYSIS_ID"));
                    }
                    resultSetReader.Close();
                }
            }
            catch (Exception e)
            {
                IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(e, this, null);
            }

            if (ids.Count > 0)
            {
                CycleIds = ids;
            }

            return ids.Count;
        }

        /// <summary>
        /// Méthode appelée par l'itération pour requêter les données qu'elle contient.
        /// </summary>
        /// <param name="sender">Iteration</param>
        /// <param name="e">NeedIterationDataEventArgs</param>
        /// <returns>Valeur indiquant si des données ont été trouvées</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {

            BusinessResult result = new BusinessResult();

            // Si les données concernent dérivées de cette itération
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    List<Guid> obtainedIds = new List<Guid>();

                    // Selected ids win over cycle ids; with neither set an empty list is sent to
                    // the loader.
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                    {
                        obtainedIds = this.SelectedIds;
                    }
                    else if (this.CycleIds != null && this.CycleIds.Count > 0)
                    {
                        obtainedIds = this.CycleIds;
                    }

                    e.DataSource = IrrigationWaterAnalysisAccessDalService.LoadIrrigationWaterAnalysis(obtainedIds, GetOrderBy(e.Iteration.SortDescriptions, null, this), null, result);
                }
                catch (Exception exc)
                {
                    IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                    iterationExceptionHandler.Analyze(exc, this, null);
                }
            }
            else
            {
                NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }

    }
}
