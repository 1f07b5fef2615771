/*
 * Backs a lookup control for computed rights, taking lists and single entries from
 * LookupComputedRightDataProvider and showing each entry by its Name.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common.Right;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Right
{
	public class LookupComputedRightModule : UICustomLookupModule<LookupComputedRightModule, LookupComputedRight, int, LookupComputedRightFilter>
	{
		protected override IEnumerable<LookupComputedRight> LoadEntities()
		{
			// A loading level of None becomes KeyAndParams before loading. This changes the Params
			// entity itself, so later loads keep the new level.
			if (base.Params.Entity.LoadingLevel == Lanlavik.PV.Common.LoadingLevel.None)
			{
				base.Params.Entity.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.KeyAndParams;
			}
			BusinessResult businessResult;
			IEnumerable<LookupComputedRight> result = base.InstanceFor<LookupComputedRightDataProvider>(LookupComputedRightDataProvider.Description).GetEntities(base.Params.Entity, out businessResult);
			// Violations from the load are raised before the result is returned.
			base.ThrowBusinessResult(businessResult);
			return result;
		}

		protected override LookupComputedRight KeyToEntity(int key)
		{
			return base.InstanceFor<LookupComputedRightDataProvider>(LookupComputedRightDataProvider.Description).GetEntity(key);
		}

		protected override string ViewToText(EntityViewBase<LookupComputedRight> view)
		{
			return view.Entity.Name;
		}

		protected override IEnumerable<EntityViewBase<LookupComputedRight>> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
		{
			// Error messages are enabled only once the criteria text reaches FilterValueMinLength.
			// With a minimum of 3, "ab" filters without errors and "abc" can report them.
			options.WithErrorMessage = param.Criteria.ToString().Length >= base.Params.Entity.FilterValueMinLength;
			return base.Filter(param, options, out autocompletion);
		}
	}
}
