/*
 * Supplies the rows for the "Code_ilot_interventions" report iteration, pairing plot block numbers
 * with the actions attached to those plots' supports. InitCycleWithParameters takes the farm id
 * from an enclosing farm iteration and calls InitCycleFromFarmId, which builds a SQL query
 * filtered by domain and, where supplied, by farm, harvest year and selected plots, and stores the
 * action ids in CycleIds. NeedIterationData reads neither CycleIds nor SelectedIds; it rebuilds a
 * BlockNumberActionFilter from the farm iteration and the iteration parameters and loads the data
 * through DataAccessDalService.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Data.FormatState;
using DALFilters = PV.Engine.Entities.Printing.DalFilters;
using System.Linq;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using System.Data;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class BlockNumberActionIterationRequest : IterationRequestBase
    {
        public override string Name => StaticName;

        public static string StaticName => "Code_ilot_interventions";

        /// <summary>
        /// Unlike the other requests here there is no fallback through a farm calculated properties
        /// iteration; without a farm parent, idForDataContext stays null and no query runs.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            var farmIteration = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (farmIteration != null)
            {

                idForDataContext = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
                InitCycleFromFarmId(idForDataContext);
            }
        }

        public int InitCycleFromFarmId(Guid? farmId)
        {
            SelectedIds = null;
            var blockNumberActionIds = new List<Guid>();
            List<Guid> selectedPlotIds = null;
            Guid? harvestYearId = null;
            // Without iteration parameters, the plot and harvest-year conditions are both left out
            // of the query.
            if (IterationParameters != null)
            {
                selectedPlotIds = (this.IterationParameters as BlockNumberActionIterationParameters).SelectedPlotIds;
                harvestYearId = (this.IterationParameters as BlockNumberActionIterationParameters).HarvestYearId;
            }

            var connect = Connect;
            try
            {
                // The query starts with only the domain condition; each optional clause is
                // appended below, and the same test guards its matching parameter further down so
                // the SQL never names a parameter that was not added.
                var guery = @"SELECT
                                            PV.Plot.BlockNumber,
                                            PV.Action.Id
                                        FROM
                                            PV.Plot
                                            INNER JOIN PV.ActionSupport ON (PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.ActionSupport.DomainId = PV.Plot.DomainId)
                                            INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
                                        WHERE
                                            PV.Plot.DomainId = @DomainId ";
                if (!GuidHelper.IsNullOrEmpty(farmId))
                {
                    guery += " AND PV.Plot.FarmId = @FarmId ";
                }
                if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                {
                    guery += " AND PV.Plot.HarvestYearId = @HarvestYearId ";
                }
                if (selectedPlotIds != null && selectedPlotIds.Count > 0)
                {
                    // The selected plot ids are sent as a table-valued parameter and matched
                    // through its Id column.
                    guery += " AND PV.Plot.Id IN (Select Id From @PlotIds) ";
                }
                // Rows are grouped by block number and action, so an action on plots in two
                // different blocks gives two rows and its id is added to the list twice.
                guery += " GROUP BY PV.Plot.BlockNumber, PV.Action.Id ";

                var command = connect.CreateSqlCommand(guery);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                if (!GuidHelper.IsNullOrEmpty(farmId))
                {
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                }
                if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                {
                    // harvestYearId.Value is read only after the guard above has ruled out null.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));
                }
                if (selectedPlotIds != null && selectedPlotIds.Any())
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", selectedPlotIds));
                }
                using (var reader = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        blockNumberActionIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                new IterationExceptionHandler().Analyze(ex, this);
            }

            // An empty result leaves CycleIds unchanged; the count returned is the number of rows
            // read, duplicates included.
            if (blockNumberActionIds.Count > 0)
            {
                CycleIds = blockNumberActionIds;
            }
            return blockNumberActionIds.Count;
        }
        /// <summary>
        /// Returns true on every path that completes, passing requests for other iteration names to
        /// NeedOtherIteration.
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (Equals(e.Iteration.Name, Name))
            {
                try
                {
                    var result = new BusinessResult();
                    List<Guid> selectedPlotIds = null;
                    Guid? harvestYearId = null;
                    // farmId stays Guid.Empty when there is no enclosing farm iteration and is
                    // passed to the filter as is.
                    var farmId = Guid.Empty;
                    var farmIteration = GetParentIterationInTree(FarmIterationRequest.StaticName, e.Iteration);
                    if (farmIteration != null)
                        farmId = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
                    if (IterationParameters != null)
                    {
                        selectedPlotIds = (this.IterationParameters as BlockNumberActionIterationParameters).SelectedPlotIds;
                        harvestYearId = (this.IterationParameters as BlockNumberActionIterationParameters).HarvestYearId;
                    }

                    var filter = new BlockNumberActionFilter()
                    {
                        SelectedPlotIds = selectedPlotIds,
                        HarvestYearId = harvestYearId,
                        FarmId = farmId
                    };
                    e.DataSource = new DataAccessDalService().LoadBlockNumberActions(filter, null, result);
                }
                catch (Exception ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }
            return true;
        }
    }
}
