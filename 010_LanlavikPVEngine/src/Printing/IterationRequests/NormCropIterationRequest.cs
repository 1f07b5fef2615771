/*
 * Supplies the rows for the "Culture_norme" report iteration: the norm crops used by a farm's
 * plots in a given harvest year. InitCycleWithParameters finds the farm, as a parent farm
 * iteration or, under a farm calculated properties iteration, through GetIterationInTree, and
 * calls InitCycleFromFarmId with the harvest year from NormCropIterationParameters. That query
 * fills CycleIds and clears SelectedIds; NeedIterationData later loads the selected or cycle ids
 * through DataAccessDalService.LoadNormCrop. NormCropCalculatedPropertiesIterationRequest, when
 * nested under this iteration, reads ID_UNIQUE from its current record.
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
    public class NormCropIterationRequest : IterationRequestBase
    {
        public override string Name => StaticName;

        public static string StaticName => "Culture_norme";

        /// <summary>
        /// Returns true on every path that completes, after either loading this iteration's data or
        /// handing the request to NeedOtherIteration.
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    var filter = new DALFilters.NormCropPrintingFilter();
                    var result = new BusinessResult();
                    List<SortedColumn> orderBy = null;
                    var selectedIds = new List<Guid>();
                    // Order of preference: non-empty SelectedIds, then non-empty CycleIds, then an
                    // empty list.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        selectedIds = SelectedIds;

                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        selectedIds = CycleIds;
                    }
                    filter.NormCropIds = selectedIds;

                    // Sort order is whatever GetOrderBy derives from the iteration's sort
                    // descriptions, starting from a null orderBy.
                    e.DataSource = new DataAccessDalService().LoadNormCrop(filter, IterationRequestBase.GetOrderBy(e.Iteration.SortDescriptions, orderBy, this), null, result);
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
        /// lIteration holds the farm iteration under either route; idForDataContext is its
        /// EXPLOIT_IDT value, or null when neither route finds one.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Iteration lIteration = IterationRequestBase.GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (lIteration != null)
            {
                idForDataContext = (Guid)lIteration.CurrentDataRecord["EXPLOIT_IDT"];
                var harvestYearId = (this.IterationParameters as NormCropIterationParameters).HarvestYearId;
                InitCycleFromFarmId(idForDataContext, harvestYearId);
            }
            else
            {
                if (IterationRequestBase.GetParentIterationInTree(FarmCalculatedPropertiesIterationRequest.StaticName, iteration) != null)
                {
                    lIteration = IterationRequestBase.GetIterationInTree(FarmIterationRequest.StaticName, iteration);
                    if (lIteration != null)
                    {
                        idForDataContext = (Guid)lIteration.CurrentDataRecord["EXPLOIT_IDT"];
                        var harvestYearId = (this.IterationParameters as NormCropIterationParameters).HarvestYearId;
                        InitCycleFromFarmId(idForDataContext, harvestYearId);
                    }
                }
            }
        }

        /// <summary>
        /// Norm crops are not matched to the farm directly; they are reached through the farm's
        /// plots and their PlotPER rows.
        /// </summary>
        public int InitCycleFromFarmId(Guid? farmId, Guid? harvestYearId)
        {
            SelectedIds = null;

            var normCropIds = new List<Guid>();

            try
            {
                var connect = Connect;
                // DISTINCT keeps one row per norm crop, so three plots of the same norm crop add
                // its id once.
                var guery = @"SELECT DISTINCT
                                        PV.PlotPER.NormCropId as NormCropId
                                    FROM
                                        PV.Plot
                                        INNER JOIN PV.PlotPER ON (PV.PlotPER.PlotPERId = PV.Plot.Id AND PV.PlotPER.DomainId = PV.Plot.DomainId)
                                    WHERE
                                        PV.Plot.FarmId = @FarmId
                                        AND
                                        PV.Plot.HarvestYearId = @HarvestYearId
                                        AND
                                        PV.Plot.DomainId = @DomainId ; ";
                var command = connect.CreateSqlCommand(guery);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId));
                using (var reader = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        normCropIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "NormCropId"));
                    }
                }
            }
            catch (Exception ex)
            {
                new IterationExceptionHandler().Analyze(ex, this);
            }

            // If nothing matches, or the query fails before any row is read, CycleIds keeps its
            // earlier value and 0 is returned.
            if (normCropIds.Count > 0)
            {
                CycleIds = normCropIds;
            }
            return normCropIds.Count;
        }
    }

}
