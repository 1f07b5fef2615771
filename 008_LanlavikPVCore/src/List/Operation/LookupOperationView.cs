using System;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.List.Operation {
    /// <summary>
    /// Lookup
    /// </summary>
    public class LookupOperationView : EntityViewBase<LookupOperation> {

        /// <summary>
        /// Foreground of the OperationName (corresponding to color depending on rights).
        /// </summary>
        public String ReferentialForeground {
            // Colour comes from both the referential flag and visibility, so hidden referential
            // operations can be told apart.
            get { return PVLookupHelper.GetForeground(Entity.IsReferential, Entity.IsVisible); }
        }

        /// <summary>
        /// FontStyle of the OperationName (corresponding to depending on referential).
        /// </summary>
        public String ReferentialFontStyle {
            // Font style depends only on the referential flag.
            get { return PVLookupHelper.GetReferentialFontStyle(Entity.IsReferential); }
        }
    }
}
