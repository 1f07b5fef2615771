using Lanlavik.Data;
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Core.List.Operation.InputOperation;
using Lanlavik.Windows.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.Operation {
    /// <summary>
    /// Delete Manager for <see cref="Lanlavik.PV.Common.List.Operation.Operation"/> entity
    /// </summary>
    public class OperationDeleteManager : EntityDeleteManager<Lanlavik.PV.Common.List.Operation.Operation, OperationView, Guid> {

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="module">UIModule mother</param>
        public OperationDeleteManager(UIListModule<Lanlavik.PV.Common.List.Operation.Operation, OperationView> module) :
            base(module) {

            // Base path used to find the delete confirmation and result messages for operations.
            DeleteMessagesPath = "Core.List.Operation";
        }

        /// <summary>
        /// Get the name of the specified view to be displayed in delete confirmation message.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <returns>The entity name.</returns>
        protected override string GetName(OperationView view) {

            return view.Name;
        }

        /// <summary>
        /// Tries to delete the entities.
        /// </summary>
        /// <param name="ids">Identifiers of the entities to be deleted.</param>
        /// <param name="businessResult">The business result.</param>
        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult) {
            OperationFilter filter = new OperationFilter();
            // Deletion runs with the current context's default filter settings, not any filter
            // shown in the list.
            filter.DefaultFilterSettings = PVContextManager.DefaultFilterSettings;
            ServiceProviderHelper<IInputOperationService>.Instance.DeleteOperations(filter, ids, out businessResult);

        }

        /// <summary>
        /// Updates the specified view after data have been deleted.
        /// </summary>
        /// <param name="view">The view to be updated.</param>
        protected override void UpdateEntityView(OperationView view) {
            if (view != null) {
                // Deleted rows are hidden by zeroing IsVisible instead of being removed from the
                // list.
                if (view.Entity.IsVisible != 0) {
                    view.Entity.IsVisible = 0;
                }
                // Raised even when IsVisible was already 0, so bound views refresh after every
                // delete.
                OperationView.IsVisibleProperty.RaiseProperty(view);
            }
        }
    }
}
