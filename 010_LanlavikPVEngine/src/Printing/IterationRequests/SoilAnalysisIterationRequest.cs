/*
 * Supplies soil analysis rows for a report iteration. InitCycleWithParameters finds the nearest
 * relevant enclosing iteration, trying farm group, farm, plot and then FertiPlot, and runs the
 * matching InitCycleFrom* query. Each query clears SelectedIds and, when it finds rows, stores the
 * soil analysis ids in CycleIds. NeedIterationData later gives SelectedIds, or else CycleIds, to
 * the soil analysis loader together with the report's sort order, and forwards requests for other
 * iterations to NeedOtherIteration. The cycle ids are therefore only used when initialisation has
 * run before the data request.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data.SqlClient;
using Microsoft.Data.SqlClient;
using IterationRequestsBase = Lanlavik.PV.Engine.Printing;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Progiciel.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// Itération Analyse de sol
    /// </summary>
    public class SoilAnalysisIterationRequest : IterationRequestBase
    {

        #region Proprietes

        /// <summary>
        /// Matched against e.Iteration.Name so that NeedIterationData loads data only for this
        /// iteration.
        /// </summary>
        public override string Name
        {
            get { return StaticName; }
        }

        /// <summary>
        /// Static so other requests can look this iteration up in the tree by name without an
        /// instance.
        /// </summary>
        public static string StaticName
        {
            get
            {
                return "Analyse_sol";
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Methode executée pour initialiser des éléments du cycle avec les parametres passées
        /// </summary>
        /// <param name="iteration">Iteration ayant appellée le cycle</param>
        /// <param name="idForDataContext">Identifiant pour le contexte d'iteration</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // Remains null when none of the four enclosing iterations exists, and then no query
            // runs and CycleIds is untouched.
            idForDataContext = null;
            // Dans le cas d'une impression de popup, on récupère la première ligne de l'itération FarmGroup avec laquelle la popup est liée
            Iteration farmGroupIter = GetParentIterationInTree(FarmGroupIterationRequest.StaticName, iteration);
            // Scopes are tried from the widest down; the first enclosing iteration found decides
            // which query runs.
            if (farmGroupIter != null)
            {
                // Requires a Guid in the farm group record's IDT column; the value also becomes
                // the data context id.
                idForDataContext = (Guid)farmGroupIter.CurrentDataRecord["IDT"];
                InitCycleFromFarmGroupId(idForDataContext);
            }
            else
            {
                Iteration FarmIter = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
                if (FarmIter != null)
                {
                    // Farm records expose their id as EXPLOIT_IDT.
                    idForDataContext = (Guid)FarmIter.CurrentDataRecord["EXPLOIT_IDT"];
                    InitCycleFromFarmId(idForDataContext);
                }
                else
                {
                    Iteration plotIter = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);
                    if (plotIter != null)
                    {
                        idForDataContext = (Guid)plotIter.CurrentDataRecord["PARC_IDT"];
                        // The id is unwrapped with Value and re-wrapped as Guid? by the call; it
                        // cannot be null here because it was just cast from a Guid.
                        InitCycleFromPlotId(idForDataContext.Value);
                    }
                    else
                    {
                        Guid? fertiPlotId = null;
                        Iteration fertiPlotIter = GetParentIterationInTree(FertiPlotIterationRequest.StaticName, iteration);
                        if (fertiPlotIter != null)
                        {
                            // For a FertiPlot record the data context id comes from
                            // PARC_FUM_PARC_CULT_IDT while the soil analysis lookup uses
                            // PARC_FUM_IDT, so the two ids differ.
                            idForDataContext = (Guid)fertiPlotIter.CurrentDataRecord["PARC_FUM_PARC_CULT_IDT"];
                            fertiPlotId = (Guid)fertiPlotIter.CurrentDataRecord["PARC_FUM_IDT"];
                            InitCycleFromFertiPlotId(fertiPlotId.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of soil analysis ids found for the farm group in the current domain
        /// and stores them in CycleIds when there is at least one.
        /// </summary>
        public int InitCycleFromFarmGroupId(Guid? farmGroupId)
        {
            // Clearing the selection makes NeedIterationData use the ids found by this query.
            SelectedIds = null;
            List<Guid> ids = new List<Guid>();
            Connect connect = Connect;
            try
            {
                string query = @"SELECT
                                            PV.SoilAnalysis.Id  AS SOILANALYSIS_ID
                                       FROM
                                            PV.SoilAnalysis
                                       WHERE
                                            PV.SoilAnalysis.DomainId = @DomainId ";

                // A null or empty id drops the filter, so every soil analysis of the domain is
                // returned.
                if (farmGroupId != null && farmGroupId != System.Guid.Empty)
                {
                    query += " AND PV.SoilAnalysis.FarmGroupId = @FarmGroupId ";
                }
                var cmd = connect.CreateSqlCommand(query);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // Always added, though the text only refers to it when the filter was appended.
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", farmGroupId));

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(reader, "SOILANALYSIS_ID"));
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures go to the iteration exception handler and are not rethrown; any ids
                // read before the error are kept and stored below.
                IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(ex, this, null);
            }
            // An empty result leaves CycleIds untouched, keeping ids from an earlier cycle, while
            // SelectedIds has already been cleared.
            if (ids.Count > 0)
            {
                CycleIds = ids;
            }
            return ids.Count;
        }

        /// <summary>
        /// Finds the soil analyses of the farm's farm group by joining PV.Farm on FarmGroupId and
        /// DomainId.
        /// </summary>
        public int InitCycleFromFarmId(Guid? farmId)
        {
            SelectedIds = null;
            List<Guid> ids = new List<Guid>();
            Connect connect = Connect;
            try
            {
                // Without the farm filter each analysis is repeated once per farm of its group,
                // e.g. 4 farms give 4 copies of every analysis.
                string query = @"SELECT
                                            SA.Id  AS SOILANALYSIS_ID
                                       FROM
                                            PV.SoilAnalysis AS SA
                                            INNER JOIN PV.Farm AS F ON (F.FarmGroupId = SA.FarmGroupId AND F.DomainId = SA.DomainId)
                                       WHERE
                                            SA.DomainId = @DomainId ";

                if (farmId != null && farmId != System.Guid.Empty)
                {
                    query += " AND F.FarmId = @FarmId ";
                }
                var cmd = connect.CreateSqlCommand(query);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(reader, "SOILANALYSIS_ID"));
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(ex, this, null);
            }
            if (ids.Count > 0)
            {
                CycleIds = ids;
            }
            return ids.Count;
        }

        /// <summary>
        /// Uses the plot's own SoilAnalysisId column; plots without a linked analysis fall out of
        /// the inner join, so such a plot yields 0 rows and leaves CycleIds unchanged.
        /// </summary>
        public int InitCycleFromPlotId(Guid? plotId)
        {
            SelectedIds = null;
            List<Guid> ids = new List<Guid>();
            Connect connect = Connect;
            try
            {
                string query = @"SELECT
                                            SA.Id  AS SOILANALYSIS_ID
                                       FROM
                                            PV.Plot AS P 
                                            INNER JOIN PV.SoilAnalysis AS SA ON (P.SoilAnalysisId = SA.Id AND P.DomainId = SA.DomainId)
                                       WHERE
                                            P.DomainId = @DomainId ";

                // A null or empty plot id returns the analyses referenced by any plot of the
                // domain, one row per referencing plot.
                if (plotId != null && plotId != System.Guid.Empty)
                {
                    query += " AND P.Id = @PlotId ";
                }
                var cmd = connect.CreateSqlCommand(query);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PlotId", plotId));

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(reader, "SOILANALYSIS_ID"));
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(ex, this, null);
            }
            if (ids.Count > 0)
            {
                CycleIds = ids;
            }
            return ids.Count;
        }

        /// <summary>
        /// Same pattern as InitCycleFromPlotId, but the link comes from
        /// PV.FertiPlot.SoilAnalysisId.
        /// </summary>
        public int InitCycleFromFertiPlotId(Guid? fertiPlotId)
        {
            SelectedIds = null;
            List<Guid> ids = new List<Guid>();
            Connect connect = Connect;
            try
            {
                string query = @"SELECT
                                            SA.Id  AS SOILANALYSIS_ID
                                       FROM
                                            PV.FertiPlot AS FP 
                                            INNER JOIN PV.SoilAnalysis AS SA ON (FP.SoilAnalysisId = SA.Id AND FP.DomainId = SA.DomainId)
                                       WHERE
                                            FP.DomainId = @DomainId ";

                // An empty id returns the analyses of every FertiPlot in the domain, one row per
                // FertiPlot that references one.
                if (fertiPlotId != null && fertiPlotId != System.Guid.Empty)
                {
                    query += " AND FP.Id = @FertiPlotId ";
                }
                var cmd = connect.CreateSqlCommand(query);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FertiPlotId", fertiPlotId));

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(reader, "SOILANALYSIS_ID"));
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(ex, this, null);
            }
            if (ids.Count > 0)
            {
                CycleIds = ids;
            }
            return ids.Count;
        }

        /// <summary>
        /// Methode executée lors du NeedIterationData si l'itération ciblée par le cycle est l'itération attendue c'est à dire l'itération principale du cycle
        /// </summary>
        /// <param name="sender">Objet ayant déclenché l'evenement</param>
        /// <param name="e">Argument de l'evenement</param>
        /// <returns>True si l'evenement a été traité, false sinon</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Passed to the loader; its content is not checked here.
            BusinessResult result = new BusinessResult();
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    // Chargement des données
                    List<Guid> ids = new List<Guid>();
                    // An explicit selection wins over the cycle ids; with neither available an
                    // empty list is sent to the loader.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        ids = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        ids = CycleIds;
                    }
                    // No default sort is given, so ordering comes only from the iteration's sort
                    // descriptions.
                    e.DataSource = DataAccessDalService.LoadSoilAnalysis(ids, GetOrderBy(e.Iteration.SortDescriptions, null, this), null, result);
                }
                catch (Exception ex)
                {
                    // Errors are analysed by the iteration exception handler; DataSource then
                    // keeps its previous value.
                    IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                    iterationExceptionHandler.Analyze(ex, this, null);
                }
            }
            // Cas des itérations suplémentaires qui peuvent faire également partie du cyle ou non  
            else
            {
                // Other iterations that may belong to this cycle are resolved by the base class.
                NeedOtherIteration(Name, sender, e);
            }
            // Every path returns true, so the event is always treated as handled.
            return true;
        }

        #endregion Public Methods

    }

}
