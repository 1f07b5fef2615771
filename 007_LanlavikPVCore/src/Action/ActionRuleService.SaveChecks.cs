using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// The checks the action saves run on what they have just written: the fertilizer contents of the supply lines, the
    /// fertilization of the action plots, the units of the harvest lines, and the botanical species of the plots an
    /// operation's actions gather.
    /// </summary>
    public partial class ActionRuleService
    {
        /// <summary>
        /// Fills in the fertilizer contents (N, P2O5, K2O, CaO, MgO, SO3) that the stored supply lines
        /// (PV.ActionSupport_Supply) of the actions lack, from the data set of their fertilizer: the one of the action's
        /// harvest year, else the one valid for every year. A content already stored (given by the user or computed) is
        /// kept; a supply that is no fertilizer has no data set and is left as it is. Run after the actions are saved,
        /// so that an action added by an import, a mobile or a partner application carries the contents the fertilization
        /// balances read.
        /// </summary>
        /// <param name="actionIds">The ids of the actions saved.</param>
        /// <returns>The SQL errors met.</returns>
        public static BusinessResult CheckFertilizerContentActionSupportSupplies(HashSet<Guid> actionIds)
        {
            BusinessResult businessResult = new BusinessResult();
            if (actionIds == null || actionIds.Count == 0)
            {
                return businessResult;
            }

            const string query = @"UPDATE ASS
SET ASS.FertilizerNContent = ISNULL(ASS.FertilizerNContent, FDS.N),
    ASS.FertilizerPContent = ISNULL(ASS.FertilizerPContent, FDS.P2O5),
    ASS.FertilizerKContent = ISNULL(ASS.FertilizerKContent, FDS.K2O),
    ASS.FertilizerCaContent = ISNULL(ASS.FertilizerCaContent, FDS.CaO),
    ASS.FertilizerMGContent = ISNULL(ASS.FertilizerMGContent, FDS.MgO),
    ASS.FertilizerSContent = ISNULL(ASS.FertilizerSContent, FDS.SO3)
FROM PV.ActionSupport_Supply ASS
    INNER JOIN PV.Action A ON (A.Id = ASS.ActionId AND A.DomainId = ASS.DomainId)
    CROSS APPLY (SELECT TOP 1 PV.FertilizerDataSet.N, PV.FertilizerDataSet.P2O5, PV.FertilizerDataSet.K2O,
                        PV.FertilizerDataSet.CaO, PV.FertilizerDataSet.MgO, PV.FertilizerDataSet.SO3
                 FROM PV.FertilizerDataSet
                 WHERE PV.FertilizerDataSet.DomainId = ASS.DomainId
                   AND PV.FertilizerDataSet.FertilizerSupplyId = ASS.SupplyId
                   AND (PV.FertilizerDataSet.HarvestYearId = A.HarvestYearId OR PV.FertilizerDataSet.HarvestYearId IS NULL)
                 ORDER BY CASE WHEN PV.FertilizerDataSet.HarvestYearId IS NULL THEN 1 ELSE 0 END) FDS
WHERE ASS.DomainId = @DomainId
  AND ASS.ActionId IN (SELECT Id FROM @ActionIds)
  AND (ASS.FertilizerNContent IS NULL OR ASS.FertilizerPContent IS NULL OR ASS.FertilizerKContent IS NULL
       OR ASS.FertilizerCaContent IS NULL OR ASS.FertilizerMGContent IS NULL OR ASS.FertilizerSContent IS NULL);";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<ActionSupply>>(businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                    using (command.ExecuteNonQuery())
                    {
                    }
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Tells, for the plots of the actions saved, whether their fertilization is to be looked at: a plot on which an
        /// action spreads a fertilizer while the plot has no fertilization plot (PV.FertiPlot) is flagged, its fertilizer
        /// intakes being followed by no balance. Run after every save of actions.
        /// </summary>
        /// <param name="actions">The actions saved.</param>
        /// <param name="connect">The connection to read on (null: a new one).</param>
        /// <returns>By support of the action plots, true for a plot flagged; the SQL errors met.</returns>
        public static BusinessResult<Dictionary<Guid, bool>> CheckActionPlotsFerti(ActionCollection actions, ConnectBase connect)
        {
            HashSet<Guid> supportIds = actions == null
                ? new HashSet<Guid>()
                : new HashSet<Guid>(actions.Where(action => action.ActionPlots != null).SelectMany(action => action.ActionPlots).Select(actionPlot => actionPlot.SupportId));
            return CheckActionPlotsFerti(supportIds, connect);
        }

        /// <summary>
        /// The check of <see cref="CheckActionPlotsFerti(ActionCollection, ConnectBase)"/> on the plots of fertilization plots
        /// just deleted, whose actions still standing (the ones carried out) are to be flagged again.
        /// </summary>
        /// <param name="fertiPlotSupportIds">The supports of the plots, by fertilization plot id.</param>
        /// <param name="connect">The connection to read on (null: a new one).</param>
        /// <returns>By support, true for a plot flagged; the SQL errors met.</returns>
        public static BusinessResult<Dictionary<Guid, bool>> CheckActionPlotsFerti(Dictionary<Guid, Guid> fertiPlotSupportIds, ConnectBase connect)
        {
            return CheckActionPlotsFerti(fertiPlotSupportIds == null ? new HashSet<Guid>() : new HashSet<Guid>(fertiPlotSupportIds.Values), connect);
        }

        private static BusinessResult<Dictionary<Guid, bool>> CheckActionPlotsFerti(HashSet<Guid> supportIds, ConnectBase connect)
        {
            var businessResult = new BusinessResult<Dictionary<Guid, bool>> { Value = new Dictionary<Guid, bool>() };
            if (supportIds.Count == 0)
            {
                return businessResult;
            }

            const string query = @"SELECT P.SupportId,
    CASE WHEN EXISTS (SELECT 1 FROM PV.ActionSupport_Supply ASS
                          INNER JOIN PV.Fertilizer F ON (F.FertilizerId = ASS.SupplyId AND F.DomainId = ASS.DomainId)
                      WHERE ASS.DomainId = P.DomainId AND ASS.SupportId = P.SupportId)
          AND NOT EXISTS (SELECT 1 FROM PV.FertiPlot FP WHERE FP.DomainId = P.DomainId AND FP.PlotId = P.Id)
    THEN 1 ELSE 0 END AS HasFertiWarning
FROM PV.Plot P
WHERE P.DomainId = @DomainId
  AND P.SupportId IN (SELECT Id FROM @SupportIds);";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader != null && reader.Read())
                        {
                            Guid supportId = reader.GetGuidValue("SupportId");
                            bool hasWarning = reader.GetValue<int>("HasFertiWarning", 0) == 1;
                            businessResult.Value[supportId] = (businessResult.Value.TryGetValue(supportId, out bool known) && known) || hasWarning;
                        }
                    }
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Checks the units of the harvest lines of the actions: the unit a quantity harvested on a plot is given in must be
        /// of the kind (weight, volume, unit...) of the unit of its harvest, the quantities of a harvest being added up
        /// across plots and actions. Units of the domain and of the Lanlavik domain are read.
        /// </summary>
        /// <param name="actions">The actions to check.</param>
        /// <param name="connect">The connection to read on (null: a new one).</param>
        /// <returns>The ids of the actions holding a harvest line of another unit kind; the SQL errors met.</returns>
        public static BusinessResult<List<Guid>> CheckActionPlotUnit(ActionCollection actions, ConnectBase connect)
        {
            var businessResult = new BusinessResult<List<Guid>> { Value = new List<Guid>() };
            if (actions == null || actions.Count == 0)
            {
                return businessResult;
            }

            List<ActionSupportHarvest> harvestLines = actions.Where(action => action.ActionHarvests != null)
                .SelectMany(action => action.ActionHarvests)
                .Where(actionHarvest => actionHarvest.ActionSupportProdFacts != null)
                .SelectMany(actionHarvest => actionHarvest.ActionSupportProdFacts)
                .Where(line => line.UnitId != Guid.Empty)
                .ToList();
            if (harvestLines.Count == 0)
            {
                return businessResult;
            }

            const string query = @"SELECT PV.Unit.Id, PV.Unit.UnitKindCode
FROM PV.Unit
WHERE PV.Unit.Id IN (SELECT Id FROM @UnitIds)
  AND PV.Unit.DomainId IN (@DomainId, @LanlavikDomainId);
SELECT PV.Harvest.Id, PV.Unit.UnitKindCode
FROM PV.Harvest
    INNER JOIN PV.Unit ON (PV.Unit.Id = PV.Harvest.UnitId AND PV.Unit.DomainId IN (@DomainId, @LanlavikDomainId))
WHERE PV.Harvest.Id IN (SELECT Id FROM @HarvestIds)
  AND PV.Harvest.DomainId IN (@DomainId, @LanlavikDomainId);";

            var unitKinds = new Dictionary<Guid, string>();
            var harvestUnitKinds = new Dictionary<Guid, string>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UnitIds", harvestLines.Select(line => line.UnitId).Distinct()));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", harvestLines.Select(line => line.ProdFactId).Distinct()));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader != null && reader.Read())
                        {
                            unitKinds[reader.GetGuidValue("Id")] = reader.GetStringValue("UnitKindCode");
                        }
                        if (reader != null && reader.NextResult())
                        {
                            while (reader.Read())
                            {
                                harvestUnitKinds[reader.GetGuidValue("Id")] = reader.GetStringValue("UnitKindCode");
                            }
                        }
                    }
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            // A line whose unit or harvest is not found is left to the linked-data checks.
            foreach (Common.Action.Action action in actions.Where(action => action.ActionHarvests != null))
            {
                bool isInconsistent = action.ActionHarvests
                    .Where(actionHarvest => actionHarvest.ActionSupportProdFacts != null)
                    .SelectMany(actionHarvest => actionHarvest.ActionSupportProdFacts)
                    .Any(line => unitKinds.TryGetValue(line.UnitId, out string lineUnitKind)
                                 && harvestUnitKinds.TryGetValue(line.ProdFactId, out string harvestUnitKind)
                                 && !string.Equals(lineUnitKind, harvestUnitKind, StringComparison.OrdinalIgnoreCase));
                if (isInconsistent && !businessResult.Value.Contains(action.Id))
                {
                    businessResult.Value.Add(action.Id);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Checks that no action of the operation gathers plots of several botanical species (species ids above 0; plots
        /// whose crop has none are not counted): an operation whose harvest field is shown takes one harvest per action,
        /// which is of one species. The violation is put on the operation's IsHarvestVisible.
        /// </summary>
        /// <param name="operation">The operation whose harvest field is to be shown.</param>
        /// <param name="businessResult">Receives the violation.</param>
        public void CheckActionMultiBotanicalSpeciesUsed(Common.List.Operation.Operation operation, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(operation, "operation");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            const string query = @"IF EXISTS (SELECT PV.Action.Id
           FROM PV.Action
               INNER JOIN PV.ActionSupport ON (PV.ActionSupport.ActionId = PV.Action.Id AND PV.ActionSupport.DomainId = PV.Action.DomainId)
               INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
               INNER JOIN PV.Harvest ON (PV.Harvest.Id = PV.Plot.CropId AND PV.Harvest.DomainId = PV.Plot.DomainId)
           WHERE PV.Action.OperationId = @OperationId
             AND PV.Action.DomainId = @DomainId
             AND PV.Harvest.BotanicalSpeciesId > 0
           GROUP BY PV.Action.Id
           HAVING COUNT(DISTINCT PV.Harvest.BotanicalSpeciesId) > 1)
    SELECT 1
ELSE
    SELECT 0;";

            var checkResult = new BusinessResult();
            bool isUsed = false;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(checkResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        isUsed = reader != null && reader.Read() && Convert.ToInt32(reader[0], System.Globalization.CultureInfo.InvariantCulture) == 1;
                    }
                }
                if (checkResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            businessResult.Merge(checkResult);

            if (isUsed)
            {
                businessResult.EntitiesRef[operation].PropertiesRef["IsHarvestVisible"].Violations.Add(
                    BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error,
                    "Core.List.Operation.%Activity%.InputOperationForm.MultiBotanicalSpeciesUsed", new[] { operation.Name });
            }
        }
    }
}
