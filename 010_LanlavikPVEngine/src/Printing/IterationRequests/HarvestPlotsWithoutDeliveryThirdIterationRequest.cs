/*
 * Lists the plots of one harvest whose harvest movements have no third, and loads their rows for a
 * report iteration. InitCycleWithParameters takes the harvest id from the enclosing
 * harvest-without-delivery-third iteration and calls InitCycleFromHarvestId. That method queries
 * completed actions of the harvest in the chosen harvest year and on the selected plots, and
 * stores the plot ids in CycleIds. NeedIterationData then builds a HarvestPlotsFilter from those
 * ids and HarvestId and always uses the per-action-unit loader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using IC.Core.Annotations;
using Lanlavik.Data;
using Lanlavik.Data.DbTools;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    [UsedImplicitly]
    /// <summary>
    /// Request which loads the Harvest Plots without delivery customer in order to print it
    /// </summary>
    public class HarvestPlotsWithoutDeliveryThirdIterationRequest : IterationRequestBase
    {

        #region Properties

        /// <summary>
        /// Backs HarvestId; InitCycleFromHarvestId sets it from a non-empty harvest id, and
        /// NeedIterationData reads it when building the filter.
        /// </summary>
        private Guid _harvestId;

        [UsedImplicitly]
        new public static string StaticName
        {
            // NeedIterationData answers only the iteration with this name; other names go to
            // NeedOtherIteration.
            get { return "Produit_recolte_parcelles_sans_client_livre"; }
        }

        [UsedImplicitly]
        public override string Name
        {
            get { return StaticName; }
        }

        /// <summary>
        /// Id de la récolte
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
            // The parent must be the harvest-without-delivery-third iteration, whose current
            // record's IDT column is the harvest id. With no such parent nothing is queried and
            // CycleIds is left unchanged.
            Reporting.Data.ReportDescription.Iteration currentIteration = GetParentIterationInTree(HarvestWithoutDeliveryThirdIterationRequest.StaticName, iteration);
            if (currentIteration != null)
            {
                idForDataContext = (Guid)currentIteration.CurrentDataRecord["IDT"];
                InitCycleFromHarvestId(idForDataContext);

            }
        }

        /// <summary>
        /// Methode qui charge les plots d'un harvest
        /// </summary>
        public int InitCycleFromHarvestId(Guid? harvestId)
        {
            // Clearing SelectedIds lets NeedIterationData use the CycleIds found here.
            SelectedIds = null;
            List<Guid> PlotIds = new List<Guid>();
            List<Guid> SelectedPlotIds = null;
            // Without IterationParameters the harvest year stays Guid.Empty and the selected plot
            // list stays null, and both are still sent to the query, which filters on them
            // unconditionally.
            Guid HarvestYearId = Guid.Empty;

            if (IterationParameters != null)
            {
                // The parameters are read as HarvestPlotsIterationParameters, the same type the
                // plots request with a delivery third uses, but only the selected plots and the
                // harvest year are taken.
                SelectedPlotIds = ((HarvestPlotsIterationParameters)IterationParameters).SelectedPlotIds;
                HarvestYearId = ((HarvestPlotsIterationParameters)IterationParameters).HarvestYearId;
            }

            if (!harvestId.IsNullOrEmpty())
            {
                HarvestId = harvestId.Value;
            }

            Progiciel.Data.Connect connection = Connect;
            try
            {
                // Unlike the delivery-third variant, every filter is fixed: completed actions
                // only, the given harvest year, the selected plots and movements whose ThirdId IS
                // NULL. DISTINCT removes repeats when several actions or movements touch one plot.
                string Query = @"SELECT DISTINCT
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
	                                        PV.Action.ActionStatusId = @ActionStatusId
	                                        AND
	                                        PV.Plot.HarvestYearId = @HarvestYearId 
                                            AND
                                            PV.Plot.Id IN (Select Id From @SelectedPlotIds)
                                            AND 
                                            PV.ActionSupport_HarvestMovement.ThirdId IS NULL ";
                SqlCommand command = connection.CreateSqlCommand(Query);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", harvestId.Value));
                // The status is fixed to ActionStatus.Completed instead of coming from the
                // parameters.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)ActionStatus.Completed));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", SelectedPlotIds));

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
                // Errors go to IterationExceptionHandler, and the method then continues with
                // whatever ids were read.
                new IterationExceptionHandler().Analyze(exception, this);
            }

            // CycleIds is replaced only when at least one plot was found; the count is returned
            // either way.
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
            if (e.Iteration.Name == Name)
            {
                try
                {
                    HarvestPlotsFilter filter;
                    BusinessResult rules = new BusinessResult();
                    List<Guid> plotIds = new List<Guid>();
                    List<SortedColumn> currentSortedColumn = null;

                    if (IterationParameters != null)
                    {
                        currentSortedColumn = IterationParameters.SortedColumns;
                    }

                    // Explicit SelectedIds take precedence over CycleIds; with neither, an empty
                    // list goes to the filter.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        plotIds = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        plotIds = CycleIds;
                    }

                    // IsCustomerObligatory is always true here, so the per-action-unit loader is
                    // used, and no delivery third is set on the filter.
                    filter = new HarvestPlotsFilter
                    {
                        HarvestPlotIds = plotIds,
                        HarvestId = HarvestId,
                        IsCustomerObligatory = true
                    };

                    e.DataSource = HarvestDataAccessDalService.LoadHarvestActionUnitPlots(filter, GetOrderBy(e.Iteration.SortDescriptions, currentSortedColumn, this), null, rules);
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
