using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using Lanlavik.PV.Common.Parcels.Islet;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    /// <summary>
    /// Delete helper for islets
    /// </summary>
    public class IsletDeleteManager : EntityDeleteManager<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView, System.Guid>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IsletDeleteManager" /> class.
        /// </summary>
        /// <param name="module">Module for access to the UI.</param>
        public IsletDeleteManager(UIListModule<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView> module) : base(module)
        {
            // Exception si varie
            if (this.DeletedViews.All(islet => islet.PVIsletKind == PVIsletKinds.Map))
                this.DeleteMessagesPath = @"Core.Map.UIMapForm";

            // Exception si îlot de surface
            else if (this.DeletedViews.All(islet => islet.PVIsletKind == PVIsletKinds.Islet))
                this.DeleteMessagesPath = @"Core.Parcels.Islet";

            // Exception si îlot issu du ALRARIX
            else if (this.DeletedViews.All(islet => islet.PVIsletKind == PVIsletKinds.ALRARIXIslet))
                this.DeleteMessagesPath = @"Core.Parcels.Islet.ALRARIXIslet";

            // Sinon îlot de trace
            else
                this.DeleteMessagesPath = @"Core.Parcels.Islet.Trace";
        }

        #endregion Constructors

        #region Overrides

        /// <summary>
        /// Actualy deletes data.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <param name="businessResult">The business result.</param>
        protected override void DeleteEntities(List<System.Guid> ids, out BusinessResult businessResult)
        {
            // Errors go back through businessResult instead of as exceptions.
            ServiceProviderHelper<IInputIsletService>.Instance.DeleteIslets(ids, out businessResult);
        }

        /// <summary>
        /// Gets the display name for use in result messages.
        /// </summary>
        /// <param name="view">The view to get the name of.</param>
        /// <returns>Display name for use in deleted/failed messages.</returns>
        protected override string GetName(IsletView view)
        {
            // Without a name only the unified code is shown, which avoids a trailing " - ".
            if (string.IsNullOrEmpty(view.Name)) return view.UnifiedCode;
            return view.UnifiedCode + " - " + view.Name;
        }

        #endregion Overrides
    }
}
