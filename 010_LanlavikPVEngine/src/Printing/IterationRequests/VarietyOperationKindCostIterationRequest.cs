/*
 * Supplies the data for a report iteration of operation-kind costs per variety, restricted to the
 * plots of one variety. InitCycleWithParameters reads the farm from a farm iteration and the
 * variety and crop from the enclosing variety iteration. It then calls InitCycleFromVarietyCropId,
 * which queries the plots of that variety (or of no variety) together with the undersown plots
 * attached to them. It stores their support ids in CycleIds and their action ids in _actionIds.
 * NeedIterationData later builds a SupportOperationKindCostFilter from the report parameters,
 * those ids and the action set, and loads the rows. _actionIds is assigned only in
 * InitCycleFromVarietyCropId, so that call has to come before NeedIterationData.
 */
namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    #region NameSpaces

    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Lanlavik;
    using Lanlavik.Data;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.Economic;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Engine.DataAccess;
    using Lanlavik.PV.Engine.Printing.DalFilters;
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.Reporting.Data.Behaviors.Request;
    using Lanlavik.Reporting.Data.ReportDescription;
    using Microsoft.Data.SqlClient;

    #endregion

    /// <summary>
    /// La requête sur la parcelle culturale pour l'itération des catégories d'opération des variétés
    /// </summary>
    public class VarietyOperationKindCostIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// ids des actions, pour le coût des opérations/catégories d'opération par variété
        /// </summary>
        private HashSet<Guid> _actionIds;

        #region Properties

        /// <summary>
        /// Gets the name of the iteration.
        /// </summary>
        public override string Name
        {
            get
            {
                return StaticName;
            }
        }

        /// <summary>
        /// Gets the name of the iteration (statically).
        /// </summary>
        public static string StaticName
        {
            get
            {
                // NeedIterationData compares the requesting iteration's name with this value, so
                // it has to match the iteration name used in the report description.
                return "Variete_couts_categorie_operation";
            }
        }

        /// <summary>
        /// Gets or sets les champs de l'itération utilisés par le rapport
        /// </summary>
        public List<string> UsedFields { get; set; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Cette méthode permet à la requête de faire appel à l'itération qui lui fournit les identifiants des lignes de sa source de données.
        /// </summary>
        /// <param name="iteration">itération qui demande l'appel de l'itération requise.</param>
        /// <param name="idForDataContext">identifiant propre à cette itération, pour recharger ses données.</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // Stays null when no parent variety iteration is found, and in that case no cycle is
            // initialised at all.
            idForDataContext = null;
            Iteration farmIterationOfTree = null;
            Iteration iterationVariete = null;
            Guid? farmId = null;
            Guid? cropId = null;

            // The farm is optional: without a farm iteration farmId stays null, and the plot query
            // gets no farm condition and no @FarmId parameter.
            farmIterationOfTree = GetIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (farmIterationOfTree != null)
            {
                farmId = ((Guid?)farmIterationOfTree.CurrentDataRecord["EXPLOIT_IDT"]);
            }

            // The variety comes from the parent iteration, unlike the farm, which is looked up
            // anywhere in the tree with GetIterationInTree.
            iterationVariete = GetParentIterationInTree(VarietyIterationRequest.StaticName, iteration);

            if (iterationVariete != null)
            {
                // The variety id serves both as the data-context id handed back to the caller for
                // reloading and as the variety the plot query filters on.
                idForDataContext = ((Guid)iterationVariete.CurrentDataRecord["VARIETE_IDT"]);
                // A null crop id simply drops the crop condition from the query.
                cropId = (Guid?)iterationVariete.CurrentDataRecord["VARIETE_CULTURE_IDT"];
                this.InitCycleFromVarietyCropId(idForDataContext.Value, cropId, farmId);
            }
        }

        /// <summary>
        /// Rebuilds the cycle for one variety and returns the number of distinct plot supports
        /// found. As side effects it clears SelectedIds, replaces _actionIds, and sets CycleIds
        /// only when at least one plot is found.
        /// </summary>
        public int InitCycleFromVarietyCropId(Guid varietyId, Guid? cropId, Guid? farmId)
        {
            // reinit sp plotIds
            this.SelectedIds = null;

            // A set is used because a plot with several actions comes back once per action. For
            // example, rows (P, A1) and (P, A2) give plotIds {P} and actions {A1, A2}.
            HashSet<Guid> plotIds = new HashSet<Guid>();
            string query = string.Empty;
            SqlCommand cmd;

            // Plots selected by the user
            var plotIdsSelected = new List<Guid>();

            Guid? harvestYearId = null;

            // Without iteration parameters the selected-plot list stays empty. The IN over
            // @SelectedPlotIds then matches nothing, so the method returns 0.
            if (this.IterationParameters != null)
            {
                // This cast runs before the try block, so parameters of another type raise an
                // exception that leaves this method unhandled.
                plotIdsSelected = ((VarietyComparisonOperationKindCostIterationParameters)this.IterationParameters).SelectedPlotIds;
                harvestYearId = ((VarietyComparisonOperationKindCostIterationParameters)this.IterationParameters).HarvestYearId;
            }

            // we get the connect
            Connect connect = this.Connect;
            try
            {
                // If the variete is selected, we add the plot of the variete and the undersowned plot of his main plot, if not, we take the plots without variety
                if (!GuidHelper.IsNullOrEmpty(varietyId))
                {
                    // Each branch unions two selects. The first returns the matching plots
                    // themselves with their actions. The second returns, for those same plots,
                    // their undersown plots with the undersown plots' own actions. The outer join
                    // keeps plots without any action, giving a null ActionId.
                    query = @"SELECT 
                                            PV.Plot.SupportId,
                                            PV.ActionSupport.ActionId
                                        FROM
                                            PV.Plot
                                            LEFT OUTER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.Plot.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
                                        WHERE
                                            PV.Plot.DomainId = @DomainId
                                            AND
                                            PV.Plot.Id IN (Select Id From @SelectedPlotIds)
                                            AND
                                            PV.Plot.VarietyId = @VarietyId ";

                    // Each optional condition is appended only when its value is set, and the same
                    // test guards adding the matching parameter further down, so the two must stay
                    // in step.
                    if (!GuidHelper.IsNullOrEmpty(farmId))
                    {
                        query += " AND PV.Plot.FarmId = @FarmId ";
                    }

                    if (!GuidHelper.IsNullOrEmpty(cropId))
                    {
                        query += " AND PV.Plot.CropId = @CropId ";
                    }

                    if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                    {
                        query += " AND PV.Plot.HarvestYearId = @HarvestYearId ";
                    }

                    // UNION removes duplicate rows across the two selects. Because of the outer
                    // join, a main plot with no undersown plot still yields a row here, with null
                    // SupportId and ActionId.
                    query += @" UNION

                                        SELECT
                                            UndersownPlot.SupportId,
                                            PV.ActionSupport.ActionId
                                        FROM
                                            PV.Plot
                                            LEFT OUTER JOIN PV.Plot as UndersownPlot ON (UndersownPlot.MainPlotId = PV.Plot.Id 
                                                                                            AND UndersownPlot.PVPlotKindId = @PVPlotKindId 
                                                                                            AND UndersownPlot.DomainId = PV.Plot.DomainId)
                                            LEFT OUTER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = UndersownPlot.DomainId AND PV.ActionSupport.SupportId = UndersownPlot.SupportId)
                                        WHERE 
                                            PV.Plot.DomainId = @DomainId
                                            AND
                                            PV.Plot.Id IN (Select Id From @SelectedPlotIds)
                                            AND
                                            PV.Plot.VarietyId = @VarietyId ";

                    // The conditions are repeated after the UNION because each select has its own
                    // WHERE clause and filters on the main plot independently.
                    if (!GuidHelper.IsNullOrEmpty(farmId))
                    {
                        query += " AND PV.Plot.FarmId = @FarmId ";
                    }

                    if (!GuidHelper.IsNullOrEmpty(cropId))
                    {
                        query += " AND PV.Plot.CropId = @CropId ";
                    }

                    if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                    {
                        query += " AND PV.Plot.HarvestYearId = @HarvestYearId ";
                    }
                }
                else
                {
                    // With no variety, the same pair of selects targets plots whose VarietyId IS
                    // NULL. @VarietyId is then neither referenced in the text nor added as a
                    // parameter.
                    query = @"SELECT 
                                            PV.Plot.SupportId,
                                            PV.ActionSupport.ActionId
                                        FROM
                                            PV.Plot
                                            LEFT OUTER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.Plot.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
                                        WHERE
                                            PV.Plot.DomainId = @DomainId
                                            AND
                                            PV.Plot.Id IN (Select Id From @SelectedPlotIds)
                                            AND
                                            PV.Plot.VarietyId IS NULL ";

                    if (!GuidHelper.IsNullOrEmpty(farmId))
                    {
                        query += " AND PV.Plot.FarmId = @FarmId ";
                    }

                    if (!GuidHelper.IsNullOrEmpty(cropId))
                    {
                        query += " AND PV.Plot.CropId = @CropId ";
                    }

                    if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                    {
                        query += " AND PV.Plot.HarvestYearId = @HarvestYearId ";
                    }

                    query += @" UNION

                                        SELECT
                                            UndersownPlot.SupportId,
                                            PV.ActionSupport.ActionId
                                        FROM
                                            PV.Plot
                                            LEFT OUTER JOIN PV.Plot as UndersownPlot ON (UndersownPlot.MainPlotId = PV.Plot.Id 
                                                                                            AND UndersownPlot.PVPlotKindId = @PVPlotKindId 
                                                                                            AND UndersownPlot.DomainId = PV.Plot.DomainId)
                                            LEFT OUTER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = UndersownPlot.DomainId AND PV.ActionSupport.SupportId = UndersownPlot.SupportId)
                                        WHERE 
                                            PV.Plot.DomainId = @DomainId
                                            AND
                                            PV.Plot.Id IN (Select Id From @SelectedPlotIds)
                                            AND
                                            PV.Plot.VarietyId IS NULL ";

                    if (!GuidHelper.IsNullOrEmpty(farmId))
                    {
                        query += " AND PV.Plot.FarmId = @FarmId ";
                    }

                    if (!GuidHelper.IsNullOrEmpty(cropId))
                    {
                        query += " AND PV.Plot.CropId = @CropId ";
                    }

                    if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                    {
                        query += " AND PV.Plot.HarvestYearId = @HarvestYearId ";
                    }
                }

                // The command is created through ConnectBase on the report's connection, so the
                // text built above is executed as is, with values passed only as parameters.
                cmd = ((ConnectBase)connect).CreateSqlCommand(query);

                // parameters
                cmd.Parameters.Clear();
                // Supplies @DomainId, which every select uses to keep plots, undersown plots and
                // action links within one domain.
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The user's plot selection is passed as a table parameter, which the query reads
                // with Select Id From @SelectedPlotIds.
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", plotIdsSelected));
                // Added unconditionally because both branches reference @PVPlotKindId in their
                // undersown join.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PvPlotKind.Undersown));

                // Added only when the variety branch was chosen, matching the query text built
                // above.
                if (!GuidHelper.IsNullOrEmpty(varietyId))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", varietyId));
                }

                if (!GuidHelper.IsNullOrEmpty(cropId))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId.Value));
                }

                if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));
                }

                if (!GuidHelper.IsNullOrEmpty(farmId))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId.Value));
                }

                // Recreated on every call so that action ids from a previously processed variety
                // do not carry over into the next filter.
                this._actionIds = new HashSet<Guid>();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // A null ActionId, from a plot without actions, is stored as Guid.Empty.
                        // The set keeps a single Guid.Empty however many such rows arrive.
                        this._actionIds.Add(
                            GuidHelper.IsNullOrEmpty(SqlQueryService.GetNullableGuidFromDataReader(dr, "ActionId")) ? Guid.Empty : SqlQueryService.GetNullableGuidFromDataReader(dr, "ActionId").Value);

                        // add the plot id
                        Guid? supportId = SqlQueryService.GetNullableGuidFromDataReader(dr, "SupportId");
                        // The null support from an undersown join without a match is skipped here,
                        // so only real plots are counted.
                        if (supportId.HasValue)
                        {
                            plotIds.Add(supportId.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception goes to IterationExceptionHandler and execution continues, so the
                // count returned covers only the rows read before the failure.
                new IterationExceptionHandler().Analyze(ex, this);
            }

            // On zero plots CycleIds keeps whatever value it held before, rather than being
            // emptied.
            if (plotIds.Count > 0)
            {
                this.CycleIds = plotIds.ToList();
            }

            // For example, one plot with two actions plus one undersown plot without actions
            // returns 2.
            return plotIds.Count;
        }

        /// <summary>
        /// Détermine si la requête doit renvoyer le dataSource.
        /// Cette méthode est appelée par l'itération dès que son DataSource est null.
        /// </summary>
        /// <param name="sender">L'itération</param>
        /// <param name="e">Les informations sur le besoin de données</param>
        /// <returns></returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // in iteration specified
            if (e.Iteration.Name == this.Name)
            {
                // Any failure while building the filter or loading leaves e.DataSource unset and
                // is passed to the handler below.
                try
                {
                    SupportOperationKindCostFilter supportOpKindCostFilter;
                    BusinessResult dalResult = new BusinessResult();

                    // on initialise des valeurs par défaut
                    int periodKindId = (int)PeriodKind.Year;
                    // These defaults (a yearly period with no dates, no harvest year, and the
                    // action-surface cost kind) apply when the report's specific parameters are
                    // not ComparisonOperationDocumentParameters.
                    DateTime? startingDate = null;
                    DateTime? endingDate = null;
                    Guid? harvestYearId = null;
                    int supplyCostKindId = (int)SupplyCostKind.ActionSurface;

                    // on récupère les éléments de l'itération utilisés par le rapport
                    List<Guid> plotIds = new List<Guid>();
                    // UsedFields is rebuilt on every call from the iteration's fields and handed
                    // to the filter, so the loader receives the names of the fields the report
                    // actually uses.
                    this.UsedFields = new List<string>();
                    foreach (Field field in e.Iteration.Fields)
                    {
                        this.UsedFields.Add(field.Name);
                    }

                    // Period, dates and cost kind are all taken together from the report
                    // parameters, or else all kept at their defaults.
                    if (this.ReportingRequest.SpecificParameters is ComparisonOperationDocumentParameters)
                    {
                        // on récupère les valeurs correspondant aux paramètres du rapport
                        periodKindId = ((ComparisonOperationDocumentParameters)this.ReportingRequest.SpecificParameters).PeriodKindId;
                        startingDate = ((ComparisonOperationDocumentParameters)this.ReportingRequest.SpecificParameters).StartingDate;
                        endingDate = ((ComparisonOperationDocumentParameters)this.ReportingRequest.SpecificParameters).EndingDate;
                        supplyCostKindId = ((ComparisonOperationDocumentParameters)this.ReportingRequest.SpecificParameters).SupplyCostKindId;
                    }

                    // The harvest year comes from the iteration parameters rather than the report
                    // parameters, and stays null without them.
                    if (this.IterationParameters != null)
                    {
                        harvestYearId = ((VarietyComparisonOperationKindCostIterationParameters)this.IterationParameters).HarvestYearId;
                    }

                    // Recuperer les ids de la cascade depuis la selection ou avec les filtres
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                    {
                        // A direct selection takes precedence over the cascade's CycleIds, and
                        // with neither an empty list is passed. InitCycleFromVarietyCropId sets
                        // SelectedIds to null, so after it the cascade ids are used unless a
                        // selection is assigned again.
                        plotIds = this.SelectedIds;
                    }
                    else if (this.CycleIds != null && this.CycleIds.Count > 0)
                    {
                        // on prend les ids récoltés par la cascade
                        plotIds = this.CycleIds;
                    }

                    // ActionIds comes from _actionIds, which may contain Guid.Empty when some
                    // plots had no action.
                    supportOpKindCostFilter = new SupportOperationKindCostFilter
                    {
                        UsedFields = this.UsedFields,
                        PeriodKindId = periodKindId,
                        StartingDate = startingDate,
                        EndingDate = endingDate,
                        HarvestYearId = harvestYearId,
                        SupplyCostKindId = supplyCostKindId,
                        SupportIds = plotIds,
                        ActionIds = this._actionIds.ToList()
                    };

                    // An empty string is passed for the sort argument, unlike other requests that
                    // derive one through GetOrderBy.
                    e.DataSource = DataAccessDalService.LoadSupportOperationKindCost(supportOpKindCostFilter, string.Empty, null, dalResult);
                }

                catch (Exception ex)
                {
                    // The handler receives this request as context. The iteration gets no data
                    // source for this call.
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }
            else
            {
                // Requests for any other iteration name are forwarded through NeedOtherIteration,
                // with this request's name.
                NeedOtherIteration(Name, sender, e);
            }
            // Both paths report true, including after a handled exception.
            return true;
        }
        #endregion
    }
}
