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
    /// The checks the import runs on an action before taking it in: its status, the crops of its plots against its
    /// harvests, the farm group of its equipments, and the unit of its harvests.
    /// </summary>
    public partial class ActionRuleService
    {
        /// <summary>
        /// Checks the status of an imported action: an import brings realised or planned actions, one status of the two.
        /// The violation is put on the action description's ActionStatusId.
        /// </summary>
        /// <param name="action">The imported action.</param>
        /// <returns>The violation found.</returns>
        public static BusinessResult CheckStatusInImport(Common.Action.Action action)
        {
            ParameterHelper.CheckNullParameter(action, "action");
            var businessResult = new BusinessResult();
            var status = (ActionStatuses)action.ActionDescription.ActionStatusId;
            if (status != ActionStatuses.Realized && status != ActionStatuses.Planned)
            {
                businessResult.EntitiesRef[action.ActionDescription].PropertiesRef["ActionStatusId"].Violations.Add(
                    BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error,
                    "Core.Action.Message.ActionStatusIdRequired");
            }
            return businessResult;
        }

        /// <summary>
        /// Checks, for an action gathering harvests, that each of its plots bears a crop (Core.Action.NoPlotCropOnPlotWithHarvestAction)
        /// whose botanical species is the one of a harvest of the action (Core.Action.WrongPlotCropOnPlotWithHarvestAction).
        /// Harvests and crops of no species (ids 0 or less) are not compared. The messages are the resource keys, which
        /// the import reads to give its own.
        /// </summary>
        /// <param name="action">The action to check.</param>
        /// <returns>The violations found; the SQL errors met.</returns>
        public static BusinessResult CheckCoherenceBetweenActionHarvestBotanicalSpeciesAndPlotCrop(Common.Action.Action action)
        {
            ParameterHelper.CheckNullParameter(action, "action");
            var businessResult = new BusinessResult();
            List<Guid> harvestIds = action.ActionHarvests == null
                ? new List<Guid>()
                : action.ActionHarvests.Select(actionHarvest => actionHarvest.ProdFactId).Where(id => id != Guid.Empty).Distinct().ToList();
            List<Guid> plotIds = action.ActionPlots == null
                ? new List<Guid>()
                : action.ActionPlots.Select(actionPlot => actionPlot.PlotId).Where(id => id != Guid.Empty).Distinct().ToList();
            if (harvestIds.Count == 0 || plotIds.Count == 0)
            {
                return businessResult;
            }

            const string query = @"SELECT PV.Harvest.BotanicalSpeciesId
FROM PV.Harvest
WHERE PV.Harvest.Id IN (SELECT Id FROM @HarvestIds)
  AND PV.Harvest.DomainId IN (@DomainId, @LanlavikDomainId);
SELECT PV.Plot.Id, CropHarvest.Id AS CropId, CropHarvest.BotanicalSpeciesId
FROM PV.Plot
    LEFT JOIN PV.Harvest CropHarvest ON (CropHarvest.Id = PV.Plot.CropId AND CropHarvest.DomainId IN (PV.Plot.DomainId, @LanlavikDomainId))
WHERE PV.Plot.Id IN (SELECT Id FROM @PlotIds)
  AND PV.Plot.DomainId = @DomainId;";

            var harvestSpecies = new HashSet<int>();
            bool hasPlotWithoutCrop = false;
            bool hasPlotWithWrongCrop = false;
            var cropSpecies = new List<int>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", harvestIds));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader != null && reader.Read())
                        {
                            harvestSpecies.Add(reader.GetValue<int>("BotanicalSpeciesId", 0));
                        }
                        if (reader != null && reader.NextResult())
                        {
                            while (reader.Read())
                            {
                                if (reader.GetValue<Guid>("CropId", Guid.Empty) == Guid.Empty)
                                {
                                    hasPlotWithoutCrop = true;
                                }
                                else
                                {
                                    cropSpecies.Add(reader.GetValue<int>("BotanicalSpeciesId", 0));
                                }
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

            harvestSpecies.RemoveWhere(species => species <= 0);
            if (harvestSpecies.Count > 0)
            {
                hasPlotWithWrongCrop = cropSpecies.Any(species => species > 0 && !harvestSpecies.Contains(species));
            }

            if (hasPlotWithoutCrop)
            {
                businessResult.Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Action.NoPlotCropOnPlotWithHarvestAction");
            }
            if (hasPlotWithWrongCrop)
            {
                businessResult.Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Action.WrongPlotCropOnPlotWithHarvestAction");
            }
            return businessResult;
        }

        /// <summary>
        /// Checks that the equipments of the action belong to its farm group: an equipment of a farm group (PV.Equipment.FarmGroupId)
        /// other than the action's cannot work on it; an equipment of no farm group (a company's) is shared. The violation
        /// is put on the action description's FarmGroupId.
        /// </summary>
        /// <param name="action">The action to check.</param>
        /// <param name="businessResult">Receives the violation and the SQL errors met.</param>
        public static void CheckCoherenceBetweenActionFarmGroupAndActionElementFarmGroup(Common.Action.Action action, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(action, "action");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            List<Guid> equipmentIds = action.ActionEquipments == null
                ? new List<Guid>()
                : action.ActionEquipments.Select(actionEquipment => actionEquipment.ProdFactId).Where(id => id != Guid.Empty).Distinct().ToList();
            if (equipmentIds.Count == 0)
            {
                return;
            }

            const string query = @"IF EXISTS (SELECT PV.Equipment.Id
           FROM PV.Equipment
           WHERE PV.Equipment.Id IN (SELECT Id FROM @EquipmentIds)
             AND PV.Equipment.DomainId = @DomainId
             AND PV.Equipment.FarmGroupId IS NOT NULL
             AND PV.Equipment.FarmGroupId <> @FarmGroupId)
    SELECT 1
ELSE
    SELECT 0;";

            var checkResult = new BusinessResult();
            bool isInconsistent = false;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(checkResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", action.ActionDescription.FarmGroupId));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        isInconsistent = reader != null && reader.Read() && Convert.ToInt32(reader[0], System.Globalization.CultureInfo.InvariantCulture) == 1;
                    }
                }
                if (checkResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            businessResult.Merge(checkResult);

            if (isInconsistent)
            {
                businessResult.EntitiesRef[action.ActionDescription].PropertiesRef["FarmGroupId"].Violations.Add(
                    BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error,
                    "Core.Action.Message.SameFarmGroupsRequired");
            }
        }

        /// <summary>
        /// Tells whether the unit of the action harvest is of another kind (weight, volume, unit...) than the unit of its
        /// harvest (PV.Harvest.UnitId): its quantities then cannot be carried into the harvest's stock. Units of the domain
        /// and of the Lanlavik domain are read; a unit not found is left to the linked-data checks.
        /// </summary>
        /// <param name="actionHarvest">The action harvest.</param>
        /// <param name="connect">The connection to read on (null: a new one).</param>
        /// <param name="businessResult">Receives the SQL errors met.</param>
        /// <returns>True when the two units are of different kinds.</returns>
        public static bool CheckActionHarvestUnit(ActionHarvest actionHarvest, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(actionHarvest, "actionHarvest");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            if (actionHarvest.UnitId == Guid.Empty || actionHarvest.ProdFactId == Guid.Empty)
            {
                return false;
            }

            const string query = @"SELECT ActionUnit.UnitKindCode AS ActionUnitKindCode, HarvestUnit.UnitKindCode AS HarvestUnitKindCode
FROM PV.Harvest
    INNER JOIN PV.Unit HarvestUnit ON (HarvestUnit.Id = PV.Harvest.UnitId AND HarvestUnit.DomainId IN (@DomainId, @LanlavikDomainId))
    INNER JOIN PV.Unit ActionUnit ON (ActionUnit.Id = @UnitId AND ActionUnit.DomainId IN (@DomainId, @LanlavikDomainId))
WHERE PV.Harvest.Id = @HarvestId
  AND PV.Harvest.DomainId IN (@DomainId, @LanlavikDomainId);";

            var checkResult = new BusinessResult();
            bool isOtherKind = false;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, checkResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", actionHarvest.UnitId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", actionHarvest.ProdFactId));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        if (reader != null && reader.Read())
                        {
                            isOtherKind = !string.Equals(reader.GetStringValue("ActionUnitKindCode"), reader.GetStringValue("HarvestUnitKindCode"), StringComparison.OrdinalIgnoreCase);
                        }
                    }
                }
                if (checkResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            businessResult.Merge(checkResult);
            return checkResult.IsSuccess && isOtherKind;
        }
    }
}
