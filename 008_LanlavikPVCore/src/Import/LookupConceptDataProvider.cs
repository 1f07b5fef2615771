/*
 * Supplies concepts to a lookup. It loads them through the import service, caches queries per
 * session and UI context, and keeps only concepts tied to an existing right function whose right
 * type isn't None, behind an empty first entry.
 */
using System.Globalization;
using System.Collections.Generic;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.Windows.Rights;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Import
{
	public class LookupConceptDataProvider : QueryPVDataProviderBase<LookupConceptDataProvider, int, LookupConcept, LookupConceptFilter>
	{
		static LookupConceptDataProvider()
		{
			Description.QueryCacheDescription = new QueryCacheDescription<int, LookupConcept, LookupConceptFilter>(ObjectScope.MultiInstanceBySessionAndUIContext);
			Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvents;
		}

		/// <summary>
		/// Two queries count as equal, and the cached result is reused, when their IdsToLoad
		/// compare equal with ==. No other filter field is considered.
		/// </summary>
		private static bool QueryCacheDescription_AreEqualsEvents(LookupConceptFilter publicQuery, LookupConceptFilter cachedQuery)
		{
			return publicQuery.IdsToLoad == cachedQuery.IdsToLoad;
		}
		protected override IEnumerable<LookupConcept> LoadData(LookupConceptFilter query, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			// The service result's messages are merged into the out result so callers can check
			// it. The service value is returned as is.
			BusinessResult<List<LookupConcept>> result = ServiceProviderHelper<ILoadIEService>.Instance.LoadIECustomConcepts(query);
			businessResult.Merge(result);
			return result.Value;
		}
		protected override IEnumerable<LookupConcept> GetDisplayableEntities(IEnumerable<LookupConcept> values, LookupConceptFilter parameters)
		{
            List<LookupConcept> conceptList = new List<LookupConcept>();
            // The entry with Id 0 and an empty name is added first, so the lookup always offers a
            // blank choice before any concept.
            LookupConcept emptyLookupConcept = new LookupConcept { Id = 0, Name = string.Empty,  };
			conceptList.Add(emptyLookupConcept);

			foreach (LookupConcept lookupConcept in values)
			{
				// Each Id is turned into the Concept enum through its invariant string form. A
				// concept is kept only if it has a right attribute and that function exists with a
				// right type other than None.
				Concept concept = EnumHelper.GetValueOfEnum<Concept>(lookupConcept.Id.ToString(CultureInfo.InvariantCulture));
				var editableFunction = EnumHelperPV.RightAttributeValueOf(concept).ToString(CultureInfo.InvariantCulture);
				if (EnumHelperPV.HasEnumRightAttribute(concept) && FunctionManager.Instance.GetFunction(editableFunction) != null && FunctionManager.Instance.GetFunction(editableFunction).RightType != Lanlavik.Rights.RightType.None)
				{
					conceptList.Add(lookupConcept);
				}
			}

			return conceptList;
		}

	}
}
