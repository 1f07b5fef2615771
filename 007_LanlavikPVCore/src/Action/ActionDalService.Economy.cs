/*
 * Works out which plots need their crop and variety updated after sowing actions are saved, and
 * provides the data-access queries behind the economy features of actions.
 * UpdateActionPlotDependency keeps only the sowing actions, loads plot data for them through
 * ActionPlotDependencyLoadData, and hands the resulting plots to
 * PlotDalService.UpdateCropVarietyPlots. GetUpdatableDependencyPlot builds those plot objects from
 * the sowing and plot rows it is given. The remaining methods each open a DataAccessSession on the
 * caller's connection and run one parameterised query scoped to the current domain. Each session
 * is completed only when the shared BusinessResult is still successful.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common;

using Microsoft.Data.SqlClient;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Printing.DalFilters;
using System.Transactions;

#endregion

namespace Lanlavik.PV.Core.Action
{
    using Fertilizing = Lanlavik.PV.Common.Fertilizing;

    public partial class ActionDalService
    {
        /// <summary>
        /// Turns the action-plot links of sowing actions into Plot objects that carry the crop,
        /// ferti crop, variety, image and location to write back. Two cases are handled. A plot
        /// with no crop gets a crop inferred from the sown species. A plot that has a crop but no
        /// variety gets the sown variety, provided the species allows that crop.
        /// cropsBotanicalSpecies maps a botanical species id to the set of (CropId, FertiCropId)
        /// pairs it can be grown as.
        /// </summary>
        private static PlotCollection GetUpdatableDependencyPlot(ActionCollection actions, List<ActionPlotDependencySeed> oneSowingActions, List<ActionPlotDependencyPlot> noCropPlots, Dictionary<int, HashSet<(Guid CropId, Guid FertiCropId)>> cropsBotanicalSpecies)
        {
            var plots = new PlotCollection();
            // Sets give constant-time membership tests inside the loop, which runs once per
            // action-plot link.
            HashSet<Guid> noCropPlotIds = new(noCropPlots.Select(noCropPlotId => noCropPlotId.PlotId));
            HashSet<Guid> SowingActions = new(oneSowingActions.Select(oneSowingActionsActionId => oneSowingActionsActionId.ActionId));
            // Actions with a null ActionPlots are skipped, so SelectMany never enumerates null. A
            // plot linked from several actions appears once per link.
            var plotIdsDistinct = actions
                .Where(x => x.ActionPlots != null)
                .SelectMany(action => action.ActionPlots);

            foreach (var actionPlot in plotIdsDistinct)
            {
                // Only links whose action is in oneSowingActions are processed, so the later First
                // calls keyed on ActionId always find a row.
                if (SowingActions.Contains(actionPlot.ActionId))
                {
                    // This is a lazy query, so it is re-evaluated on each use below. It yields the
                    // rows of noCropPlots for this plot, or nothing if the plot has none.
                    var crops = noCropPlots.Where(item => item.PlotId == actionPlot.PlotId);

                    var oneSowingActionSupplyId = oneSowingActions.First(item => item.ActionId == actionPlot.ActionId).SupplyId;


                     // Looks up the sowing row by the supply found above. It is the first row in
                     // the list with that SupplyId, which may belong to another action using the
                     // same supply.
                     ActionPlotDependencySeed actionPlotSowing = oneSowingActions.Find(item => item.SupplyId == oneSowingActionSupplyId);

                    // First case: the plot is listed and its first row has an empty CropId, so the
                    // crop must be inferred from the sown species.
                    if (noCropPlotIds.Contains(actionPlot.PlotId) &&
                        GuidHelper.IsNullOrEmpty(crops.Select(item => item.CropId).FirstOrDefault()))
                    {
                        // Every nested object is allocated up front so that later property
                        // assignments and the update code never meet a null PlotCrop,
                        // PlotDescription or nutrient result.
                        var plot = new Common.Parcels.Plot.Plot();
                        plot.PlotCrop = new PlotCrop();
                        plot.PlotCrop.YieldHistory = new PlotYieldHistory();
                        plot.PlotDescription = new PlotDescription();
                        plot.PlotDescription.PlotNResult = new Fertilizing.PlotResult();
                        plot.PlotDescription.PlotPResult = new Fertilizing.PlotResult();
                        plot.PlotDescription.PlotKResult = new Fertilizing.PlotResult();
                        plot.PlotDescription.PlotMGResult = new Fertilizing.PlotResult();
                        plot.PlotDescription.PlotSResult = new Fertilizing.PlotResult();
                        plot.PlotDescription.PlotCaOResult = new Fertilizing.PlotResult();

                        var varietyBotanicalSpeciesId = oneSowingActions.First(item => item.ActionId == actionPlot.ActionId).BotanicalSpeciesId;

                        // A crop is inferred only when the species maps to exactly one pair. For
                        // example, species 5 mapped to {(C1, F1)} gives crop C1 and ferti crop F1.
                        // If it maps to two pairs or is absent, the choice is ambiguous and the
                        // link is skipped.
                        if (
                            !cropsBotanicalSpecies.TryGetValue(varietyBotanicalSpeciesId, out HashSet<(Guid CropId, Guid FertiCropId)> crop) ||
                            crop.Count != 1)
                        {
                            continue;
                        }

                        var plotItem = crops.FirstOrDefault(item => item.PlotId == actionPlot.PlotId);

                        plot.Id = actionPlot.PlotId;
                        plot.PlotCrop.CropId = crop.First().CropId;
                        plot.PlotCrop.FertiCropId = crop.FirstOrDefault().FertiCropId;
                        plot.PlotCrop.VarietyId = actionPlotSowing.VarietyId;
                        plot.PlotDescription.ImageId = actionPlotSowing.ImageId;
                        // The location fields are copied only when a plot row exists. Otherwise
                        // they keep their default values.
                        if (plotItem != null)
                        {
                            plot.PlotCrop.PVPlotKindId = plotItem.PVPlotKindId;
                            plot.PlotDescription.CityId = plotItem.CityId;
                            plot.PlotDescription.SoilKindId = plotItem.SoilKindId;
                        }
                        plots.Add(plot);
                    }
                    else
                    {
                        // Second case: the plot either already has a crop or is not in
                        // noCropPlots. cropId stays Guid.Empty when no row exists, which fails the
                        // check below.
                        Guid cropId = Guid.Empty;
                        ActionPlotDependencyPlot plotItem = crops.FirstOrDefault(item => item.PlotId == actionPlot.PlotId);
                        if (plotItem != null)
                        {
                            cropId = plotItem.CropId;
                        }
                        if (crops.IsNotNullOrEmpty())
                        {
                            // Only plots whose first row has no variety are updated. A plot that
                            // already has a variety is left untouched.
                            if (GuidHelper.IsNullOrEmpty(crops.Select(plot => plot.VarietyId).FirstOrDefault()))
                            {
                                // The plot keeps its existing crop. This requires the sown species
                                // to list that crop, so a sowing of an unrelated species does not
                                // attach its variety to the plot.
                                if (!GuidHelper.IsNullOrEmpty(cropId) &&
                                cropsBotanicalSpecies.TryGetValue(actionPlotSowing.BotanicalSpeciesId, out HashSet<(Guid CropId, Guid FertiCropId)> crop) &&
                                crop.Any(c => c.CropId == cropId))
                                {
                                    var plot = new Common.Parcels.Plot.Plot();
                                    plot.PlotCrop = new PlotCrop();
                                    plot.PlotCrop.YieldHistory = new PlotYieldHistory();
                                    plot.PlotDescription = new PlotDescription();
                                    plot.PlotDescription.PlotNResult = new Fertilizing.PlotResult();
                                    plot.PlotDescription.PlotPResult = new Fertilizing.PlotResult();
                                    plot.PlotDescription.PlotKResult = new Fertilizing.PlotResult();
                                    plot.PlotDescription.PlotMGResult = new Fertilizing.PlotResult();
                                    plot.PlotDescription.PlotSResult = new Fertilizing.PlotResult();
                                    plot.PlotDescription.PlotCaOResult = new Fertilizing.PlotResult();
                                    plot.Id = actionPlot.PlotId;
                                    // Same CropId as cropId, since both come from the first
                                    // noCropPlots row for this plot.
                                    plot.PlotCrop.CropId = noCropPlots.First(item => item.PlotId == actionPlot.PlotId).CropId;
                                    // Picks the ferti crop paired with the plot's existing crop in
                                    // the species set, not just the first pair of the set.
                                    plot.PlotCrop.FertiCropId = crop.FirstOrDefault(c => c.CropId == cropId).FertiCropId;
                                    plot.PlotDescription.ImageId = actionPlotSowing.ImageId;
                                    if (plotItem != null)
                                    {
                                        plot.PlotCrop.PVPlotKindId = plotItem.PVPlotKindId;
                                        plot.PlotDescription.CityId = plotItem.CityId;
                                        plot.PlotDescription.SoilKindId = plotItem.SoilKindId;
                                    }
                                    plot.PlotCrop.VarietyId = actionPlotSowing.VarietyId;
                                    // Unlike the first case, a plot is only returned here when the
                                    // sowing actually supplies a variety, because setting the
                                    // variety is the sole purpose of this branch.
                                    if (!GuidHelper.IsNullOrEmpty(plot.PlotCrop.VarietyId))
                                    {
                                        plots.Add(plot);
                                    }
                                }
                            }

                        }
                    }
                }
            }
            return plots;
        }

        /// <summary>
        /// Updates the plot crop and variety for those actions that GetSowingActionIds reports as
        /// sowings. Errors from loading or updating are collected in br, which is returned. A
        /// failure inside GetSowingActionIds only stops the work, because its result object is
        /// separate from br.
        /// </summary>
        static BusinessResult UpdateActionPlotDependency(ActionCollection actions, ConnectBase connect)
        {
            var sowingActionBusinessResult = new BusinessResult<HashSet<Guid>>();
            BusinessResult br = new BusinessResult();
            sowingActionBusinessResult.Value = new HashSet<Guid>();
            // ne charger que les actions semis
            sowingActionBusinessResult = GetSowingActionIds(new HashSet<Guid>(actions.Select(item => item.Id)), connect);

            // With no sowing actions among the input, nothing is loaded and an empty successful
            // result is returned.
            if (sowingActionBusinessResult.IsSuccess && sowingActionBusinessResult.Value.Any())
            {
                // Only the sowing subset is passed on, and load errors land in br, so the update
                // runs only when loading succeeded and produced plots.
                PlotCollection plots = ActionPlotDependencyLoadData(new ActionCollection(actions.Where(item => sowingActionBusinessResult.Value.Contains(item.Id))), br, connect);

                if (br.IsSuccess && plots.Any())
                {
                    PlotDalService.UpdateCropVarietyPlots(plots, connect, br);
                }
            }
            return br;
        }


        /// <summary>
        /// Lazily flattens the support-level facts of every action fact whose
        /// ActionSupportProdFacts collection is not null. Items are yielded one by one, so the
        /// source is read only as the caller enumerates.
        /// </summary>
        private static IEnumerable<ActionSupportProdFact> GetRecordableActionSupportProdFacts<TActionProdFact, TActionSupportProdFact>(IEnumerable<TActionProdFact> actionProdFacts) 
            where TActionProdFact : ActionProdFact<TActionSupportProdFact>
            where TActionSupportProdFact : ActionSupportProdFact
        {
            foreach (var actionSupportProdFact in GetRecordableActionProdFacts<TActionProdFact, TActionSupportProdFact>(actionProdFacts))
            {
                foreach (var actionSupportProdFacts in actionSupportProdFact.ActionSupportProdFacts)
                {
                    yield return actionSupportProdFacts;
                }
            }
        }

        /// <summary>
        /// Keeps only the support facts that reference a ProdFactId, treating null or empty ids as
        /// not recordable.
        /// </summary>
        private static IEnumerable<ActionSupportProdFact> GetRecordableActionSupportProdFacts(IEnumerable<ActionSupportProdFact> actionSupportProdFacts)
        {
            return actionSupportProdFacts.Where(item => !GuidHelper.IsNullOrEmpty(item.ProdFactId));
        }

        /// <summary>
        /// Filters out action facts with a null child collection so callers can enumerate
        /// ActionSupportProdFacts without a null check.
        /// </summary>
        private static IEnumerable<TActionProdFact> GetRecordableActionProdFacts<TActionProdFact, TActionSupportProdFact>(IEnumerable<TActionProdFact> actionProdFacts) 
            where TActionProdFact : ActionProdFact<TActionSupportProdFact> 
            where TActionSupportProdFact : ActionSupportProdFact
        {
            return actionProdFacts.Where(item => item.ActionSupportProdFacts != null);
        }

        #region Économie : FO - MO + agents exploitation protégés

        /// <summary>
        /// Counts, per support, the actions with the given status that use at least one supply of
        /// the given fertilizer kind. Supports with no such action get no entry in the dictionary
        /// rather than a zero count. On a SQL error the handler records it in br and the session is
        /// not completed.
        /// </summary>
        public static BusinessResult<Dictionary<Guid, int>> CountActionsByFertilizerKind(HashSet<Guid> supportIds, SupplyFertilizerKinds supplyFertilizerKind, ActionStatuses actionStatus, ConnectBase connect)
        {
            BusinessResult<Dictionary<Guid, int>> br = new BusinessResult<Dictionary<Guid, int>>() { Value = new Dictionary<Guid, int>() };

            using (DataAccessSession<SqlDataExceptionHandlerAction> session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, br))
            {
                // Supply kinds are read from the shared reference domain (@LanlavikDomainId), while
                // actions and supplies come from the current domain. The IN subquery counts an
                // action once per support, even when it has several matching supplies.
                string queryString = @"
SELECT PV.ActionSupport.SupportId, COUNT(*) AS ActionsCount
FROM PV.Action
INNER JOIN PV.ActionSupport ON PV.ActionSupport.ActionId = PV.Action.Id AND PV.ActionSupport.DomainId = PV.Action.DomainId                     
WHERE PV.Action.DomainId = @DomainId
AND PV.ActionSupport.SupportId IN (SELECT Id FROM @SupportIds)
AND PV.Action.ActionStatusId = @ActionStatusId
AND PV.Action.Id IN (	SELECT ActionId 
                        FROM PV.ActionSupply 
                        INNER JOIN PV.Supply ON PV.Supply.Id = PV.ActionSupply.SupplyId AND PV.Supply.DomainId = PV.ActionSupply.DomainId
                        INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId AND PV_System.SupplyKind.DomainId = @LanlavikDomainId
                        WHERE PV_System.SupplyKind.SupplyFertilizerKindId = @SupplyFertilizerKindId
                    )
GROUP BY PV.ActionSupport.SupportId";
                using (DataAccessCommand cmd = session.CreateSqlCommand(queryString))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    cmd.SetParam("@SupplyFertilizerKindId", (int)supplyFertilizerKind);
                    cmd.SetParam("@ActionStatusId", (int)actionStatus);
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // GROUP BY SupportId makes each key unique, so Add cannot meet a
                            // duplicate here.
                            br.Value.Add(key: reader.GetGuidValue("SupportId"), reader.GetValue<int>("ActionsCount"));
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        #endregion

        /// <summary>
        /// Reports whether any action on the filtered plots, with one of the filter's statuses, has
        /// an operation priced for piece-work payment in the same harvest year and farm group. The
        /// answer is false when the query fails, since hasActions keeps its initial value.
        /// </summary>
        public static bool HasActionsWithPieceWorkOperationOnPlots(ActionsByPlotPrintingFilter filter, ConnectBase connect, BusinessResult br)
        {
            bool hasActions = false;

            string queryString = BuildHasActionsQuery(filter);

            using (DataAccessSession<SqlDataExceptionHandlerAction> session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(queryString))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The parameters mirror the branch taken by BuildHasActionsQuery. With period
                    // kind 1 both StartingDate and EndingDate must have values.
                    if (filter.PeriodKindId == 1)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", filter.StartingDate.Value));
                        cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", filter.EndingDate.Value));
                    }
                    else if (filter.PeriodKindId == 2)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", filter.HarvestYearId));
                    }
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.PlotIds));
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", filter.ActionStatuses));
                    // The query always returns a single 0 or 1, so a comparison to 1 turns it into
                    // the boolean.
                    hasActions = cmd.ExecuteScalar().CommandResultAsInt == 1;
                }
                
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return hasActions;
        }

        /// <summary>
        /// Same check as the plot version, but selects actions through the third parties linked on
        /// ActionSupport_Third, matched against the filter's farm labor ids. It uses one fixed
        /// status id rather than a list from the filter.
        /// </summary>
        public static bool HasActionsWithPieceWorkOperationForFarmLabors(FarmLaborReportFilter filter, ConnectBase connect, BusinessResult br)
        {
            bool hasActions = false;

            string queryString = BuildHasActionsQuery(filter);

            using (DataAccessSession<SqlDataExceptionHandlerAction> session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(queryString))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    if (filter.PeriodKindId == 1)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", filter.StartingDate.Value));
                        cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", filter.EndingDate.Value));
                    }
                    else if (filter.PeriodKindId == 2)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", filter.HarvestYearId));
                    }
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmLaborIds", filter.FarmLaborIds));
                    // The status is fixed here, while the plot variant takes its statuses from the
                    // filter.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", 1));
                    hasActions = cmd.ExecuteScalar().CommandResultAsInt == 1;
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return hasActions;
        }

        private static string BuildHasActionsQuery(ActionsByPlotPrintingFilter filter)
        {
            StringBuilder queryString = new StringBuilder();
            queryString.AppendLine("IF EXISTS (SELECT 1");
            queryString.AppendLine("FROM PV.ActionSupport AcS");
            queryString.AppendLine("INNER JOIN PV.Plot P ON (AcS.SupportId = P.SupportId AND AcS.DomainId = P.DomainId)");
            queryString.AppendLine("INNER JOIN PV.Action A ON (AcS.ActionId = A.Id AND AcS.DomainId = A.DomainId)");
            // The join on OperationPrice keeps only actions whose operation has a price row for
            // the same harvest year, farm group and domain, so actions without a price never
            // count.
            queryString.AppendLine("INNER JOIN PV.OperationPrice OP ON (OP.OperationId = A.OperationId AND OP.HarvestYearId = A.HarvestYearId AND OP.FarmGroupId = A.FarmGroupId AND OP.DomainId = A.DomainId)");
            queryString.AppendLine("WHERE A.DomainId = @DomainId");
            queryString.AppendLine("AND A.ActionStatusId IN (SELECT Id FROM @ActionStatusIds)");
            queryString.AppendLine("AND P.Id IN (SELECT Id FROM @PlotIds)");
            queryString.AppendLine("AND OP.PieceWorkPayement = 1");

            if (filter.PeriodKindId == 1)
            {
                queryString.AppendLine("AND A.EndingDate >= @StartingDate");
                queryString.AppendLine("AND A.EndingDate <= @EndingDate");
            }
            else
            {
                queryString.AppendLine("AND A.HarvestYearId = @HarvestYearId");
            }

            // Wrapping the search in IF EXISTS lets SQL Server stop at the first match and return
            // one scalar instead of rows.
            queryString.AppendLine(")");
            queryString.AppendLine("    SELECT 1");
            queryString.AppendLine("ELSE");
            queryString.AppendLine("SELECT 0;");

            return queryString.ToString();
        }

        /// <summary>
        /// Builds the EXISTS query for the farm labor filter. It starts from Action and reaches the
        /// third parties through ActionSupport_Third, matched on both action and support. The
        /// period handling is the same as in the plot overload.
        /// </summary>
        private static string BuildHasActionsQuery(FarmLaborReportFilter filter)
        {
            StringBuilder queryString = new StringBuilder();
            queryString.AppendLine("IF EXISTS (SELECT 1");
            queryString.AppendLine("FROM PV.Action A");
            queryString.AppendLine("INNER JOIN PV.ActionSupport AcS ON (AcS.ActionId = A.Id AND AcS.DomainId = A.DomainId)");
            queryString.AppendLine("INNER JOIN PV.ActionSupport_Third AST ON (AcS.ActionId = AST.ActionId AND AcS.SupportId = AST.SupportId AND AcS.DomainId = AST.DomainId)");
            queryString.AppendLine("INNER JOIN PV.OperationPrice OP ON (OP.OperationId = A.OperationId AND OP.HarvestYearId = A.HarvestYearId AND OP.FarmGroupId = A.FarmGroupId AND OP.DomainId = A.DomainId)");
            queryString.AppendLine("WHERE A.DomainId = @DomainId");
            queryString.AppendLine("AND A.ActionStatusId = @ActionStatusId");
            queryString.AppendLine("AND AST.ThirdId IN (SELECT Id FROM @FarmLaborIds)");
            queryString.AppendLine("AND OP.PieceWorkPayement = 1");

            if (filter.PeriodKindId == 1)
            {
                queryString.AppendLine("AND A.EndingDate >= @StartingDate");
                queryString.AppendLine("AND A.EndingDate <= @EndingDate");
            }
            else
            {
                queryString.AppendLine("AND A.HarvestYearId = @HarvestYearId");
            }

            queryString.AppendLine(")");
            queryString.AppendLine("    SELECT 1");
            queryString.AppendLine("ELSE");
            queryString.AppendLine("SELECT 0;");

            return queryString.ToString();
        }

        /// <summary>
        /// Maps each requested support id to the surface unit of the plot carrying it. Ids with no
        /// plot in the current domain are absent from the result. Dictionary.Add throws if two
        /// plots share a SupportId.
        /// </summary>
        public static BusinessResult<Dictionary<Guid, Guid>> ReadSupportSurfaceUnitIds(IEnumerable<Guid> supportIds, ConnectBase connect)
        {
            BusinessResult<Dictionary<Guid, Guid>> br = new BusinessResult<Dictionary<Guid, Guid>>() { Value = new Dictionary<Guid, Guid>() };

            using (DataAccessSession<SqlDataExceptionHandlerAction> session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, br))
            {
                string queryString = @"   SELECT P.SupportId, P.SurfaceUnitId 
                                        FROM PV.Plot P
                                        WHERE P.SupportId IN (SELECT Id FROM @SupportIds)
                                        AND P.DomainId = @DomainId";
                using (DataAccessCommand cmd = session.CreateSqlCommand(queryString))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            br.Value.Add(key: reader.GetGuidValue("SupportId"), value: reader.GetGuidValue("SurfaceUnitId"));
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        #region Economy

        /// <summary>
        /// Selects the distinct harvest year and farm group pairs of the given actions. It then
        /// lets EconomicDalService.InvalidateEconomicFarmGroups invalidate the economic data for
        /// them, using the caller's connection and result.
        /// </summary>
        public static void InvalidateEconomic(IEnumerable<Guid> ids, ConnectBase conn, BusinessResult br)
        {
            string queryString = @"
SELECT DISTINCT PV.Action.HarvestYearId, PV.Action.FarmGroupId
FROM PV.Action
WHERE PV.Action.DomainId = @DomainId AND PV.Action.Id IN (SELECT Id FROM @Ids)
";

            // The table-valued parameter is passed separately from the query text, so the economic
            // service can bind it to its own command.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
            EconomicDalService.InvalidateEconomicFarmGroups(queryString, whereOnlyOnHarvestYearId: true, parameters: parameters, conn: conn, br: br);
        }
        #endregion

        /// <summary>
        /// Clears the stored Persistence value on every action-support-supply row that uses one of
        /// the given supplies. It then stamps the affected actions as modified. An empty input
        /// returns at once, without opening a session.
        /// </summary>
        public static void ResetPersistence(IEnumerable<Guid> phytoIds, ConnectBase conn, BusinessResult br)
        {
            if (!phytoIds.Any())
            {
                return;
            }

            // Rows already NULL are excluded, so OUTPUT lists only actions that actually changed.
            // Supplies of kind 17 are left as they are.
            string queryString = @"
UPDATE ASS
SET ASS.Persistence = NULL
OUTPUT INSERTED.ActionId
FROM PV.ActionSupport_Supply ASS
    INNER JOIN PV.Supply S ON S.Id = ASS.SupplyId AND S.DomainId = ASS.DomainId
WHERE
    ASS.DomainId = @DomainId AND
    ASS.SupplyId IN (SELECT Id FROM @SupplyIds) AND
    ASS.Persistence IS NOT NULL AND
    S.SupplyKindId <> 17
;";

            List<Guid> actionIds;
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            {
                // One action can have several rows for the same supplies, so the ids returned by
                // OUTPUT are made distinct before the update of modification dates.
                actionIds = queryString
                    .ExecuteReader<Guid>(
                        columnName: "ActionId",
                        connection: session.Connection,
                        br: br,
                        SqlQueryService.CreateDomainIdParameter(), SqlQueryService.CreateGuidTableParameter("@SupplyIds", phytoIds))
                        .Distinct().ToList();

                // Runs on the same session connection as the UPDATE, so both changes are committed
                // together when the session completes, and neither is committed if br has failed.
                UpdateLastModificationUTCDateAction(actionIds, session.Connection, br);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
}
