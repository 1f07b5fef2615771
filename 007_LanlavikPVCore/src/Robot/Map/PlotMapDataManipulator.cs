/*
 * Makes test changes to map plots. Each Add, Delete or Update call hands the work to a new copier,
 * deleter or updater, which shares BR and Logger and is limited to FarmIds. Only Delete also
 * passes FarmGroupIds. The ids a helper returns are stored only when BR reports success. Delete
 * then excludes ids from earlier adds and updates, and Update excludes earlier adds. Set BR,
 * Logger and the farm lists before calling.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Robot.Log;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Robot.Map
{
    /// <summary>
    /// Manipulateur de plot.
    /// </summary>
    public sealed class PlotMapDataManipulator : IDataManipulator
    {
        /// <inheritdoc />
        public BusinessResult BR { get; set; }

        /// <inheritdoc />
        public ILogger Logger { get; set; }

        /// <summary>
        /// These hold map object ids as the copier reports them. The deleter and updater match
        /// their exclusions against map object ids, so the ids are kept in that form.
        /// </summary>
        private readonly List<Guid> _addedIds = new List<Guid>();
        private readonly List<Guid> _updatedIds = new List<Guid>();
        private readonly List<Guid> _deletedIds = new List<Guid>();

        /// <summary>
        /// Ids des ferme où ajouter, supprimer, mettre à jour.
        /// </summary>
        public List<Guid> FarmIds { get; } = new List<Guid>();

        /// <summary>
        /// Ids des groupe de ferme où ajouter, supprimer, mettre à jour.
        /// </summary>
        public List<Guid> FarmGroupIds { get; } = new List<Guid>();

        #region Methods

        /// <inheritdoc />
        public void Add(int count)
        {
            PlotMapTestCopier plotCopier = new PlotMapTestCopier();
            plotCopier.BR = BR;
            plotCopier.FarmIds.AddRange(FarmIds);
            plotCopier.Count = count;
            plotCopier.Logger = Logger;
            plotCopier.Execute();

            if (BR.IsSuccess)
            {
                _addedIds.AddRange(plotCopier.CopiedIds);
            }
        }

        /// <inheritdoc />
        public void Delete(int count)
        {
            PlotMapTestDeleter plotDeleter = new PlotMapTestDeleter();
            plotDeleter.BR = BR;
            plotDeleter.FarmIds.AddRange(FarmIds);
            // FarmGroupIds reach only the deleter's filter; adds and updates are limited to
            // FarmIds alone.
            plotDeleter.FarmGroupIds.AddRange(FarmGroupIds);
            plotDeleter.ExcludedIds.AddRange(_addedIds);
            plotDeleter.ExcludedIds.AddRange(_updatedIds);
            plotDeleter.Count = count;
            plotDeleter.Logger = Logger;
            plotDeleter.Execute();

            if (BR.IsSuccess)
            {
                _deletedIds.AddRange(plotDeleter.DeletedIds);
            }
        }

        /// <inheritdoc />
        public void Update(int count)
        {
            PlotMapTestUpdater plotUpdater = new PlotMapTestUpdater();
            plotUpdater.BR = BR;
            // Only fresh copies are skipped here, so a plot already moved by one Update can be
            // moved again by a later one.
            plotUpdater.ExcludedIds.AddRange(_addedIds);
            plotUpdater.FarmIds.AddRange(FarmIds);
            plotUpdater.Count = count;
            plotUpdater.Logger = Logger;
            plotUpdater.Execute();

            if (BR.IsSuccess)
            {
                _updatedIds.AddRange(plotUpdater.UpdatedIds);
            }
        }

        #endregion Methods
    }
}
