/*
 * Loads the selected printing zones and their farms, then refreshes the list, and exposes the
 * right that governs page numbers. LoadData records whether any loaded zone carries a page number,
 * and PageNumberRightType combines that flag with the type of the linked SelectionModule.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Core.Map.PrintingZone.InputPrintingZone;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Core.Map.PrintingZone;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using System.Linq;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Printing
{
	public class SelectedPrintingZoneModule : UIListModule<Lanlavik.PV.Common.Map.PrintingZone.PrintingZone, PrintingZoneView>, ISelectionModule
	{
		private bool _hasPageNumber
			;

		public List<System.Guid> SelectedIds { get; set; }

		/// <summary>
		/// Yields the item views lazily in CurrentItems order; Count is read again on each step, so
		/// the sequence reflects the list as it stands during enumeration.
		/// </summary>
		public IEnumerable<PrintingZoneView> GetOrderedItems()
		{
			for (int i = 0; i < CurrentItems.Count; i++)
			{
				yield return CurrentItems.GetItemView(i);
			}
		}

		public ISelectionModule SelectionModule { get; set; }

		public void LoadData()
		{
			PrintingZoneFilter filter = new PrintingZoneFilter
			{
				Ids = new HashSet<System.Guid>(this.SelectedIds)
			};
			var businessResultServiceCall =
				ServiceProviderHelper<IInputPrintingZoneService>.Instance.Load(filter);
			CheckBusinessResult(businessResultServiceCall);
			CurrentEntities.LoadFrom(businessResultServiceCall.Value);
			// Example: zones whose page numbers are null and 3 give true; all null, or no zones at
			// all, give false.
			_hasPageNumber = CurrentEntities.Any(c => c.PageNumber != null);
			LoadCache();
			// Refresh is called only after both the entities and the farm lookup have loaded.
			Refresh();
		}

		private void LoadCache()
		{
			PV.Common.Third.Farm.LookupFarmFilter lookupFarmFilter =
				new PV.Common.Third.Farm.LookupFarmFilter()
				{
					LoadingLevel = PV.Common.LoadingLevel.Yield,
					IdsToLoad = new HashSet<System.Guid>(CurrentEntities.Select(item => item.FarmId))
				};
			Lanlavik.Data.BusinessResult businessResult;
			this.InstanceFor<Core.Third.Farm.LookupFarmDataProvider>(Core.Third.Farm.LookupFarmDataProvider.Description).GetEntities(lookupFarmFilter, out businessResult);
			CheckBusinessResult(businessResult);
		}

		public RightType PageNumberRightType
		{
			get
			{
				// NotAllowed unless a page number was loaded and SelectionModule is a
				// SelectedSpreadingUnitModule; a null SelectionModule fails the type test, so
				// GetType is never called on null.
				if (_hasPageNumber && SelectionModule is SelectedSpreadingUnitModule)
				{
					return PrintingZoneView.GetPageNumberRightType(SelectionModule.GetType());
				}

				return RightType.NotAllowed;
			}
		}
	}
}
