/*
 * Supplies the rootstock specifics for the generic delete manager. Names shown come from the
 * view's Name, and all ids go to the input rootstock service in one call. A deleted view is
 * updated by marking its entity hidden rather than by removing it.
 */
using System;
using System.Collections.Generic;

using Lanlavik.Data;

using Lanlavik.Windows.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Rootstock;
using Lanlavik.PV.Core.List.Rootstock.InputRootstock;

namespace Lanlavik.PV.Core.List.Rootstock
{
	public class RootstockDeleteManager : EntityDeleteManager<Common.List.Rootstock.Rootstock, RootstockView, global::System.Guid>
	{
		public RootstockDeleteManager(UIListModule<Common.List.Rootstock.Rootstock, RootstockView> module)
			: base(module)
		{
			// Path and entity label used for the base manager's delete messages.
			this.DeleteMessagesPath = "Core.List.Rootstock";
			this.Entity = "Rootstock";
		}

        protected override string GetName(RootstockView view)
        {
            return view.Name;
        }

        protected override void DeleteEntities(List<global::System.Guid> ids, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

            businessResult.Merge(ServiceProviderHelper<IInputRootstockService>.Instance.DeleteRootstocks(ids));
		}

		protected override void UpdateEntityView(RootstockView view)
		{
			if (view != null)
			{
				// The property notification below is raised even when IsVisible was already 0, so
				// bindings refresh in either case.
				if (view.Entity.IsVisible != 0)
				{
					view.Entity.IsVisible = 0;
				}
			    RootstockView.IsVisibleProperty.RaiseProperty(view);
			}
		}
	}
}
