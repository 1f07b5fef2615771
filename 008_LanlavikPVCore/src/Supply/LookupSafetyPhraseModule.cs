/*
 * Backs a lookup control for safety phrases by sending list loads and single-key resolution to the
 * application-scoped LookupSafetyPhraseDataProvider. The filter entity held in Params supplies
 * both the load criteria and the minimum criteria length used when filtering typed text.
 */
namespace Lanlavik.PV.Core.Supply
{
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.Data.Query;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Lookups;

    public class LookupSafetyPhraseModule : UICustomLookupModule<LookupSafetyPhraseModule, LookupSafetyPhrase, int, LookupSafetyPhraseFilter>
    {
        protected override string ViewToText(EntityViewBase<LookupSafetyPhrase> view)
        {
            // Each row reads as the entity's code, a spaced colon, then the phrase text.
            return view.Entity.Code + " :  " + view.Entity.Phrase;
        }

        protected override IEnumerable<LookupSafetyPhrase> LoadEntities()
        {
            BusinessResult businessResult;
            IEnumerable<LookupSafetyPhrase> returnedValue = this.InstanceFor<LookupSafetyPhraseDataProvider>(LookupSafetyPhraseDataProvider.ContextDescription).GetEntities(this.Params.Entity, out businessResult);

            // Violations from the service abort the load by throwing instead of returning the
            // list.
            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }

            return returnedValue;
        }

        protected override LookupSafetyPhrase KeyToEntity(int key)
        {
            return this.InstanceFor<LookupSafetyPhraseDataProvider>(LookupSafetyPhraseDataProvider.ContextDescription).GetEntity(key);
        }

        protected override IEnumerable<EntityViewBase<LookupSafetyPhrase>> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            // Error messages are enabled only once the typed criteria reach the filter's minimum
            // length. With FilterValueMinLength 3, "ab" turns them off and "abc" turns them on.
            options.WithErrorMessage = param.Criteria.ToString().Length >= this.Params.Entity.FilterValueMinLength;
            return base.Filter(param, options, out autocompletion);
        }
    }
}
