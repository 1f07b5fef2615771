/*
 * Deletes up to Count phyto records while skipping every id listed in ExcludedIds. Execute loads
 * all phytos with the threshold ignored, sorts them by Id through
 * DataManipulatorHelper.SortEntities, removes excluded ids, keeps the first Count and deletes them
 * by id through DeletePhytos. DeletedIds is filled only when deletion succeeds; errors of the
 * UsingError kind are then cleared from the shared BR and the result is logged.
 */
namespace Lanlavik.PV.Core.Robot.Phyto
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Data;

    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Common.Supply.Phyto;
    using Lanlavik.PV.Core.Supply.Phyto;

    using Log;

    #endregion

    /// <summary>
    /// The phyto test deleter.
    /// </summary>
    public sealed class PhytoTestDeleter
    {
        #region Properties

        /// <summary>
        /// Gets ExcludedIds.
        /// </summary>
        public List<Guid> ExcludedIds { get; } = new List<Guid>();

        /// <summary>
        /// Gets or sets the Count.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// Gets DeletedIds.
        /// </summary>
        public List<Guid> DeletedIds { get; } = new List<Guid>();

        /// <summary>
        /// Gets or sets BR.
        /// </summary>
        public BusinessResult BR { get; set; }

        /// <summary>
        /// Gets or sets Logger.
        /// </summary>
        public ILogger Logger { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// The execute.
        /// </summary>
        public void Execute()
        {
            // Count defaults to -1, so the caller must set a positive value first.
            if (this.Count <= 0)
            {
                throw new InvalidOperationException("Count should be stricly positive.");
            }

            var phytoDalService = new PhytoDalService();
            var filter = new PhytoFilter
            {
                RespectThreshold = false
            };
            var result = phytoDalService.LoadNoSync(filter);
            this.BR.Merge(result);
            
            if (this.BR.IsSuccess)
            {
                var phytos = result.Value;
                // Sorting happens before trimming, so the kept first Count follow the sorted order
                // rather than the load order.
                DataManipulatorHelper.SortEntities(phytos, item => item.Id);
                phytos.RemoveAll(phyto => this.ExcludedIds.Contains(phyto.Id));

                // Trimming happens only when more remain than asked: with 10 left and Count 3,
                // indices 0 to 2 are kept; with 2 left, both are.
                if (phytos.Count > 0 && phytos.Count > this.Count)
                {
                    phytos = new PhytoCollection(phytos.GetRange(0, this.Count));
                }

                filter = new PhytoFilter();
                // The ids are built into a list once, and the same list is used for the delete
                // call and for DeletedIds.
                var enumerable = phytos.Select(action => action.Id).ToList();
                
                this.BR.Merge(phytoDalService.DeletePhytos(enumerable, filter));

                if (this.BR.IsSuccess)
                {
                    this.DeletedIds.AddRange(enumerable);
                }
            }

            // UsingError entries are removed from BR whether or not the delete succeeded, before
            // the log line is written.
            this.BR.Clear(BusinessErrorKindsPV.EntityRef.UsingError);
            this.Logger.Log(string.Format(CultureInfo.CurrentCulture, "DataManipulator - Phyto - Delete : {0}/{1}", this.DeletedIds.Count, this.Count));
        }
        #endregion
    }
}
