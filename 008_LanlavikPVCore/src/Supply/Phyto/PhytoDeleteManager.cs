/*
 * Deletes phytos from a phyto list module through the phyto input service and reads each view's
 * name from its supply description. After a deletion the view is updated by hiding its supply
 * description and raising the IsVisible change on it.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    public class PhytoDeleteManager : EntityDeleteManager<Common.Supply.Phyto.Phyto,
        Lanlavik.PV.Core.Supply.Phyto.InputPhyto.PhytoView, Guid>
    {
        public PhytoDeleteManager(UIListModule<Common.Supply.Phyto.Phyto,
           Lanlavik.PV.Core.Supply.Phyto.InputPhyto.PhytoView> module)
            : base(module)
        {
            // This is the resource path prefix for this manager's delete messages.
            DeleteMessagesPath = "Core.Supply.Phyto";
        }

        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            // All ids go to the service in one call, and its business result is returned
            // unchanged.
            businessResult = ServiceProviderHelper<IInputPhytoService>.Instance.DeletePhytos(ids);
        }

        protected override void UpdateEntityView(Core.Supply.Phyto.InputPhyto.PhytoView view)
        {
            //On met à jour l'IsVisible de la fournitre pour la synchro en droite
            if (view != null)
            {
                // IsVisible is written only when it is not already 0, but the change is raised
                // either way so the bound supply description view refreshes.
                if (view.Entity.SupplyDescription.IsVisible != (short)0)
                {
                    view.Entity.SupplyDescription.IsVisible = 0;
                }
                SupplyDescriptionView.IsVisibleProperty.RaiseProperty(view.SupplyDescription);
            }
        }

        protected override string GetName(Core.Supply.Phyto.InputPhyto.PhytoView view)
        {
            return view.SupplyDescription.Name;
        }
    }
}
