/*
 * Finds and loads the plots harvested for one harvest so a report iteration can print them.
 * InitCycleWithParameters reads the harvest id from the parent harvest iteration and an optional
 * delivery third id from a delivery-third iteration. It then calls InitCycleFromHarvestId, which
 * builds a SQL query from the iteration parameters and stores the matching plot ids in CycleIds.
 * NeedIterationData later turns those ids, the harvest id and the delivery third kept in
 * _deliveryThirdId into a HarvestPlotsFilter and loads the rows to print, so it relies on the init
 * call having run first for the same record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.DbTools;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data.Behaviors.Request;
using IC.Core.Annotations;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    [UsedImplicitly]
    /// <summary>
    /// Request which loads the Harvest Plots in order to print it
    /// </summary>
    public class HarvestPlotsIterationRequest : IterationRequestBase
    {

        #region Properties

        private Guid _harvestId;

        /// <summary>
        /// Delivery third taken from the delivery-third iteration; InitCycleWithParameters sets it
        /// and NeedIterationData reads it to choose the loader, so it carries state between the two
        /// calls.
        /// </summary>
        private Guid? _deliveryThirdId;

        [UsedImplicitly]
        new public static string StaticName
        {
            // NeedIterationData serves only the iteration whose name equals this string; every
            // other name is passed on through NeedOtherIteration.
            get { return "Produit_recolte_parcelles"; }
        }

        [UsedImplicitly]
        public override string Name
        {
            get { return StaticName; }
        }

        /// <summary>
        /// Id du produit récolté
        /// </summary>
        [SqlElement]
        public Guid HarvestId
        {
            get { return _harvestId; }
            set { _harvestId = value; }
        }

        #endregion

        #region Methods


        public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // Reset on each cycle so a delivery third from an earlier record is not reused when no
            // delivery-third iteration is found this time.
            _deliveryThirdId = null;
            Reporting.Data.ReportDescription.Iteration currentIteration;
            // The delivery-third iteration is optional: when it is absent, no ThirdId clause is
            // added and NeedIterationData later uses the plain plot loader.
            Reporting.Data.ReportDescription.Iteration deliveryThirditeration = GetIterationInTree(DeliveryThirdIterationRequest.StaticName, iteration);
            currentIteration = GetParentIterationInTree(HarvestIterationRequest.StaticName, iteration);
            if (deliveryThirditeration != null)
            {
                _deliveryThirdId = (Guid)deliveryThirditeration.CurrentDataRecord["IDT"];
            }
            if (currentIteration != null)
            {
                // The harvest record's IDT column is both the data-context id handed back to the
                // caller and the harvest whose plots are loaded; without a parent harvest
                // iteration nothing is loaded and CycleIds keeps its earlier value.
                idForDataContext = (Guid)currentIteration.CurrentDataRecord["IDT"];
                InitCycleFromHarvestId(idForDataContext, _deliveryThirdId);
            }
        }

        /// <summary>
        /// Methode qui charge les plots d'un harvest
        /// </summary>
        public int InitCycleFromHarvestId(Guid? harvestId, Guid? deliveryThirdId)
        {
            // Clearing SelectedIds makes NeedIterationData fall back to the CycleIds filled below.
            SelectedIds = null;
            List<Guid> PlotIds = new List<Guid>();
            List<Guid> SelectedPlotIds = null;
            Guid HarvestYearId = Guid.Empty;
            // Defaults used when IterationParameters is null: campaign period kind, an empty
            // harvest year and no dates, which leaves the harvest-year and date clauses out of the
            // query.
            PeriodKind PeriodKindId = PeriodKind.Campaign;
            DateTime? startingDate = null;
            DateTime? endingDate = null;
            List<int> ActionStatusIds = new List<int>();

            if (IterationParameters != null)
            {
                // Every read casts IterationParameters to HarvestPlotsIterationParameters, so any
                // other parameter type throws an InvalidCastException here.
                SelectedPlotIds = ((HarvestPlotsIterationParameters)IterationParameters).SelectedPlotIds;
                HarvestYearId = ((HarvestPlotsIterationParameters)IterationParameters).HarvestYearId;
                PeriodKindId = (PeriodKind)((HarvestPlotsIterationParameters)IterationParameters).PeriodKindId;
                startingDate = ((HarvestPlotsIterationParameters)IterationParameters).StartingDate;
                endingDate = ((HarvestPlotsIterationParameters)IterationParameters).EndingDate;
                ActionStatusIds = ((HarvestPlotsIterationParameters)IterationParameters).ActionStatusIds;
            }

            if (!harvestId.IsNullOrEmpty())
            {
                // HarvestId is overwritten only for a non-empty id and otherwise keeps its
                // previous value; the query below uses the argument itself.
                HarvestId = harvestId.Value;
            }

            Progiciel.Data.Connect connection = Connect;
            try
            {

                string Query;
                // DISTINCT is needed because the joins through actions and harvest movements can
                // return the same plot once per action or movement. The domain, harvest, status
                // list and selected-plot filters always apply, so only plots listed in
                // SelectedPlotIds can come back; the clauses appended below depend on the
                // parameters.
                Query =
                         @"SELECT DISTINCT
	                                        PV.Plot.Id
                                        FROM
                                            PV.ActionSupport_Harvest
                                            INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport_Harvest.ActionId AND PV.Action.DomainId = PV.ActionSupport_Harvest.DomainId)
                                            INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport_Harvest.SupportId AND PV.Plot.DomainId = PV.ActionSupport_Harvest.DomainId)
                                            INNER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_Harvest.DomainId = PV.ActionSupport_HarvestMovement.DomainId AND PV.ActionSupport_Harvest.SupportId = PV.ActionSupport_HarvestMovement.SupportId AND PV.ActionSupport_Harvest.ActionId = PV.ActionSupport_HarvestMovement.ActionId AND PV.ActionSupport_Harvest.HarvestId = PV.ActionSupport_HarvestMovement.HarvestId)
                                            WHERE
	                                        PV.ActionSupport_Harvest.DomainId = @DomainId	                                        
	                                        AND
                                            PV.ActionSupport_Harvest.HarvestId = @HarvestId
                                            AND
	                                        PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds)
                                            AND
                                            PV.Plot.Id IN (Select Id From @SelectedPlotIds) ";
                // Each optional clause appended here has a matching parameter added further down
                // under the same condition; both must change together, or the command refers to an
                // undeclared parameter.
                if (deliveryThirdId.HasValue)
                {
                    Query += @"       AND 
                                            PV.ActionSupport_HarvestMovement.ThirdId = @DeliveryThirdId ";
                }
                // The harvest year and the date range exclude each other: for PeriodKind.Period
                // only the dates apply, and for any other kind only the harvest year does.
                // Example: Campaign with a harvest year adds the HarvestYearId clause, while
                // Period with only a starting date adds just StartingDate >= @StartingDate.
                if (!HarvestYearId.IsNullOrEmpty() && PeriodKindId != PeriodKind.Period)
                {
                    Query +=
                        @" AND
                                      PV.Plot.HarvestYearId = @HarvestYearId ";
                }

                if (PeriodKindId == PeriodKind.Period && startingDate.HasValue)
                {
                    Query +=
                         @" AND
                                      PV.Action.StartingDate >= @StartingDate ";
                }

                // The end bound is compared with the action's EndingDate, so with both dates set
                // an action must lie entirely inside the range.
                if (PeriodKindId == PeriodKind.Period && endingDate.HasValue)
                {
                    Query +=
                         @" AND
                                      PV.Action.EndingDate <= @EndingDate ";
                }
                SqlCommand command = connection.CreateSqlCommand(Query);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", harvestId.Value));
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", SelectedPlotIds));

                if (ActionStatusIds == null)
                {
                    // A null status list becomes a table holding the single value 1; a non-null
                    // list, even an empty one, is sent as it is.
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", new List<int> { 1 }));
                }
                else
                {
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", ActionStatusIds));
                }

                if (!HarvestYearId.IsNullOrEmpty() && PeriodKindId != PeriodKind.Period)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));
                }

                if (PeriodKindId == PeriodKind.Period && startingDate.HasValue)
                {
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", startingDate.Value));
                }

                if (PeriodKindId == PeriodKind.Period && endingDate.HasValue)
                {
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", endingDate.Value));
                }
                if (deliveryThirdId.HasValue)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DeliveryThirdId", deliveryThirdId.Value));
                }
                // Each row yields one plot id, and DISTINCT keeps the list free of repeats.
                using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        PlotIds.Add(reader.GetGuidFromDataReader("Id"));
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are handed to IterationExceptionHandler, and the method goes on with
                // the ids read so far.
                new IterationExceptionHandler().Analyze(exception, this);
            }

            // CycleIds is replaced only when plots were found; with none it keeps its earlier
            // content, and the returned 0 tells the caller.
            if (PlotIds.Count > 0)
            {
                CycleIds = PlotIds;
            }

            return PlotIds.Count;
        }

        /// <summary>
        /// Methode qui charge les données pour le report Harvest
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only the iteration named like this request is loaded here; others are routed through
            // NeedOtherIteration, and the method returns true in every case.
            if (e.Iteration.Name == Name)
            {
                try
                {
                    HarvestPlotsFilter filter;
                    BusinessResult rules = new BusinessResult();
                    List<Guid> plotIds = new List<Guid>();
                    List<SortedColumn> currentSortedColumn = null;
                    bool isCustomerObligatory = false;

                    if (IterationParameters != null)
                    {
                        currentSortedColumn = IterationParameters.SortedColumns;
                    }

                    // Explicitly selected ids win over the ids found by InitCycleFromHarvestId;
                    // with neither, an empty list goes to the filter.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        plotIds = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        plotIds = CycleIds;
                    }

                    // A delivery third counts only when it is set and not Guid.Empty; then the
                    // per-action-unit loader replaces the plain plot loader.
                    if (_deliveryThirdId.HasValue)
                    {
                        if (_deliveryThirdId != Guid.Empty)
                        {
                            isCustomerObligatory = true;
                        }
                    }

                    // The filter reads IterationParameters as HarvestPlotsIterationParameters
                    // only when they are set, like the sorted columns above.
                    filter = new HarvestPlotsFilter
                    {
                        HarvestPlotIds = plotIds,
                        HarvestId = HarvestId,
                        DeliveryThirdId = _deliveryThirdId,
                        IsCustomerObligatory = isCustomerObligatory
                    };
                    if (IterationParameters != null)
                    {
                        filter.ActionStatusIds = ((HarvestPlotsIterationParameters)IterationParameters).ActionStatusIds;
                        filter.PeriodKindId = ((HarvestPlotsIterationParameters)IterationParameters).PeriodKindId;
                        filter.StartingDate = ((HarvestPlotsIterationParameters)IterationParameters).StartingDate;
                        filter.EndingDate = ((HarvestPlotsIterationParameters)IterationParameters).EndingDate;
                    }
                    
                    if (filter.IsCustomerObligatory)
                    {
                        // Both loaders get the same filter and an ordering built by GetOrderBy
                        // from the iteration's sort descriptions and the parameters' sorted
                        // columns.
                        e.DataSource = HarvestDataAccessDalService.LoadHarvestActionUnitPlots(filter, GetOrderBy(e.Iteration.SortDescriptions, currentSortedColumn, this), null, rules);
                    }
                    else
                    {
                        e.DataSource = HarvestDataAccessDalService.LoadHarvestPlots(filter, GetOrderBy(e.Iteration.SortDescriptions, currentSortedColumn, this), null, rules);
                    }
                }
                catch (Exception exception)
                {
                    new IterationExceptionHandler().Analyze(exception, this);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }

            return true;
        }

        #endregion
    }
}
