/*
 * Makes test changes to harvests. Each Add, Delete or Update call hands the work to a new copier,
 * deleter or updater, which shares this object's BR and Logger. The ids a helper reports are kept
 * only when BR reports success. Later calls then skip them: Delete skips harvests added or updated
 * earlier, and Update skips harvests added earlier. BR and Logger must be set before any call,
 * because every helper reads them.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Core.Robot.Log;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Robot.Harvest
{
    /// <summary>
    /// Manipulateur de collecte.
    /// </summary>
    public sealed class HarvestDataManipulator : IDataManipulator
    {
        /// <inheritdoc />
        public BusinessResult BR { get; set; }

        /// <inheritdoc />
        public ILogger Logger { get; set; }

        /// <summary>
        /// These are the ids of harvests created by Add. Delete and Update are given them as
        /// exclusions, so that new copies are neither deleted nor modified.
        /// </summary>
        private readonly List<Guid> _addedIds = new List<Guid>();
        private readonly List<Guid> _updatedIds = new List<Guid>();
        private readonly List<Guid> _deletedIds = new List<Guid>();

        #region Methods

        /// <inheritdoc />
        public void Add(int count)
        {
            HarvestTestCopier harvestCopier = new HarvestTestCopier();
            harvestCopier.BR = BR;
            harvestCopier.Count = count;
            harvestCopier.Logger = Logger;
            harvestCopier.Execute();

            if (BR.IsSuccess)
            {
                _addedIds.AddRange(harvestCopier.CopiedIds);
            }
        }

        /// <inheritdoc />
        public void Delete(int count)
        {
            HarvestTestDeleter harvestDeleter = new HarvestTestDeleter();
            harvestDeleter.BR = BR;
            // Both lists are excluded, so a harvest created or modified earlier in the run is
            // never chosen for deletion.
            harvestDeleter.ExcludedIds.AddRange(_addedIds);
            harvestDeleter.ExcludedIds.AddRange(_updatedIds);
            harvestDeleter.Count = count;
            harvestDeleter.Logger = Logger;
            harvestDeleter.Execute();

            if (BR.IsSuccess)
            {
                _deletedIds.AddRange(harvestDeleter.DeletedIds);
            }
        }

        /// <inheritdoc />
        public void Update(int count)
        {
            HarvestTestUpdater harvestUpdater = new HarvestTestUpdater();
            harvestUpdater.BR = BR;
            harvestUpdater.ExcludedIds.AddRange(_addedIds);
            harvestUpdater.Count = count;
            harvestUpdater.Logger = Logger;
            harvestUpdater.Execute();

            if (BR.IsSuccess)
            {
                _updatedIds.AddRange(harvestUpdater.UpdatedIds);
            }
        }

        #endregion Methods
    }
}
