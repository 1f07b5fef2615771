/*
 * Lookup list of sheet right link levels keyed by int. It loads through
 * LookupSheetRightLinkLevelDataProvider with Params.Entity, resolves keys through the same
 * provider, and shows each entry as the localized text of its RightLinkLevel.
 */
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Right;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Map.Config.Sheet
{
	public class LookupSheetRightLinkLevelModule : UICustomLookupModule<LookupSheetRightLinkLevelModule, LookupSheetRightLinkLevel, int, LookupSheetRightLinkLevelFilter>
	{
		public LookupSheetRightLinkLevelModule()
		{
		}

		protected override LookupSheetRightLinkLevel KeyToEntity(int key)
		{
			return InstanceFor<LookupSheetRightLinkLevelDataProvider>(LookupSheetRightLinkLevelDataProvider.Description).GetEntity(key);
		}

		protected override IEnumerable<LookupSheetRightLinkLevel> LoadEntities()
		{
			BusinessResult outContract;
			// Any violation reported by the provider is thrown instead of returning a partial
			// list.
			IEnumerable<LookupSheetRightLinkLevel> entities = InstanceFor(LookupSheetRightLinkLevelDataProvider.Description).GetEntities(Params.Entity, out outContract);
			if (outContract.HasViolations())
			{
				ThrowBusinessResult(outContract);
			}
			return entities;
		}

		protected override string ViewToText(EntityViewBase<LookupSheetRightLinkLevel> view)
		{
			// Text comes from the level's resource string, not from a stored name.
			return view.Entity.RightLinkLevel.GetResourceString();
		}
	}
}
