using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// Represents the supply footer arguments.
    /// </summary>
    public class SupplyFooterNotifierEventArgs : FooterNotifierEventArgs
    {        
        /// <summary>
        /// Gets or sets the default filter settings of the supply page.
        /// </summary>
        public DefaultFilterSettings DefaultFilter { get; set; }

        /// <summary>
        /// Gets or sets the current farm group id.
        /// </summary>
        public Guid? CurrentFarmGroupId { get; set; }

        /// <summary>
        /// Gets or sets the farm group ids.
        /// </summary>
        public List<Guid> FarmGroupIds { get; set; }

        /// <summary>
        /// Gets or sets the supply kinds.
        /// </summary>
        public SupplyKinds SupplyKinds { get; set; }

        /// <summary>
        /// Gets or sets the supply categories.
        /// </summary>
        public SupplyCategories SupplyCategories { get; set; }
    }

    /// <summary>
    /// Represents the arguments to notify to the parent tile the user input actions in the target footer.
    /// </summary>
    public sealed class TargetFooterNotifierEventArgs : FooterNotifierEventArgs
    {
        /// <summary>
        /// Lets the parent tile veto an add requested from the target footer; false by default, so
        /// the add proceeds unless a handler sets it.
        /// </summary>
        private bool _cancelAdd;

        /// <summary>
        /// Gets or sets the CancelAdd property.
        /// </summary>
        public bool CancelAdd
        {
            get
            {
                return this._cancelAdd;
            }

            set
            {
                this._cancelAdd = value; 
            }
        }
    }
}
