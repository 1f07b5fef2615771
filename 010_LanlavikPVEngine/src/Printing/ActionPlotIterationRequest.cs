using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using ReportDescription = Lanlavik.Reporting.Data.ReportDescription;


namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Action's plot's iteration request
    /// </summary>
    public class ActionPlotIterationRequest : IterationRequestBase
    {
        /// <inheritdoc />
        public override string Name
        {
            get { return StaticName; }
        }

        /// <summary>
        /// Documentation name
        /// </summary>
        public static string StaticName { get { return "Intervention_parcelles"; } }

        /// <inheritdoc />

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            Guid? actionId = null;
            if (e.Iteration.Name == Name)
            {
                BusinessResult result = new BusinessResult();
                try
                {
                    List<SortedColumn> sortedColumns = null;

                    ReportDescription.Iteration parentIteration = GetParentIterationInTree(ActionIterationRequest.StaticName, e.Iteration);
                    if (parentIteration != null)
                    {
                        // Without an action ancestor in the report tree, actionId stays null and
                        // the plot load is not restricted to one action.
                        actionId = (Guid)parentIteration.CurrentDataRecord["INTERV_IDT"];
                    }

                    List<Guid> plotIds = new List<Guid>();

                    // Explicitly selected ids take precedence over the cycle ids; when neither is
                    // set the filter gets an empty list rather than null.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                        plotIds = SelectedIds;
                    else if (CycleIds != null && CycleIds.Count > 0)
                        plotIds = CycleIds;
                    // An action without plots in this farm or farm group has an empty cycle: it
                    // lists none, where the loader would read no id as every plot of the action.
                    else if (CycleIds != null)
                        return true;

                    ActionPlotPrintingFilter filter = new ActionPlotPrintingFilter() { ActionId = actionId, PlotIds = plotIds };
                    // Failures are collected in result or handled below; the method still returns
                    // true so the report engine keeps iterating.
                    e.DataSource = DataAccessDalService.LoadActionPlot(filter, IterationRequestBase.GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, result);
                }
                catch (Exception ex)
                {
                    IterationExceptionHandler handler = new IterationExceptionHandler();
                    handler.Analyze(ex, this, null);
                }
            }
            else
            {
                // Requests for other iterations are delegated, so this handler can sit in a shared
                // chain of iteration requests.
                NeedOtherIteration(Name, sender, e);
            }


            // Always true, even after an exception was analyzed, so a data error does not stop the
            // report.
            return true;
        }

        /// <summary>
        /// Initialize ids for cycle for the current request
        /// </summary>
        /// <param name="iteration">Report iteration</param>
        /// <param name="idForDataContext">Parent id for data context</param>
        public override void InitCycleWithParameters(ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            // Left null when no action ancestor exists, in which case no cycle is initialised.
            idForDataContext = null;
            ReportDescription.Iteration action = GetParentIterationInTree(ActionIterationRequest.StaticName, iteration);
            ReportDescription.Iteration farm = GetIterationInTree(FarmIterationRequest.StaticName, iteration);
            ReportDescription.Iteration farmGroup = GetIterationInTree(FarmGroupIterationRequest.StaticName, iteration);
            if (action == null)
            {
                return;
            }

            // A farm group iteration takes priority over a farm iteration when both appear in the
            // tree.
            if (farmGroup != null)
            {
                Guid? farmGroupId = (Guid)farmGroup.CurrentDataRecord["IDT"];
                idForDataContext = (Guid)action.CurrentDataRecord["INTERV_IDT"];
                InitCycleFromActionIdFarmGroupId(idForDataContext, farmGroupId);
            }
            else if (farm != null)
            {
                Guid? farmId = (Guid)farm.CurrentDataRecord["EXPLOIT_IDT"];
                idForDataContext = (Guid)action.CurrentDataRecord["INTERV_IDT"];
                InitCycleFromActionIdFarmId(idForDataContext, farmId);
            }
        }

        /// <summary>
        /// Initialize ids for cycle for the current request based on action and farm
        /// </summary>
        /// <param name="actionId">Action id</param>
        /// <param name="farmId">Farm id</param>
        /// <returns>Plot list to cycle</returns>
        public int InitCycleFromActionIdFarmId(Guid? actionId, Guid? farmId)
        {
            // Clearing SelectedIds makes NeedIterationData fall back to the CycleIds computed
            // here.
            SelectedIds = null;
            List<Guid> plotIds = new List<Guid>();

            List<Guid> listPlotIds = new List<Guid>();

            // Only parameters of this type carry a plot selection; otherwise no plot filter is
            // applied.
            if (this.IterationParameters is Lanlavik.PV.Engine.Printing.IterationParameters.ActionPlotIterationParameters)
                listPlotIds = (this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.ActionPlotIterationParameters).SelectedPlotIds;

            try
            {
                string query = @"
SELECT
    PV.Plot.Id                AS PARCIDT
FROM
    PV.ActionSupport
    INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId) 
WHERE PV.Plot.DomainId = @DomainId
";

                // Ajout du filtre sur l'exploitation parente si on n'extrait pas pour toutes les exploitations
                String Where_FarmId = "";
                // A null or empty farm id extracts plots for all farms; @FarmId is still added
                // below but unused by the query.
                if (farmId != null && farmId != Guid.Empty)
                {
                    Where_FarmId += " AND (PV.Plot.FarmId = @FarmId) ";
                }

                // Filtre sur l'action
                if (actionId != null && actionId != Guid.Empty)
                {
                    Where_FarmId += " AND  (PV.ActionSupport.ActionId = @ActionId) ";
                }

                // Filtre sur les parcelles
                if (listPlotIds != null && listPlotIds.Count > 0)
                {
                    // Requires @PlotIds to be bound as a table parameter with an Id column, which
                    // is only added when the list is non-empty.
                    Where_FarmId += " AND PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";
                }

                // Appliquer les filtres à la requete
                query += Where_FarmId;

                SqlCommand command = Connect.CreateSqlCommand(query);
                // Parameters are rebuilt from scratch so the command carries exactly the ones the
                // query text references.
                command.Parameters.Clear();

                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // Added unconditionally even when the matching filter was skipped; an unused
                // parameter does not break the query.
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ActionId", actionId));
                if (listPlotIds != null && listPlotIds.Count > 0)
                {
                    // The table parameter must be added under the same condition that added the IN
                    // clause, or the query references an undeclared variable.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", listPlotIds));
                }

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        plotIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "PARCIDT"));
                    }
                }
            }
            catch (Exception ex)
            {
                IterationExceptionHandler handler = new IterationExceptionHandler();
                handler.Analyze(ex, this, null);
            }

            // Set even when nothing was found, so that NeedIterationData lists none for this farm.
            CycleIds = plotIds;
            // Returns the number of plots found; zero also covers a query that failed and was
            // handled above.
            return plotIds.Count;
        }

        /// <summary>
        /// Initialize ids for cycle for the current request based on action and farm
        /// </summary>
        /// <param name="actionId">Action id</param>
        /// <param name="farmGroupId">Farm group id</param>
        /// <returns>Plot list to cycle</returns>
        public int InitCycleFromActionIdFarmGroupId(Guid? actionId, Guid? farmGroupId)
        {
            // As with the farm variant, clearing SelectedIds lets the freshly computed CycleIds
            // drive the iteration.
            SelectedIds = null;
            List<Guid> plotIds = new List<Guid>();

            List<Guid> listPlotIds = new List<Guid>();

            if (this.IterationParameters is Lanlavik.PV.Engine.Printing.IterationParameters.ActionPlotIterationParameters)
                listPlotIds = (this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.ActionPlotIterationParameters).SelectedPlotIds;

            try
            {
                string query = @"SELECT
                                            PV.Plot.Id  AS PARCIDT
                                       FROM
                                            PV.ActionSupport
                                            INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId) ";

                //jointure si filtre en place
                if (farmGroupId != null && farmGroupId != Guid.Empty)
                    query += @" INNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.Plot.FarmId AND PV.Farm.DomainId = PV.Plot.DomainId) ";

                // The leading spaces keep each appended fragment separated from the previous one.
                query += @" WHERE
                                        PV.Plot.DomainId = @DomainId ";

                // Ajout du filtre sur le secteur parent si on n'extrait pas pour toutes les exploitations
                if (farmGroupId != null && farmGroupId != Guid.Empty)
                    query += @" AND PV.Farm.FarmGroupId = @FarmGroupId ";

                // Filtre sur l'action
                if (actionId != null && actionId != Guid.Empty)
                    query += @" AND PV.ActionSupport.ActionId = @ActionId ";

                // Filtre sur les parcelles
                if (listPlotIds != null && listPlotIds.Count > 0)
                {
                    // Kept in step with the parameter added below: both depend on the same
                    // non-empty check.
                    query += @" AND PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";
                }

                SqlCommand command = Connect.CreateSqlCommand(query);
                command.Parameters.Clear();

                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", farmGroupId));
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ActionId", actionId));
                if (listPlotIds != null && listPlotIds.Count > 0)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", listPlotIds));
                }

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        plotIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "PARCIDT"));
                    }
                }
            }
            catch (Exception ex)
            {
                IterationExceptionHandler handler = new IterationExceptionHandler();
                handler.Analyze(ex, this, null);
            }

            // Set even when nothing was found, so that NeedIterationData lists none for this farm
            // group.
            CycleIds = plotIds;

            return plotIds.Count;
        }
    }
}
