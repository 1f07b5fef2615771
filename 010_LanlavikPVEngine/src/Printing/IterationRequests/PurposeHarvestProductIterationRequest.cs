/*
 * Collects the harvest-finality actions and the harvest whose produced products a report iteration
 * prints. InitCycleWithParameters tries four enclosing iterations in a fixed order and stops at
 * the first one present. For three of them it reads an action id and a harvest id straight from
 * the current record and stores them through InitCycle. For the harvest plots iteration it instead
 * queries the plot's harvest-finality actions through InitCycleFromHarvestIteration.
 * NeedIterationData then passes ActionIds and HarvestId to the data access service that loads the
 * report rows, and forwards requests for other iterations to NeedOtherIteration.
 */
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Progiciel.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System;
using System.Collections.Generic;
using IterationRequestsBase = Lanlavik.PV.Engine.Printing;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// Récupère la ou les actions de finalité récolte nécessaires pour récupérer les produits que cette action de finalité a produit
    /// </summary>
    public class PurposeHarvestProductIterationRequest : IterationRequestBase
    {
        #region Proprietes

        /// <summary>
        /// Compared with e.Iteration.Name in NeedIterationData to decide whether a data request is
        /// for this iteration.
        /// </summary>
        public override string Name
        {
            get { return StaticName; }
        }

        /// <summary>
        /// Static so the name can be used to look this iteration up in the report tree without an
        /// instance.
        /// </summary>
        public static string StaticName
        {
            get
            {
                return "Intervention_Produit_Recolte_Finalite";
            }
        }

        /// <summary>
        /// Identifiant de la récolte pour retrouver les produits récoltés et le reliquat
        /// </summary>
        public Guid? HarvestId { get; set; }

        /// <summary>
        /// Identifiant des actions ayant moissonné avec la récolte
        /// </summary>
        public List<Guid> ActionIds { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Methode executée pour initialiser des éléments du cycle avec les parametres passées
        /// </summary>
        /// <param name="iteration">Iteration ayant appellée le cycle</param>
        /// <param name="idForDataContext">Identifiant pour le contexte d'iteration</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // Not set on any path of this method, so callers always receive null as the data
            // context.
            idForDataContext = null;

            Iteration iterPlotActionSupportHarvestIterationRequest = GetParentIterationInTree(PlotActionSupportHarvestIterationRequest.StaticName, iteration);
            if (iterPlotActionSupportHarvestIterationRequest != null)
            {
                // The action id cast requires a Guid; the harvest id below is optional and falls
                // back to Guid.Empty when the column holds anything other than a Guid, such as a
                // database null.
                Guid currentActionId = (Guid)iterPlotActionSupportHarvestIterationRequest.CurrentDataRecord["PINTERVPRODREC_INTERVID"];
                Guid currentHarvestId = Guid.Empty;
                if (iterPlotActionSupportHarvestIterationRequest.CurrentDataRecord["PINTERVPRODREC_IDT"] != null && iterPlotActionSupportHarvestIterationRequest.CurrentDataRecord["PINTERVPRODREC_IDT"] is Guid)
                {
                    currentHarvestId = (Guid)iterPlotActionSupportHarvestIterationRequest.CurrentDataRecord["PINTERVPRODREC_IDT"];
                }
                InitCycle(currentActionId, currentHarvestId);
                // Each branch returns after initialising, so a later check never overrides the
                // first match.
                return;
            }

            Iteration iterHarvestMovementsIterationRequest = GetParentIterationInTree(HarvestMovementsIterationRequest.StaticName, iteration);
            if (iterHarvestMovementsIterationRequest != null)
            {
                Guid currentActionId = (Guid)iterHarvestMovementsIterationRequest.CurrentDataRecord["INTERV_IDT"];
                Guid currentHarvestId = (Guid)iterHarvestMovementsIterationRequest.CurrentDataRecord["PRODUIT_RECOLTE_IDT"];
                InitCycle(currentActionId, currentHarvestId);
                return;
            }

            Iteration iterHarvestPlotsIterationRequest = GetParentIterationInTree(HarvestPlotsIterationRequest.StaticName, iteration);
            if (iterHarvestPlotsIterationRequest != null)
            {
                Guid currentHarvestId = Guid.Empty;
                // The harvest is searched with GetIterationInTree rather than
                // GetParentIterationInTree; if none is found the harvest filter is left out of the
                // query.
                Iteration iterHarvestId = GetIterationInTree(HarvestIterationRequest.StaticName, iteration);
                if (iterHarvestId != null)
                {
                    currentHarvestId = (Guid)iterHarvestId.CurrentDataRecord["IDT"];
                }
                Guid currentPlotId = (Guid)iterHarvestPlotsIterationRequest.CurrentDataRecord["PARCELLE_IDT"];
                InitCycleFromHarvestIteration(currentHarvestId, currentPlotId);
                return;
            }

            Iteration iterActionTotalHarvestIterationRequest = GetParentIterationInTree(ActionTotalHarvestIterationRequest.StaticName, iteration);
            if (iterActionTotalHarvestIterationRequest != null)
            {
                Guid currentActionId = (Guid)iterActionTotalHarvestIterationRequest.CurrentDataRecord["IDT_INTERV"];
                // Here the harvest id is read from the IDT_CULTURE column of the current record.
                Guid currentHarvestId = (Guid)iterActionTotalHarvestIterationRequest.CurrentDataRecord["IDT_CULTURE"];
                InitCycle(currentActionId, currentHarvestId);
            }
            
        }

        /// <summary>
        /// Stores a single action id and the harvest id; HarvestId is assigned even when empty,
        /// while a null action id leaves ActionIds as it was.
        /// </summary>
        public void InitCycle(Guid? currentActionId, Guid? currentHarvestId)
        {
            if (currentActionId != null)
            {
                ActionIds = new List<Guid>();
                ActionIds.Add(currentActionId.Value);
            }
            HarvestId = currentHarvestId;
        }

        /// <summary>
        /// Fills ActionIds by query, starting from an empty list so earlier ids are discarded;
        /// HarvestId is not assigned here and keeps its previous value.
        /// </summary>
        public void InitCycleFromHarvestIteration(Guid? currentHarvestId, Guid? currentPlotId)
        {
            ActionIds = new List<Guid>();
            BusinessResult result = new BusinessResult();

            // Plots reach actions through their support: PV.Plot.SupportId joins PV.ActionSupport,
            // whose ActionId joins PV.ActionHarvestFinality.
            String query = @"
                                SELECT
                                    AHF.ActionId         AS INTERV_IDT
                                FROM
                                    PV.Plot  AS P
                                    INNER JOIN
                                    PV.ActionSupport AS ASupp ON (P.SupportId = ASupp.SupportId AND P.DomainId = ASupp.DomainId)
                                    INNER JOIN
                                    PV.ActionHarvestFinality AS AHF ON (ASupp.DomainId = AHF.DomainId AND ASupp.ActionId = AHF.ActionId)
                                WHERE
                                    AHF.DomainId = @DomainId
                        ";

            // Each filter is appended only for a non-null, non-empty id; with both missing, every
            // harvest-finality action of the domain linked to a plot support is returned.
            if (!GuidHelper.IsNullOrEmpty(currentPlotId))
            {
                query += @"
                                    AND
                                    P.Id = @PlotId  ";
            }
            if (!GuidHelper.IsNullOrEmpty(currentHarvestId))
            {
                query += @"
                                    AND
                                    AHF.HarvestId = @HarvestId  ";
            }
            // GROUP BY keeps each action once even when it is reached through several plots or
            // supports, e.g. one action on 2 plots of the same harvest gives 1 id.
            query += @"
                        GROUP BY AHF.ActionId ";

            // The session and command are disposed by the using blocks; there is no try/catch
            // here, so any exception the session does not absorb reaches the caller.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Parameters are added under the same conditions as their filters, so the
                    // command only carries parameters the text uses.
                    if (!GuidHelper.IsNullOrEmpty(currentPlotId))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", currentPlotId.Value));
                    }
                    if (!GuidHelper.IsNullOrEmpty(currentHarvestId))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", currentHarvestId.Value));
                    }
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ActionIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "INTERV_IDT"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Methode executée lors du NeedIterationData si l'itération ciblée par le cycle est l'itération attendue c'est à dire l'itération principale du cycle
        /// </summary>
        /// <param name="sender">Objet ayant déclenché l'evenement</param>
        /// <param name="e">Argument de l'evenement</param>
        /// <returns>True si l'evenement a été traité, false sinon</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only this iteration's own data request is served here.
            if (e.Iteration.Name == this.Name)
            {

                // No default sort is supplied, so ordering comes only from the iteration's sort
                // descriptions through GetOrderBy.
                List<Lanlavik.Data.FormatState.SortedColumn> defaultSort = null;
                BusinessResult result = new BusinessResult();
                // ActionIds may still be null and HarvestId null or empty if no enclosing
                // iteration matched; both are passed to the loader as they are.
                try
                {
                    // Chargement des donnees
                    e.DataSource = DataAccessDalService.LoadPurposeHarvestProductReport(this.ActionIds, this.HarvestId, GetOrderBy(e.Iteration.SortDescriptions, defaultSort, this), null, result);
                }
                catch (Exception ex)
                {
                    // Errors are reported through the iteration exception handler and not
                    // rethrown, leaving DataSource unassigned.
                    IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                    iterationExceptionHandler.Analyze(ex, this, null);
                }
            }
            // Cas des itérations suplémentaires qui peuvent faire également partie du cyle ou non  
            else
            {
                // Requests for other iterations, which may or may not belong to this cycle, are
                // resolved by the base class.
                NeedOtherIteration(Name, sender, e);
            }
            // Always reports the event as handled.
            return true;
        }

        #endregion Public Methods

    }
}
