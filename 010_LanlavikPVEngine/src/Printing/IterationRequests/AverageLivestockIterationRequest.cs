/*
 * Supplies the rows for the "Effectif_animaux" report iteration. InitCycleWithParameters runs
 * first: it reads the farm id from an enclosing farm iteration's current record and, with the
 * harvest year from the iteration parameters, queries the matching average livestock ids into
 * CycleIds while clearing SelectedIds. NeedIterationData then answers data requests for this
 * iteration by loading those ids through DataAccessDalService, and hands requests for other
 * iteration names to NeedOtherIteration. Exceptions in both steps are caught and given to
 * IterationExceptionHandler.Analyze rather than rethrown here.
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
    public class AverageLivestockIterationRequest : IterationRequestBase
    {
        public override string Name => StaticName;

        public static string StaticName => "Effectif_animaux";

        /// <summary>
        /// Answers a data request only when it targets this iteration by name, otherwise passes it
        /// on; returns true on every path that completes, including after a caught exception.
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    var filter = new DALFilters.AverageLivestockPrintingFilter();
                    var result = new BusinessResult();
                    List<SortedColumn> orderBy = null;
                    var selectedIds = new List<Guid>();
                    // Ids come from SelectedIds when it holds any, else from CycleIds, else an
                    // empty list; for example SelectedIds null and CycleIds [a, b] gives a filter
                    // of [a, b].
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        selectedIds = SelectedIds;

                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        selectedIds = CycleIds;
                    }
                    filter.AverageLivestockIds = selectedIds;

                    // orderBy starts null, so the ordering is whatever GetOrderBy builds from the
                    // iteration's sort descriptions; e.DataSource is only assigned if the load
                    // returns without throwing.
                    e.DataSource = new DataAccessDalService().LoadAverageLivestock(filter, IterationRequestBase.GetOrderBy(e.Iteration.SortDescriptions, orderBy, this), null, result);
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

        /// <summary>
        /// idForDataContext stays null when neither route finds a farm iteration, and CycleIds is
        /// then left untouched.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            var farmIteration = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (farmIteration != null)
            {
                idForDataContext = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
                var harvestYearId = (this.IterationParameters as AverageLivestockIterationParameters).HarvestYearId;
                InitCycleFromFarmId(idForDataContext, harvestYearId);
            }
            else
            {
                // Fallback when no farm iteration is a parent but a farm calculated properties
                // iteration is: the farm iteration is then found with GetIterationInTree instead
                // of GetParentIterationInTree.
                if (IterationRequestBase.GetParentIterationInTree(FarmCalculatedPropertiesIterationRequest.StaticName, iteration) != null)
                {
                    farmIteration = IterationRequestBase.GetIterationInTree(FarmIterationRequest.StaticName, iteration);
                    if (farmIteration != null)
                    {
                        idForDataContext = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
                        var harvestYearId = (this.IterationParameters as AverageLivestockIterationParameters).HarvestYearId;
                        InitCycleFromFarmId(idForDataContext, harvestYearId);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of ids read, which is 0 when the query fails before any row since the
        /// exception is handled inside.
        /// </summary>
        public int InitCycleFromFarmId(Guid? farmId, Guid? harvestYearId)
        {
            // Clearing SelectedIds makes NeedIterationData fall back to CycleIds for this cycle.
            SelectedIds = null;

            var averageLivestockIds = new List<Guid>();

            try
            {
                var connect = Connect;
                var guery = @"SELECT
                                        PV.AverageLivestock.Id AS AverageLivestockId
                                    FROM
                                        PV.AverageLivestock
                                    WHERE
                                        PV.AverageLivestock.FarmId = @FarmId
                                        AND
                                        PV.AverageLivestock.HarvestYearId = @HarvestYearId
                                        AND
                                        PV.AverageLivestock.DomainId = @DomainId ; ";
                var command = connect.CreateSqlCommand(guery);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // Both ids go in as nullable parameters; under standard SQL null comparison a null
                // id matches no row, so the list stays empty.
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId));
                using (var reader = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        averageLivestockIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "AverageLivestockId"));
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                new IterationExceptionHandler().Analyze(ex, this);
            }

            // CycleIds is only replaced when rows were found, so an empty result keeps the
            // previous cycle's ids: a farm with 3 rows followed by one with 0 still leaves the 3
            // ids.
            if (averageLivestockIds.Count > 0)
            {
                CycleIds = averageLivestockIds;
            }
            return averageLivestockIds.Count;
        }
    }
}
