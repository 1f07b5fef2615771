/*
 * Supplies safety phrases to a lookup. LoadEntities fetches the raw phrases through the supply
 * load service. GetDisplayableEntities then narrows that set with the same
 * LookupSafetyPhraseFilter, dropping already-used phrases and phrases from another version.
 */
namespace Lanlavik.PV.Core.Supply
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DataProvider;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.ServiceModel;

    public class LookupSafetyPhraseDataProvider : DataProviderBase<int, LookupSafetyPhrase, LookupSafetyPhraseFilter>
    {
        /// <summary>
        /// Application-scoped description that callers such as the lookup module pass to
        /// InstanceFor to obtain this provider.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupSafetyPhraseDataProvider> ContextDescription =
            new BusinessDataProviderDescription<LookupSafetyPhraseDataProvider>(scope: Lanlavik.ComponentModel.ObjectScope.Application);

        protected override IEnumerable<LookupSafetyPhrase> LoadEntities(LookupSafetyPhraseFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            // The service also fills businessResult, which the lookup module checks for violations
            // before using the list.
            return ServiceProviderHelper<ILoadSupplyService>.Instance.LoadSafetyPhrases(parameters, out businessResult);
        }

        protected override IEnumerable<LookupSafetyPhrase> GetDisplayableEntities(IEnumerable<LookupSafetyPhrase> values, LookupSafetyPhraseFilter parameters)
        {
            // Stays null when values is null, so the caller then gets null rather than an empty
            // list. A null filter instead yields an empty list.
            List<LookupSafetyPhrase> returnedValues = null;

            if (values != null)
            {
                returnedValues = new List<LookupSafetyPhrase>();

                if (parameters != null)
                {
                    foreach (LookupSafetyPhrase safetyPhrase in values)
                    {
                        // Any phrase whose Id appears in SafetyPhrasesEverUsedIds is left out.
                        if (!parameters.SafetyPhrasesEverUsedIds.Contains(safetyPhrase.Id))
                        {
                            // A version mismatch drops a phrase only when both versions are set.
                            // With filter Version 2, a phrase at version 3 is skipped, while a
                            // phrase with no version is kept.
                            if (safetyPhrase.Version != null && parameters.Version != null && safetyPhrase.Version != parameters.Version)
                            {
                                continue;
                            }

                            returnedValues.Add(safetyPhrase);
                        }
                    }
                }
            }

            return returnedValues;
        }
    }
}
