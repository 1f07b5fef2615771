/*
 * Adapts the generic delete flow to ZNT kinds: items are named by their Name, deleted by Guid
 * through the input ZNT kind service, and their views get their visibility flag cleared. Outside
 * the MO customer kind, items that are reference entries are filtered out before deletion.
 */
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.List;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.ZNT.InputZNTKind;

namespace Lanlavik.PV.Core.List.ZNT
{
	public class ZNTKindDeleteManager : EntityDeleteManager<PV.Common.List.ZNT.ZNTKind, ZNTKindView, System.Guid>
	{
		public ZNTKindDeleteManager(UIListModule<Common.List.ZNT.ZNTKind, ZNTKindView> module) : base(module)
		{
			DeleteMessagesPath = "Core.List.ZNT";
		}

		#region Overridings

		protected override string GetName(ZNTKindView view)
		{
			return view.Name;
		}

		protected override void DeleteEntities(List<System.Guid> ids, out BusinessResult businessResult)
		{
			ServiceProviderHelper<IInputZNTKindService>.Instance.DeleteZNTKinds(ids, out businessResult);
		}

		protected override void UpdateEntityView(ZNTKindView view)
		{
			if (view.Entity.IsVisible)
			{
				view.Entity.IsVisible = false;
			}
			// Raised even when the flag was already false.
			ZNTKindView.IsVisibleProperty.RaiseProperty(view);
		}
		protected override List<ZNTKindView> FilterItemsToDelete(List<ZNTKindView> deletedItems)
		{
			CustomerKind solutionCustomerKind = FunctionManagerClientHelper.GetSolutionCustomerKind();
			if (solutionCustomerKind != CustomerKind.MO)
			{
				// Keeps only IsReferential 0, so selecting three items where one has IsReferential
				// 1 deletes two.
				deletedItems = deletedItems.Where(znt => znt.IsReferential == 0).ToList();
			}
			return deletedItems;
		}
        #endregion
    }
}
