/*
 * Orders harvest lookup entries. Used entries come before unused ones. When a filter value is set,
 * entries are then ordered by the helper's name-match comparison, using a case- and
 * diacritic-insensitive search. The remaining ties fall to origin kind ascending, then harvest
 * kind descending, then ordinal name.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Harvest
{
    public class LookupHarvestComparer : IComparer<LookupHarvest>
	{
		public string FilterValue
		{
			get
			{
				return _search.Search;
			}
			set
			{
				_search.Search = value;
			}
		}

		public LookupHarvestComparer()
		{
			_search = new StringWithoutDiacriticsSearch
			{
				IgnoreCase = true
			};
		}

		public int Compare(LookupHarvest x, LookupHarvest y)
		{
			int compare = GetMainGroupIndex(x) - GetMainGroupIndex(y);
			if (compare != 0)
			{
				return compare;
			}
			if (FilterValue != null)
			{
				compare = LookupComparerHelper.CompareFilterValueStartFirst(_search, x.Name, y.Name);
				if (compare != 0)
				{
					return compare;
				}
			}
			compare = x.HarvestOriginKind - y.HarvestOriginKind;
			if (compare != 0)
			{
				return compare;
			}
			compare = x.HarvestKind - y.HarvestKind;
			if (compare != 0)
			{
				// Negating reverses the order: for kinds 2 and 1 the difference is 1, which is
				// returned as -1, so the higher kind sorts first.
				return -compare;
			}
			compare = string.CompareOrdinal(x.Name, y.Name);
			return compare;
		}

		private static int GetMainGroupIndex(LookupHarvest s)
		{
			return (s.IsUsed == 1) ? 0 : 1;
		}

		private readonly StringWithoutDiacriticsSearch _search;
	}
}
