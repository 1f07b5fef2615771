/*
 * Lookup over external variables keyed by name: the list and key resolution both come from the
 * shared provider instance, and each entity shows as its Name.
 */
using System.Collections.Generic;
using Lanlavik.PV.Core.Map.Copy;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Map.SideBar.Copy
{
	public class LookupExternalVariableModule : UICustomLookupModule<LookupExternalVariableModule, ExternalVariable, string>
	{
        protected override ExternalVariable KeyToEntity(string key)
		{
            // An unknown key yields the provider's default result rather than an exception.
            return InstanceFor(LookupExternalVariableDataProvider.Description).Get(key);
		}

        protected override string ViewToText(EntityViewBase<ExternalVariable> view)
		{
			return view.Entity.Name;
		}

        protected override IEnumerable<ExternalVariable> LoadEntities()
		{
            return InstanceFor(LookupExternalVariableDataProvider.Description).Items;
		}
	}
}
