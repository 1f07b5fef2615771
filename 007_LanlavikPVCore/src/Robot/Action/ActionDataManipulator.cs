/*
 * Runs add, delete and update passes over actions by giving a fresh copier, deleter or updater the
 * shared settings on each call and keeping the ids each helper reports. The kept ids last across
 * calls on the same instance. Later deletes skip actions added or updated earlier, and later
 * updates skip actions added earlier. BR and Logger must be set before any call, since each helper
 * reads BR right after its work.
 */
using System;
using System.Collections.Generic;

using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.Action
{
    public sealed class ActionDataManipulator : IDataManipulator
    {
        #region Properties

        private readonly List<Guid> _addedIds = new List<Guid>();
        private readonly List<Guid> _updatedIds = new List<Guid>();
        private readonly List<Guid> _deletedIds = new List<Guid>();

        #endregion

        #region Properties - Public

        /// <summary>
        /// Copied into each helper at call time, so changes made to the list after a call affect
        /// only later calls.
        /// </summary>
        public List<Guid> FarmGroupIds { get; } = new List<Guid>();

        #endregion Properties - Public

        #region Properties - IDataManipulator

        public Data.BusinessResult BR { get; set; }
        public ILogger Logger { get; set; }

        #endregion Properties - IDataManipulator

        #region Methods - Public

        public void Add(int count)
        {
            ActionTestCopier actionTestCopier = new ActionTestCopier();
            
            actionTestCopier.BR = BR;
            actionTestCopier.FarmGroupIds.AddRange(FarmGroupIds);
            actionTestCopier.Count = count;
            actionTestCopier.Logger = Logger;
            actionTestCopier.Execute();

            // Ids are kept only while BR still reports success after the helper has run.
            if (BR.IsSuccess)
            {
                _addedIds.AddRange(actionTestCopier.CopiedIds);
            }
        }

        public void Delete(int count)
        {
            ActionTestDeleter actionTestDeleter = new ActionTestDeleter();

            actionTestDeleter.BR = BR;
            actionTestDeleter.FarmGroupIds.AddRange(FarmGroupIds);
            // Excluding added and updated ids keeps actions this instance created or modified from
            // being picked for deletion.
            actionTestDeleter.ExcludedIds.AddRange(_addedIds);
            actionTestDeleter.ExcludedIds.AddRange(_updatedIds);
            actionTestDeleter.Count = count;
            actionTestDeleter.Logger = Logger;
            actionTestDeleter.Execute();

            if (BR.IsSuccess)
            {
                _deletedIds.AddRange(actionTestDeleter.DeletedIds);
            }
        }

        public void Update(int count)
        {
            ActionTestUpdater actionTestUpdater = new ActionTestUpdater();

            actionTestUpdater.BR = BR;
            actionTestUpdater.FarmGroupIds.AddRange(FarmGroupIds);
            actionTestUpdater.ExcludedIds.AddRange(_addedIds);
            actionTestUpdater.Count = count;
            actionTestUpdater.Logger = Logger;
            actionTestUpdater.Execute();

            if (BR.IsSuccess)
            {
                _updatedIds.AddRange(actionTestUpdater.UpdatedIds);
            }
        }

        #endregion Methods - Public
    }
}
