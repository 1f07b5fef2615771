/*
 * Duplicates a number of existing actions of the given farm groups and saves the duplicates as new
 * actions. Execute loads the actions with their details, keeps Count of them, and gives each one
 * and its weather record new ids. It then points the plots, equipments, harvests, supplies and
 * thirds at the new action id and adds the actions through ActionDalService. The new ids are
 * collected in CopiedIds, the fertilizer content rule is checked on these actions, and a line with
 * the copied and requested counts is logged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.Action
{
    public sealed class ActionTestCopier
    {
        #region Properties - Public

        public List<Guid> FarmGroupIds { get; } = new List<Guid>();
        public int Count { get; set; } = -1;
        public List<Guid> CopiedIds { get; } = new List<Guid>();

        #endregion Properties - Public

        #region Properties - IDataManipulator

        public BusinessResult BR { get; set; }
        public ILogger Logger { get; set; }

        #endregion Properties - IDataManipulator

        #region Methods - Public

        public void Execute()
        {
            // Count starts at -1, so a caller must set it above zero before Execute, or the call
            // throws.
            if (Count <= 0)
            {
                throw new InvalidOperationException("Count should be stricly positive.");
            }

            ActionDalService actionDalService = new ActionDalService();
            // The widest info level is requested because the loop below rewrites the action id in
            // each child collection.
            ActionInfoLevels actionInfoLevels = ActionInfoLevels.All;
            ActionFilter actionFilter = new ActionFilter();

            actionFilter.RespectThreshold = false;
            actionFilter.DefaultFilterSettings = new DefaultFilterSettings();
            actionFilter.DefaultFilterSettings.FarmGroupIds = FarmGroupIds;

            ActionCollection actions = actionDalService.LoadActionsWithDependencies(null, Common.LoadingLevel.WithCacheAndGreOrPluPhaseCrops, actionInfoLevels, actionFilter, null, BR);

            if (BR.IsSuccess)
            {
                actions = new ActionCollection(DataManipulatorHelper.GetEntities(actions, item => item.Id, Count));

                foreach (Common.Action.Action action in actions)
                {
                    // New ids turn the loaded actions into copies; their children keep their own
                    // data but now reference the new action id.
                    action.Id = Guid.NewGuid();
                    action.ActionWeather.Id = Guid.NewGuid();

                    foreach (ActionPlot actionPlot in action.ActionPlots)
                    {
                        actionPlot.ActionId = action.Id;
                    }

                    foreach (var actionEquipment in action?.ActionEquipments)
                    {
                        actionEquipment.ActionId = action.Id;
                    }

                    foreach (var actionHarvest in action?.ActionHarvests)
                    {
                        actionHarvest.ActionId = action.Id;
                    }

                    foreach (var actionSupply in action?.ActionSupplies)
                    {
                        actionSupply.ActionId = action.Id;
                    }

                    foreach (var actionThird in action?.ActionThirds)
                    {
                        actionThird.ActionId = action.Id;
                    }
                }

                actionFilter = new ActionFilter();
                int actionsAdded;
                // A fresh filter is used for the add, without the farm-group settings used for
                // loading.
                actionDalService.AddActions(actions, actionFilter, null, BR, out actionsAdded);

                if (BR.IsSuccess)
                {
                    CopiedIds.AddRange(actions.Select(action => action.Id));
                }

                // Runs even when AddActions failed, on the ids of every action handed to it.
                BR.Merge(ActionRuleService.CheckFertilizerContentActionSupportSupplies(actions.Select(action => action.Id).ToHashSet()));

                // On a fresh instance with Count 5, a successful add of 5 actions logs "Add : 5/5"
                // and a failed add logs "0/5". Nothing is logged when loading failed.
                Logger.Log(string.Format(CultureInfo.CurrentCulture, "DataManipulator - Action - Add : {0}/{1}", CopiedIds.Count, Count));
            }
        }

        #endregion Methods - Public
    }
}
