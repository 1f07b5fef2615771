/*
 * Drives test-data changes on burrying modes by creating one single-use worker per call. Each
 * worker gets the shared BR and Logger, runs, and reports ids, which are kept only when BR shows
 * success. The three id lists accumulate across calls on the same instance, so earlier adds and
 * updates decide what later calls may touch. BR and Logger must be set before any call, since
 * every worker uses both.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.BurryingMode
{
    public sealed class BurryingModeDataManipulator : IDataManipulator
    {
        /// <summary>
        /// Ids created by Add; Delete and Update pass them on as exclusions so freshly copied rows
        /// are left alone.
        /// </summary>
        private readonly List<Guid> _addedIds = new List<Guid>();
        private readonly List<Guid> _updatedIds = new List<Guid>();
        private readonly List<Guid> _deletedIds = new List<Guid>();

        /// <inheritdoc />
        public BusinessResult BR { get; set; }

        /// <inheritdoc />
        public ILogger Logger { get; set; }

        /// <inheritdoc />
        public void Add(int count)
        {
            var copier = new BurryingModeTestCopier();
            copier.BR = BR;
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
            var deleter = new BurryingModeTestDeleter();
            deleter.BR = BR;
            deleter.ExcludedIds.AddRange(_addedIds);
            deleter.ExcludedIds.AddRange(_updatedIds);
            deleter.Count = count;
            deleter.Logger = Logger;

            deleter.Execute();

            if (BR.IsSuccess)
            {
                _deletedIds.AddRange(deleter.DeletedIds);
            }
        }

        /// <inheritdoc />
        public void Update(int count)
        {
            var updater = new BurryingModeTestUpdater();
            updater.BR = BR;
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
