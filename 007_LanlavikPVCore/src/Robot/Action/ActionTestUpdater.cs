/*
 * Passes up to Count existing actions of the given farm groups back through UpdateActions, leaving
 * out the ids in ExcludedIds. Execute loads the actions with their supplies, orders them by id,
 * drops the excluded ones and keeps the first Count. When the update succeeds, their ids go to
 * UpdatedIds. The fertilizer content rule check and the log line come after the success test, so
 * they run whatever the outcome.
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
    public sealed class ActionTestUpdater
    {
        #region Properties - Public

        public List<Guid> FarmGroupIds { get; } = new List<Guid>();
        public List<Guid> ExcludedIds { get; } = new List<Guid>();
        public int Count { get; set; } = -1;
        public List<Guid> UpdatedIds { get; } = new List<Guid>();

        #endregion Properties - Public

        #region Properties - IDataManipulator

        public BusinessResult BR { get; set; }
        public ILogger Logger { get; set; }

        #endregion Properties - IDataManipulator

        #region Methods - Public

        public void Execute()
        {
            if (Count <= 0)
            {
                // Count starts at -1 and must be set above zero before Execute.
                throw new InvalidOperationException("Count should be stricly positive.");
            }

            ActionDalService actionDalService = new ActionDalService();
            // The same info level is handed to UpdateActions below.
            ActionInfoLevels actionInfoLevels = ActionInfoLevels.WithSupplies;
            ActionFilter actionFilter = new ActionFilter();

            actionFilter.RespectThreshold = false;
            actionFilter.DefaultFilterSettings = new DefaultFilterSettings();
            actionFilter.DefaultFilterSettings.FarmGroupIds = FarmGroupIds;

            ActionCollection actions = actionDalService.LoadActionsWithDependencies(null, Common.LoadingLevel.WithCacheAndGreOrPluPhaseCrops, actionInfoLevels, actionFilter, null, BR);

            if (BR.IsSuccess)
            {
                DataManipulatorHelper.SortEntities(actions, item => item.Id);
                actions.RemoveAll(action => ExcludedIds.Contains(action.Id));

                // Example: 8 actions left after exclusions and Count 5 updates the first 5 by id;
                // with 3 left, all 3 are updated.
                if (actions.Count > 0 && actions.Count > Count)
                {
                    actions = new ActionCollection(actions.GetRange(0, Count));
                }

                actionFilter = new ActionFilter();
                actionDalService.UpdateActions(actions, actionInfoLevels, actionFilter, null, BR, true);

                if (BR.IsSuccess)
                {
                    // Ids are added only when UpdateActions left BR successful.
                    UpdatedIds.AddRange(actions.Select(action => action.Id));
                }
            }

            // Checked on every action handed to the update, whether or not the update succeeded.
            BR.Merge(ActionRuleService.CheckFertilizerContentActionSupportSupplies(actions.Select(action => action.Id).ToHashSet()));

            Logger.Log(string.Format(CultureInfo.CurrentCulture, "DataManipulator - Action - Update : {0}/{1}", UpdatedIds.Count, Count));
        }

        #endregion Methods - Public
    }
}
