/*
 * Finds and loads the harvest movement records of one harvest for the report.
 * InitCycleWithParameters takes the harvest id from the enclosing harvest iteration's "IDT" column
 * and the farm id from a farm iteration's "EXPLOIT_IDT" column. InitCycle then runs a SQL query
 * for the ids of movements on completed actions of that harvest, limited to the harvest year, the
 * selected plots and, if known, the farm, and stores them as CycleIds. NeedIterationData passes
 * SelectedIds or those CycleIds in a HarvestMovementsFilter to
 * DataAccessDalService.LoadHarvestMovements, ordered by the iteration's sort descriptions and the
 * parameters' sorted columns.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Data.FormatState;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class HarvestMovementsIterationRequest : IterationRequestBase
    {
        #region Attributes
        #endregion

        #region Properties

        public override string Name { get { return StaticName; } }

        public static string StaticName { get { return "Mouvements_recolte"; } }

        #endregion
        #region Methods

        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;

            // Both ids start as Guid.Empty and keep that value when their parent is missing; an
            // empty farm drops the farm condition, while an empty harvest id is still bound as
            // @HarvestId.
            Guid farmId = Guid.Empty;
            Guid harvestId = Guid.Empty;

            // The harvest must be a parent of this iteration, while the farm is found with
            // GetIterationInTree.
            var parentIteration = GetParentIterationInTree(HarvestIterationRequest.StaticName, iteration);
            var parentFarmIteration = GetIterationInTree(FarmIterationRequest.StaticName, iteration);

            if (parentFarmIteration != null)
            {
                farmId = (Guid)parentFarmIteration.CurrentDataRecord["EXPLOIT_IDT"];
            }

            if (parentIteration != null)
            {
                harvestId = (Guid)parentIteration.CurrentDataRecord["IDT"];
            }

            this.InitCycle(harvestId, farmId);
        }

        /// <summary>
        /// Returns the number of movement ids found. SelectedIds is always cleared, but when the
        /// count is 0, CycleIds keeps its previous content.
        /// </summary>
        public int InitCycle(Guid? harvestId, Guid farmId)
        {
            SelectedIds = null;
            var cycleIds = new List<Guid>();
            BusinessResult businessResult = new BusinessResult();
            List<Guid> plotIds = null;
            Guid harvestYearId = Guid.Empty;
            // Without parameters, plotIds stays null and the harvest year stays Guid.Empty, yet
            // both are still bound below.
            if (this.IterationParameters != null)
            {
                plotIds = ((HarvestMovementsIterationParameters)IterationParameters).SelectedPlotIds;
                harvestYearId = ((HarvestMovementsIterationParameters)IterationParameters).HarvestYearId;
            }

            // Joins the harvest support rows to their action, plot and movements on shared domain,
            // support, action and harvest keys. Only actions with the Done status count, and the
            // plot must match the harvest year and appear in @SelectedPlotIds, so an empty plot
            // list returns no rows.
            var sqlCommandText = @"SELECT 
	                                        PV.ActionSupport_HarvestMovement.Id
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
                                            PV.Plot.Id IN (Select Id From @SelectedPlotIds) ";

            // The farm clause and its parameter are added under the same test, keeping text and
            // parameters in step.
            if (!farmId.IsNullOrEmpty())
            {
                sqlCommandText += " AND PV.Plot.FarmId = @FarmId ";
            }

            // Grouping by movement id returns each movement once even when several plots share a
            // support; for example, two plots on one support with one movement give two joined
            // rows but one id.
            sqlCommandText += @"
                                            GROUP BY PV.ActionSupport_HarvestMovement.Id
                                            ";
            
            // The session runs on this request's Connect and is completed only when the business
            // result reports success.
            using (var unitWork = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, businessResult))
            {
                using (var sqlCommand = unitWork.CreateSqlCommand(sqlCommandText))
                {

                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", (Guid)harvestId));
                    // The Done status is sent as its int value.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)ActionStatusKind.Done));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                    if (!farmId.IsNullOrEmpty())
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", (Guid)farmId));
                    }
                    
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", plotIds));

                    using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            cycleIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                        }
                    }
                }
                if (businessResult.IsSuccess)
                {
                    unitWork.Complete();
                }
            }

            // With no rows, the previous CycleIds are kept rather than emptied.
            if (cycleIds.Count > 0)
            {
                CycleIds = cycleIds;
            }
            return cycleIds.Count;
        }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    HarvestMovementsFilter filter;
                    BusinessResult businessResult = new BusinessResult();
                    List<Guid> harvestMovementMapIds = new List<Guid>();
                    List<SortedColumn> requestSortedColumns = null;
                    // Sorted columns come from the parameters when present; otherwise ordering
                    // relies on the iteration's sort descriptions alone.
                    if (IterationParameters != null)
                    {
                        requestSortedColumns = IterationParameters.SortedColumns;
                    }

                    // Explicit selections take priority over the ids found in InitCycle; when both
                    // are empty the filter receives an empty list.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        harvestMovementMapIds = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        harvestMovementMapIds = CycleIds;
                    }

                    filter = new HarvestMovementsFilter { ActionSupportHarvestMovementIds = harvestMovementMapIds };
                    e.DataSource = DataAccessDalService.LoadHarvestMovements(filter, GetOrderBy(e.Iteration.SortDescriptions, requestSortedColumns), null, businessResult);
                }
                catch (Exception exc)
                {
                    IterationExceptionHandler handler = new IterationExceptionHandler();
                    handler.Analyze(exc, this);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }
            // Always returns true; load failures are passed to IterationExceptionHandler instead.
            return true;
        }

        #endregion
    }
}
