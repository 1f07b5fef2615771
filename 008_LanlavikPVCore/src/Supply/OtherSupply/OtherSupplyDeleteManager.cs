/*
 * Handles deletion of other supplies from a list module. It filters out read-only items, asks the
 * input service to delete the rest by id, names items by their description name, and then hides
 * each deleted supply's description.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Core.Supply.OtherSupply.InputOtherSupply;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Supply.OtherSupply {

    public class OtherSupplyDeleteManager : EntityDeleteManager<Common.Supply.OtherSupply.OtherSupply, OtherSupplyView, Guid> {

        #region Constructors

        public OtherSupplyDeleteManager(UIListModule<Common.Supply.OtherSupply.OtherSupply, OtherSupplyView> module) : base(module) {
            // Informations pour la modale de suppression
            DeleteMessagesPath = "Core.Supply.OtherSupply";
        }

        #endregion

        #region Methods

        #region Protected

        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult) {
            // The whole id list goes to the service in one call, and the service's result is
            // returned unchanged.
            businessResult = ServiceProviderHelper<IInputOtherSupplyService>.Instance.DeleteOtherSupplies(ids);
        }

        protected override string GetName(OtherSupplyView view) {
            return view.SupplyDescription.Name;
        }

        protected override void UpdateEntityView(OtherSupplyView view) {
            // Hiding is done by setting IsVisible to 0 on the entity. The property notification is
            // raised on the view in every case, even if the value was already 0, so bound controls
            // refresh.
            if (view.Entity.SupplyDescription.IsVisible != 0) {
                view.Entity.SupplyDescription.IsVisible = 0;
            }
            SupplyDescriptionView.IsVisibleProperty.RaiseProperty(view.SupplyDescription);
        }

        protected override List<OtherSupplyView> FilterItemsToDelete(List<OtherSupplyView> deletedItems) {
            // Read-only supplies are dropped before deletion. An empty list, or one with only
            // read-only items, gives an empty list.
            return deletedItems.FindAll(otherSupply => !otherSupply.IsReadOnly);
        }

        #endregion Protected

        #endregion Methods
    }
}
