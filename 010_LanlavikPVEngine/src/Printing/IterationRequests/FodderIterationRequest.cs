/*
 * Supplies the rows for the "Fourrage" report iteration from the PV.Fodder table.
 * InitCycleWithParameters finds the current farm, either as a parent farm iteration or, under a
 * farm calculated properties iteration, through GetIterationInTree, and passes its id with the
 * harvest year from FodderIterationParameters to InitCycleFromFarmId. That method clears
 * SelectedIds and stores the matching fodder ids in CycleIds, which NeedIterationData later sends
 * to DataAccessDalService.LoadFodder. Requests for other iteration names go to NeedOtherIteration.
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
using PV.Engine.Entities.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using System.Data;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class FodderIterationRequest : IterationRequestBase
    {
        public override string Name => StaticName;

        public static string StaticName => "Fourrage";

        /// <summary>
        /// Returns true on every path that completes; an exception while loading goes to
        /// IterationExceptionHandler and e.DataSource is then not assigned.
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    var filter = new DALFilters.FodderPrintingFilter();
                    var result = new BusinessResult();
                    List<SortedColumn> orderBy = null;
                    var selectedIds = new List<Guid>();
                    // Explicit selections win over the cycle computed from the farm: SelectedIds
                    // [x] with CycleIds [a, b] gives a filter of [x]; with both null or empty the
                    // filter gets an empty list.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        selectedIds = SelectedIds;

                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        selectedIds = CycleIds;
                    }
                    filter.FodderIds = selectedIds;

                    e.DataSource = new DataAccessDalService().LoadFodder(filter, IterationRequestBase.GetOrderBy(e.Iteration.SortDescriptions, orderBy, this), null, result);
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

        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // idForDataContext is the farm id from the farm record's EXPLOIT_IDT column, or null
            // when no farm iteration is reached.
            idForDataContext = null;
            var farmIteration = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (farmIteration != null)
            {
                idForDataContext = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
                var harvestYearId = (this.IterationParameters as FodderIterationParameters).HarvestYearId;
                InitCycleFromFarmId(idForDataContext, harvestYearId);
            }
            else
            {
                // Reached when no farm iteration is a parent; the farm is then looked up through
                // GetIterationInTree, and nothing is set if it is not found.
                if (IterationRequestBase.GetParentIterationInTree(FarmCalculatedPropertiesIterationRequest.StaticName, iteration) != null)
                {
                    farmIteration = IterationRequestBase.GetIterationInTree(FarmIterationRequest.StaticName, iteration);
                    if (farmIteration != null)
                    {
                        idForDataContext = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
                        var harvestYearId = (this.IterationParameters as FodderIterationParameters).HarvestYearId;
                        InitCycleFromFarmId(idForDataContext, harvestYearId);
                    }
                }
            }
        }

        /// <summary>
        /// Filters on farm, harvest year and domain together; ids are kept in the order the reader
        /// returns them and the number read is returned.
        /// </summary>
        public int InitCycleFromFarmId(Guid? farmId, Guid? harvestYearId)
        {
            SelectedIds = null;

            var fodderIds = new List<Guid>();

            try
            {
                var connect = Connect;
                var guery = @"SELECT
                                        PV.Fodder.Id AS FodderId
                                    FROM
                                        PV.Fodder
                                    WHERE
                                        PV.Fodder.FarmId = @FarmId
                                        AND
                                        PV.Fodder.HarvestYearId = @HarvestYearId
                                        AND
                                        PV.Fodder.DomainId = @DomainId ; ";
                var command = connect.CreateSqlCommand(guery);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId));
                // The using block disposes the reader when reading ends or throws, before the
                // catch below runs.
                using (var reader = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        fodderIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "FodderId"));
                    }
                }
            }
            catch (Exception ex)
            {
                new IterationExceptionHandler().Analyze(ex, this);
            }

            // A farm and year with no fodder rows leaves CycleIds holding whatever an earlier call
            // stored.
            if (fodderIds.Count > 0)
            {
                CycleIds = fodderIds;
            }
            return fodderIds.Count;
        }
    }
}
