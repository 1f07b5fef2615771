using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    using Lanlavik.PV.Common.Parcels.Islet;

    /// <summary>
    /// Carries the blocks that were added, updated and deleted in one change notification.
    /// </summary>
    public class IsletDataChangedNotifierEventArgs : EventArgs
    {
        #region Cycle de vie

        /// <summary>
        /// Initializes a new instance of the <see cref="IsletDataChangedNotifierEventArgs"/> class.
        /// </summary>
        public IsletDataChangedNotifierEventArgs()
            : this(new List<Islet>(), new List<Islet>(), new List<Islet>())
        {
            // Empty
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IsletDataChangedNotifierEventArgs"/> class.
        /// </summary>
        /// <param name="added">The added.</param>
        /// <param name="updated">The updated.</param>
        /// <param name="deleted">The deleted.</param>
        public IsletDataChangedNotifierEventArgs(List<Islet> added, List<Islet> updated, List<Islet> deleted)
        {
            // The lists are stored as passed, not copied, so later changes by the caller are
            // visible to handlers; null lists are accepted as they are.
            Added = added;
            Updated = updated;
            Deleted = deleted;
        }
        #endregion Cycle de vie

        #region Properties
        /// <summary>
        /// Gets the added.
        /// </summary>
        /// <value>
        /// The added.
        /// </value>
        public List<Islet> Added { get; private set; }

        /// <summary>
        /// Gets the updated.
        /// </summary>
        /// <value>
        /// The updated.
        /// </value>
        public List<Islet> Updated { get; private set; }

        /// <summary>
        /// Gets the deleted.
        /// </summary>
        /// <value>
        /// The deleted.
        /// </value>
        public List<Islet> Deleted { get; private set; }
        #endregion
    }
}
