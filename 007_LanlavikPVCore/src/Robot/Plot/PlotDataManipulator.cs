/*
 * Adds, updates and deletes plot data for testing by delegating each request to a dedicated test
 * copier, updater or deleter that shares this instance's BR and Logger. The instance remembers
 * which ids it has added and updated, so later calls on the same instance leave those rows alone:
 * Update skips added plots, and Delete skips both added and updated ones.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.Plot
{
    /// <summary>
    /// Gestionnaire de données de parcelle.
    /// </summary>
    public sealed class PlotDataManipulator : IDataManipulator
    {
        /// <summary>
        /// Ids touched by earlier calls on this instance; they grow only when the delegated step
        /// leaves BR successful.
        /// </summary>
        private readonly List<Guid> _addedIds = new List<Guid>();
        private readonly List<Guid> _updatedIds = new List<Guid>();
        private readonly List<Guid> _deletedIds = new List<Guid>();

        /// <summary>
        /// Identifiants d'exploitation.
        /// </summary>
        public List<Guid> FarmIds { get; } = new List<Guid>();

        /// <summary>
        /// Groupements d'exploitation.
        /// </summary>
        public List<Guid> FarmGroupIds { get; } = new List<Guid>();

        /// <summary>
        /// Résultat métier.
        /// </summary>
        public Data.BusinessResult BR { get; set; }

        /// <summary>
        /// Journal.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <inheritdoc />
        public void Add(int count)
        {
            var copier = new PlotTestCopier
            {
                BR = BR,
                Count = count,
                Logger = Logger
            };
            // Copies are scoped by farm ids only; FarmGroupIds is not passed to the copier.
            copier.FarmIds.AddRange(FarmIds);
            copier.Execute();

            if (BR.IsSuccess)
            {
                _addedIds.AddRange(copier.CopiedIds);
            }
        }

        /// <inheritdoc />
        public void Delete(int count)
        {
            var deleter = new PlotTestDeleter
            {
                BR = BR,
                Count = count,
                Logger = Logger
            };
            deleter.FarmIds.AddRange(FarmIds);
            deleter.FarmGroupIds.AddRange(FarmGroupIds);
            // Excluding added and updated ids keeps this instance from deleting rows it has just
            // created or modified.
            deleter.ExcludedIds.AddRange(_addedIds);
            deleter.ExcludedIds.AddRange(_updatedIds);
            deleter.Execute();

            if (BR.IsSuccess)
            {
                _deletedIds.AddRange(deleter.DeletedIds);
            }
        }

        /// <inheritdoc />
        public void Update(int count)
        {
            var updater = new PlotTestUpdater
            {
                BR = BR,
                Count = count,
                Logger = Logger
            };
            updater.FarmIds.AddRange(FarmIds);
            // Only freshly added plots are excluded here; plots updated by an earlier call are not
            // excluded.
            updater.ExcludedIds.AddRange(_addedIds);
            updater.Execute();

            if (BR.IsSuccess)
            {
                _updatedIds.AddRange(updater.UpdatedIds);
            }
        }
    }
}
