/*
 * Supplies risk-phrase lookup entries. LoadEntities fetches them through the ILoadSupplyService
 * instance, and GetDisplayableEntities then narrows that list using the filter. Phrases whose id
 * is already listed as used are dropped. A version match is enforced only when both the phrase and
 * the filter carry a version. A single global-scope description lets callers share one provider
 * instance.
 */
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Supply
{
	public class LookupRiskPhraseDataProvider : DataProviderBase<int, global::Lanlavik.PV.Common.Supply.LookupRiskPhrase, global::Lanlavik.PV.Common.Supply.LookupRiskPhraseFilter>
	{
		protected override IEnumerable<global::Lanlavik.PV.Common.Supply.LookupRiskPhrase> LoadEntities(global::Lanlavik.PV.Common.Supply.LookupRiskPhraseFilter parameters, global::Lanlavik.PV.Common.LoadingKind loadingKind, out global::Lanlavik.Data.BusinessResult businessResult)
        {
            // Any business violations come back through businessResult for the caller to inspect.
            return global::Lanlavik.ServiceModel.ServiceProviderHelper<ILoadSupplyService>.Instance.LoadRiskPhrases(parameters, out businessResult);
        }

		protected override IEnumerable<global::Lanlavik.PV.Common.Supply.LookupRiskPhrase> GetDisplayableEntities(IEnumerable<global::Lanlavik.PV.Common.Supply.LookupRiskPhrase> values, global::Lanlavik.PV.Common.Supply.LookupRiskPhraseFilter parameters)
        {
			List<global::Lanlavik.PV.Common.Supply.LookupRiskPhrase> lResult = null;
			if (values != null) 
			{
				lResult = new List<global::Lanlavik.PV.Common.Supply.LookupRiskPhrase>();
				// With values present but no filter, the empty list is returned, so nothing is
				// displayed; null values give a null result instead.
				if (parameters != null)
				{
					foreach (var lItem in values)
					{
						if (!parameters.RiskPhrasesEverUsedIds.Contains(lItem.Id))
						{
						    // Example: filter version set and phrase version null, kept; both set
						    // and different, dropped; both set and equal, kept.
						    if (lItem.Version != null && parameters.Version != null)
							{
							    if (lItem.Version == parameters.Version)
								{
									lResult.Add(lItem);
								}
						    }
							else
							{
								lResult.Add(lItem);
							}
						}
					}
				}
			}

            return lResult;
        }

		public static readonly BusinessDataProviderDescription<LookupRiskPhraseDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupRiskPhraseDataProvider>(Lanlavik.ComponentModel.ObjectScope.Global);
	}
}
