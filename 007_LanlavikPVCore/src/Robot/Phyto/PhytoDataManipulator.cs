namespace Lanlavik.PV.Core.Robot.Phyto
{
    #region

    using System;
    using System.Collections.Generic;

    using Data;
    using Lanlavik.Data;

    using Log;

    #endregion

    /// <summary>
    ///     The phyto data manipulator.
    /// </summary>
    public sealed class PhytoDataManipulator : IDataManipulator
    {
        #region Fields

        /// <summary>
        ///     The _added ids.
        /// </summary>
        private readonly List<Guid> _addedIds = new List<Guid>();

        /// <summary>
        ///     The _updated ids.
        /// </summary>
        private readonly List<Guid> _updatedIds = new List<Guid>();

        /// <summary>
        ///     The _deleted ids.
        /// </summary>
        private readonly List<Guid> _deletedIds = new List<Guid>();
        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the BR.
        /// </summary>
        public BusinessResult BR { get; set; }

        /// <summary>
        ///     Gets or sets the Logger.
        /// </summary>
        public ILogger Logger { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// The add.
        /// </summary>
        /// <param name="count">
        /// The count.
        /// </param>
        public void Add(int count)
        {
            // BR and Logger are shared with each worker, so a failure in one step leaves BR
            // unsuccessful for the steps that follow.
            var phytoTestCopier = new PhytoTestCopier { BR = this.BR, Count = count, Logger = this.Logger };
            phytoTestCopier.Execute();
            if (this.BR.IsSuccess)
            {
                // Ids are kept only on success, and they are later passed on as exclusions.
                this._addedIds.AddRange(phytoTestCopier.CopiedIds);
            }
        }

        /// <summary>
        /// The delete.
        /// </summary>
        /// <param name="count">
        /// The count.
        /// </param>
        public void Delete(int count)
        {
            var phytoTestDeleter = new PhytoTestDeleter();
            phytoTestDeleter.BR = this.BR;
            // Phytos added in this session are never deleted by it, so they remain available for
            // later steps.
            phytoTestDeleter.ExcludedIds.AddRange(this._addedIds);
            // Updated phytos are excluded as well, so the update and delete counts refer to
            // different records.
            phytoTestDeleter.ExcludedIds.AddRange(this._updatedIds);
            phytoTestDeleter.Count = count;
            phytoTestDeleter.Logger = this.Logger;
            phytoTestDeleter.Execute();
            if (this.BR.IsSuccess)
            {
                this._deletedIds.AddRange(phytoTestDeleter.DeletedIds);
            }
        }

        /// <summary>
        /// The update.
        /// </summary>
        /// <param name="count">
        /// The count.
        /// </param>
        public void Update(int count)
        {
            var phytoTestUpdater = new PhytoTestUpdater();
            phytoTestUpdater.BR = this.BR;
            // Added phytos are not updated; phytos already updated may be updated again, as they
            // are not excluded here.
            phytoTestUpdater.ExcludedIds.AddRange(this._addedIds);
            phytoTestUpdater.Count = count;
            phytoTestUpdater.Logger = this.Logger;
            phytoTestUpdater.Execute();
            if (this.BR.IsSuccess)
            {
                this._updatedIds.AddRange(phytoTestUpdater.UpdatedIds);
            }
        }
        #endregion
    }
}
