/*
 * Lookup module for DBF column names, where the column name string serves as both key and display
 * text. Entities come from the provider for the current context, and its out business result is
 * passed to ThrowBusinessResult before the list is returned.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Import
{
	public class LookupDBFColumnsModule : UICustomLookupModule<LookupDBFColumnsModule, LookupDBFColumns, string, LookupDBFColumnsFilter>
	{

		protected override LookupDBFColumns KeyToEntity(string key)
		{
			return InstanceFor(LookupDBFColumnsDataProvider.ContextDescription).GetEntity(key);
		}

		protected override IEnumerable<LookupDBFColumns> LoadEntities()
		{
			BusinessResult result;
			var res = InstanceFor(LookupDBFColumnsDataProvider.ContextDescription).GetEntities(Params.Entity, out result);
			ThrowBusinessResult(result);

			return res;
		}

		protected override string ViewToText(EntityViewBase<LookupDBFColumns> view)
		{
			return view.Entity.ColumnName;
		}
	}
}
