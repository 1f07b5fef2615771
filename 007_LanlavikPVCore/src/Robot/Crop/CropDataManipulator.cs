/*
 * Drives test-data changes on crops through one fresh CropTestCopier, CropTestDeleter or
 * CropTestUpdater per call. It shares its BR and Logger with the worker and records the ids the
 * worker reports when BR ends successful. Because the lists persist across calls, order matters:
 * after Add(3) creates ids A, B and C, a later Update or Delete skips those three, and Delete also
 * skips anything an earlier Update touched.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.Crop
{
    public sealed class CropDataManipulator : IDataManipulator
    {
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
            var copier = new CropTestCopier();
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
            var deleter = new CropTestDeleter();
            deleter.BR = BR;
            // Both added and updated ids are excluded, so a delete never removes rows this
            // instance created or already changed.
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
            var updater = new CropTestUpdater();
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
