/*
 * Drives test-data changes on construction-mode equipment, limited to the farm groups listed in
 * FarmGroupIds, by running one fresh copier, deleter or updater per call. Each worker gets BR,
 * Logger, the current FarmGroupIds and the count. Ids a worker reports are kept only when BR shows
 * success. The kept ids act as exclusions for later calls, so an Update never touches rows an
 * earlier Add created.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.Equipment
{
    public sealed class EquipmentDataManipulator : IDataManipulator
    {
        private readonly List<Guid> _addedIds = new List<Guid>();
        private readonly List<Guid> _updatedIds = new List<Guid>();
        private readonly List<Guid> _deletedIds = new List<Guid>();

        /// <inheritdoc />
        public BusinessResult BR { get; set; }

        /// <inheritdoc />
        public ILogger Logger { get; set; }

        /// <inheritdoc />
        public List<Guid> FarmGroupIds { get; } = new List<Guid>();

        /// <inheritdoc />
        public void Add(int count)
        {
            var copier = new EquipmentTestCopier();
            copier.BR = BR;
            // AddRange copies the group ids at call time, so later edits to FarmGroupIds affect
            // only later calls.
            copier.FarmGroupIds.AddRange(FarmGroupIds);
            copier.Count = count;
            copier.Logger = Logger;

            copier.Execute();

            if (BR.IsSuccess)
            {
                _addedIds.AddRange(copier.CopiedIds);
            }
        }

        /// <inheritdoc />
        public void Delete(int count)
        {
            var deleter = new EquipmentTestDeleter();
            deleter.BR = BR;
            deleter.FarmGroupIds.AddRange(FarmGroupIds);
            // Deletes skip both added and updated ids, while updates skip only added ones, so an
            // updated row may be updated again.
            deleter.ExcludedIds.AddRange(_addedIds);
            deleter.ExcludedIds.AddRange(_updatedIds);
            deleter.Count = count;
            deleter.Logger = Logger;

            deleter.Execute();

            if (BR.IsSuccess)
            {
#pragma warning disable CA1826
                _deletedIds.AddRange(deleter.DeletedIds);
#pragma warning restore CA1826
            }
        }

        /// <inheritdoc />
        public void Update(int count)
        {
            var updater = new EquipmentTestUpdater();
            updater.BR = BR;
            updater.FarmGroupIds.AddRange(FarmGroupIds);
            updater.ExcludedIds.AddRange(_addedIds);
            updater.Count = count;
            updater.Logger = Logger;

            updater.Execute();

            if (BR.IsSuccess)
            {
                _updatedIds.AddRange(updater.UpdatedIds);
            }
        }
    }
}
