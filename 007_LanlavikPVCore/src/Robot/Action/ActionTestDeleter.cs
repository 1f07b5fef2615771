/*
 * Deletes up to Count actions of the given farm groups, skipping the ids listed in ExcludedIds.
 * Execute loads the actions, orders them by id, drops the excluded ones, keeps the first Count and
 * deletes them through ActionDalService. When that succeeds, their ids go to DeletedIds. The
 * result line is logged even when loading failed.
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
    public sealed class ActionTestDeleter
    {
        #region Properties - Public

        public List<Guid> FarmGroupIds { get; } = new List<Guid>();
        public List<Guid> ExcludedIds { get; } = new List<Guid>();
        public int Count { get; set; } = -1;
        public List<Guid> DeletedIds { get; } = new List<Guid>();

        #endregion Properties - Public

        #region Properties - IDataManipulator

        public BusinessResult BR { get; set; }
        public ILogger Logger { get; set; }

        #endregion Properties - IDataManipulator

        #region Methods - Public

        public void Execute()
        {
            // Same rule as the copier: Count starts at -1 and must be set above zero.
            if (Count <= 0)
            {
                throw new InvalidOperationException("Count should be stricly positive.");
            }

            ActionDalService actionDalService = new ActionDalService();
            ActionInfoLevels actionInfoLevels = ActionInfoLevels.Default;
            ActionFilter actionFilter = new ActionFilter();

            actionFilter.RespectThreshold = false;
            actionFilter.DefaultFilterSettings = new DefaultFilterSettings();
            actionFilter.DefaultFilterSettings.FarmGroupIds = FarmGroupIds;

            ActionCollection actions = actionDalService.LoadActionsWithDependencies(null, Common.LoadingLevel.WithCacheAndGreOrPluPhaseCrops, actionInfoLevels, actionFilter, null, BR);

            if (BR.IsSuccess)
            {
                // Ordering by id before trimming means the same data always yields the same
                // selection.
                DataManipulatorHelper.SortEntities(actions, item => item.Id);
                actions.RemoveAll(action => ExcludedIds.Contains(action.Id));

                // When fewer actions remain than Count, all of them are deleted. Example: 10
                // loaded, 2 excluded and Count 5 deletes the first 5 of the 8 left; with only 3
                // left, all 3 go and the log shows 3/5.
                if (actions.Count > 0 && actions.Count > Count)
                {
                    actions = new ActionCollection(actions.GetRange(0, Count));
                }

                actionFilter = new ActionFilter();
                List<Guid> actionIds = actions.Select(action => action.Id).ToList();
                actionDalService.DeleteActions(actionIds, false, ActionDeleteMode.ExCulture, actionFilter, null, BR);

                if (BR.IsSuccess)
                {
                    // The ids are recorded only if DeleteActions left BR successful.
                    DeletedIds.AddRange(actionIds);
                }
            }

            // Runs whatever the outcome, so a failed load still logs 0 against the requested Count
            // on a fresh instance.
            Logger.Log(string.Format(CultureInfo.CurrentCulture, "DataManipulator - Action - Delete : {0}/{1}", DeletedIds.Count, Count));
        }

        #endregion Methods - Public
    }
}
