/*
 * Finds the harvests in a harvest year that have completed-action movements with no third, and
 * loads them for a report iteration. InitCycleWithParameters takes the harvest year id from the
 * parent harvest-year iteration and calls InitCycleFromHarvestYearId, which runs the query and
 * stores the harvest ids in CycleIds. NeedIterationData then loads the harvest rows for those ids
 * through a HarvestDalFilter. The plots and calculated-properties requests for harvests without
 * delivery third look up this request's iteration by its StaticName as their parent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using PV.Engine.Entities.Printing;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using IC.Core.Annotations;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Common;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.IterationParameters;


namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    [UsedImplicitly]
    /// <summary>
    /// Request which loads the Harvest with not third in order to print it
    /// </summary>
    public class HarvestWithoutDeliveryThirdIterationRequest : IterationRequestBase
    {
        #region Properties

        [UsedImplicitly]
        new public static string StaticName
        {
            get { return "Produit_recolte_sans_client_livre"; }
        }

        [UsedImplicitly]
        public override string Name
        {
            get { return StaticName; }
        }

        #endregion

        #region Methods


        public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // The parent harvest-year record's IDT column gives the harvest year to search; with
            // no such parent nothing runs and CycleIds is unchanged.
            Reporting.Data.ReportDescription.Iteration currentIteration = GetParentIterationInTree(HarvestYearIterationRequest.StaticName, iteration);
            if (currentIteration != null)
            {
                idForDataContext = (Guid)currentIteration.CurrentDataRecord["IDT"];
                InitCycleFromHarvestYearId(idForDataContext);

            }
        }
        /// <summary>
        /// Methode qui charge un Harvest sans client livrer en fonction de l'harvestYearId
        /// </summary>
        public int InitCycleFromHarvestYearId(Guid? harvestYearId)
        {
            // Clearing SelectedIds makes NeedIterationData use the CycleIds found here.
            SelectedIds = null;
            List<Guid> HarvestIds = new List<Guid>();
            List<Guid> SelectedPlotIds = null;
            if (IterationParameters != null)
            {
                // Here the parameters are read as HarvestIterationParameters, and only their
                // selected plots are used.
                SelectedPlotIds = ((HarvestIterationParameters)IterationParameters).SelectedPlotIds;
            }

            Progiciel.Data.Connect connection = Connect;
            try
            {
                // Joins each completed action of the harvest year to its supports, their harvest
                // movements and the plots on those supports, and keeps only movements whose
                // ThirdId IS NULL; the harvest year is matched on the action, not on the plot.
                string Query = @"SELECT
	                                        PV.ActionSupport_HarvestMovement.HarvestId
                                        FROM
                                            PV.Action
                                            INNER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
                                            INNER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_HarvestMovement.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_HarvestMovement.SupportId = PV.ActionSupport.SupportId)
                                            INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
                                        WHERE
	                                        PV.Action.DomainId = @DomainId	                                        
	                                        AND
	                                        PV.Action.ActionStatusId = @ActionStatusId
	                                        AND
	                                        PV.Action.HarvestYearId = @HarvestYearId
                                            AND
                                            PV.ActionSupport_HarvestMovement.ThirdId IS NULL ";
                // The plot restriction is optional: a null or empty selection keeps all plots. The
                // table parameter is added only under the same condition, so the query and its
                // parameters stay matched.
                if (SelectedPlotIds != null && SelectedPlotIds.Any())
                {
                    Query +=
                        @" AND
                                      PV.Plot.Id IN (Select Id From @SelectedPlotIds) ";
                }
                // GROUP BY makes each harvest appear once even when many actions, supports or
                // movements refer to it.
                Query +=
                        @" GROUP BY PV.ActionSupport_HarvestMovement.HarvestId ; ";

                SqlCommand command = connection.CreateSqlCommand(Query);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)ActionStatus.Completed));
                // harvestYearId.Value needs a non-null id; InitCycleWithParameters passes one only
                // after reading it from the parent record.
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));
                if (SelectedPlotIds != null && SelectedPlotIds.Any())
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", SelectedPlotIds));
                }

                using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        HarvestIds.Add(reader.GetGuidFromDataReader("HarvestId"));
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures go to IterationExceptionHandler, and the ids read so far are kept.
                new IterationExceptionHandler().Analyze(exception, this);
            }

            // CycleIds changes only when at least one harvest was found; the returned count tells
            // the caller whether any were.
            if (HarvestIds.Count > 0)
            {
                CycleIds = HarvestIds;
            }

            return HarvestIds.Count;
        }


        /// <summary>
        /// Methode qui charge les données pour le report Harvest sans client livrer
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    HarvestDalFilter filter;
                    BusinessResult rules = new BusinessResult();
                    List<Guid> harvestIds = new List<Guid>();
                    List<SortedColumn> currentSortedColumn = null;

                    if (IterationParameters != null)
                    {
                        currentSortedColumn = IterationParameters.SortedColumns;
                    }

                    // SelectedIds win over CycleIds; with neither, the filter gets an empty list.
                    if (SelectedIds != null && SelectedIds.Count > 0)

                    {
                        harvestIds = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        harvestIds = CycleIds;
                    }

                    // Only harvest ids are filtered on; the ordering comes from GetOrderBy with
                    // the iteration's sort descriptions and the parameters' sorted columns.
                    filter = new HarvestDalFilter
                    {
                        HarvestIds = harvestIds
                    };

                    e.DataSource = HarvestDataAccessDalService.LoadHarvest(filter, GetOrderBy(e.Iteration.SortDescriptions, currentSortedColumn, this), null, rules);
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
