/*
 * Supplies a sheet lookup for the status bar. The candidates come from the categories of the sheet
 * manager's current item, keys resolve through the sheet data provider, and each entry shows its
 * name.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap;
using Lanlavik.PV.Core.Map.Sheet;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.StatusBar
{
	public class LookupActiveSheetModule : UICustomLookupModule<LookupActiveSheetModule, LookupSheet, Guid, LookupSheetFilter>
	{
		protected override IEnumerable<LookupSheet> LoadEntities()
		{
			// Flattens the sheets of every category into one list sorted by name; a sheet listed
			// under several categories appears once per category.
			return from item in InstanceFor<SheetManagerModule>(SheetManagerModule.Description).CurrentItem.MapCategories.SelectMany((MapCategoryView item) => item.MapCategorySheets)
				   select item.LookupSheet into item
				   orderby item.Name
				   select item;
		}

		protected override LookupSheet KeyToEntity(Guid key)
		{
			return InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description).GetEntity(key);
		}

		protected override string ViewToText(Windows.Data.EntityViewBase<LookupSheet> view)
		{
			// Casts the view to EditableAdapterBase, so any other view type throws
			// InvalidCastException.
			return ((EditableAdapterBase<LookupSheet>)view).Entity.Name;
		}
	}
}
