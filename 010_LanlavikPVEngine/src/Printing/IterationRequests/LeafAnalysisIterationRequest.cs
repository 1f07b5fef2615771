/*
 * Supplies the leaf analysis rows for a report iteration in two steps. InitCycleWithParameters
 * finds the enclosing farm group, farm or plot iteration and reads the id from its current record.
 * It then runs one of the three InitCycleFrom* queries, which clear SelectedIds and store the
 * matching leaf analysis ids in CycleIds. When the report engine later raises NeedIterationData
 * for this iteration, the stored ids (SelectedIds first, else CycleIds) go to the leaf analysis
 * data access service with the report's sort order. Requests for other iterations are passed to
 * NeedOtherIteration, and the cycle ids are only used if initialisation ran before the data
 * request.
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
    /// Itération Analyse foliaire
    /// </summary>
    public class LeafAnalysisIterationRequest : IterationRequestBase
    {

        #region Proprietes

        /// <summary>
        /// Compared with e.Iteration.Name in NeedIterationData to decide whether a data request
        /// targets this iteration.
        /// </summary>
        public override string Name
        {
            get { return StaticName; }
        }

        /// <summary>
        /// Static so other iteration requests can find this iteration in the report tree by name
        /// without an instance, as this class does with the farm group, farm and plot requests.
        /// </summary>
        public static string StaticName
        {
            get
            {
                return "Analyse_foliaire";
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
            // Stays null when no farm group, farm or plot iteration encloses this one; then no
            // query runs and CycleIds keeps its previous value.
            idForDataContext = null;
            // Dans le cas d'une impression de popup, on récupère la première ligne de l'itération FarmGroup avec laquelle la popup est liée
            Iteration farmGroupIter = GetParentIterationInTree(FarmGroupIterationRequest.StaticName, iteration);
            // Enclosing iterations are tried from the widest scope down: farm group, then farm,
            // then plot; only the first one found is used.
            if(farmGroupIter != null)
            {
                 // The cast requires the current farm group record to hold a Guid in its IDT
                 // column; the same id is handed back to the caller as the data context.
                 idForDataContext = (Guid)farmGroupIter.CurrentDataRecord["IDT"];
                InitCycleFromFarmGroupId(idForDataContext);
            }
            else
            {
                Iteration FarmIter = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
                if (FarmIter != null)
                {
                    // Farm records carry their id in EXPLOIT_IDT rather than IDT.
                    idForDataContext = (Guid)FarmIter.CurrentDataRecord["EXPLOIT_IDT"];
                    InitCycleFromFarmId(idForDataContext);
                }
                else
                {
                    Iteration plotIter = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);
                    if (plotIter != null)
                    {
                        // Plot records carry their id in PARC_IDT.
                        idForDataContext = (Guid)plotIter.CurrentDataRecord["PARC_IDT"];
                        InitCycleFromPlotId(idForDataContext);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the ids of the leaf analyses of one farm group within the current domain, stores
        /// them in CycleIds and returns how many were found.
        /// </summary>
        public int InitCycleFromFarmGroupId(Guid? farmGroupId)
        {
            // A new cycle drops any earlier selection, so NeedIterationData falls back to the ids
            // found here.
            SelectedIds = null;
            List<Guid> ids = new List<Guid>();
            Connect connect = Connect;
            try
            {
                string query = @"SELECT
                                            PV.LeafAnalysis.Id  AS LEAFANALYSIS_ID
                                       FROM
                                            PV.LeafAnalysis
                                       WHERE
                                            PV.LeafAnalysis.DomainId = @DomainId ";

                // A null or empty id leaves the query unfiltered, returning every leaf analysis of
                // the domain.
                if (farmGroupId != null && farmGroupId != System.Guid.Empty)
                {
                    query += " AND PV.LeafAnalysis.FarmGroupId = @FarmGroupId ";
                }
                var cmd = connect.CreateSqlCommand(query);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The parameter is added in every case, though the query text only refers to it
                // when the filter above was appended.
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", farmGroupId));

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(reader, "LEAFANALYSIS_ID"));
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are reported through the iteration exception handler instead of being
                // rethrown; ids read before the failure stay in the list and are still stored
                // below.
                IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(ex, this, null);
            }
            // With zero rows CycleIds is not overwritten, so it keeps whatever an earlier cycle
            // stored, while SelectedIds is already null.
            if (ids.Count > 0)
            {
                CycleIds = ids;
            }
            return ids.Count;
        }

        /// <summary>
        /// Loads the leaf analyses of the farm group the given farm belongs to, reaching the farm
        /// through PV.Farm.
        /// </summary>
        public int InitCycleFromFarmId(Guid? farmId)
        {
            SelectedIds = null;
            List<Guid> ids = new List<Guid>();
            Connect connect = Connect;
            try
            {
                // The join matches every farm of the analysis's farm group, so without the farm
                // filter an analysis is returned once per farm: a group with 3 farms yields each
                // of its analyses 3 times.
                string query = @"SELECT
                                            LA.Id  AS LEAFANALYSIS_ID
                                       FROM
                                            PV.LeafAnalysis AS LA
                                            INNER JOIN PV.Farm AS F ON (F.FarmGroupId = LA.FarmGroupId AND F.DomainId = LA.DomainId)
                                       WHERE
                                            LA.DomainId = @DomainId ";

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
                        ids.Add(SqlQueryService.GetGuidFromDataReader(reader, "LEAFANALYSIS_ID"));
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
        /// Loads the leaf analyses linked to a plot through the PV.PlotPtAnalysis link table; an
        /// analysis appears once per link row.
        /// </summary>
        public int InitCycleFromPlotId(Guid? plotId)
        {
            SelectedIds = null;
            List<Guid> ids = new List<Guid>();
            Connect connect = Connect;
            try
            {
                string query = @"SELECT
                                            LA.Id  AS LEAFANALYSIS_ID
                                       FROM
                                            PV.PlotPtAnalysis AS P 
                                            INNER JOIN PV.LeafAnalysis AS LA ON (P.LeafAnalysisId = LA.Id AND P.DomainId = LA.DomainId)
                                       WHERE
                                            P.DomainId = @DomainId ";

                // As in the other loaders, a null or empty plot id removes the filter and returns
                // every linked analysis of the domain.
                if (plotId != null && plotId != System.Guid.Empty)
                {
                    query += " AND P.PlotId = @PlotId ";
                }
                var cmd = connect.CreateSqlCommand(query);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PlotId", plotId));

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(reader, "LEAFANALYSIS_ID"));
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
            // Passed to the data access call; its content is not read afterwards in this method.
            BusinessResult result = new BusinessResult();
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    // Chargement des données
                    List<Guid> ids = new List<Guid>();
                    // Explicitly selected ids take priority over those found by the cycle; when
                    // both are null or empty an empty list goes to the data access service.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        ids = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        ids = CycleIds;
                    }
                    // GetOrderBy turns the iteration's sort descriptions into the ordering for the
                    // load, with no default sort given.
                    e.DataSource = LeafAnalysisAccessDalService.LoadLeafAnalysis(ids, GetOrderBy(e.Iteration.SortDescriptions, null, this), null, result);
                }
                catch (Exception ex)
                {
                    IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                    iterationExceptionHandler.Analyze(ex, this, null);
                }
            }
            // Cas des itérations suplémentaires qui peuvent faire également partie du cyle ou non  
            else 
            {
                 // Requests for other iterations, which may or may not belong to this cycle, are
                 // handed to the base class.
                 NeedOtherIteration(Name, sender, e);
            }
            // True is returned on every path, including after a caught exception, so the event
            // always counts as handled.
            return true;
        }

        #endregion Public Methods

    }
}
