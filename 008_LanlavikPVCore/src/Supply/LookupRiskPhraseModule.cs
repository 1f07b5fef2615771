/*
 * Lookup module for risk phrases. It renders each entry as its code and phrase, loads entries
 * through the shared LookupRiskPhraseDataProvider using the module's parameter entity as the
 * filter, and resolves single keys through the same provider.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Supply;
using System.Collections;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.Data.Query;

namespace Lanlavik.PV.Core.Supply
{
	public class LookupRiskPhraseModule : UICustomLookupModule<LookupRiskPhraseModule, global::Lanlavik.PV.Common.Supply.LookupRiskPhrase, int, global::Lanlavik.PV.Common.Supply.LookupRiskPhraseFilter>
	{
		protected override string ViewToText(EntityViewBase<LookupRiskPhrase> view)
		{
            // With code C1 and phrase P, the text is "C1 :  P", with two spaces after the colon.
            return view.Entity.Code + " :  " + view.Entity.Phrase;
        }


		protected override IEnumerable<global::Lanlavik.PV.Common.Supply.LookupRiskPhrase> LoadEntities()
		{
            BusinessResult result;
            IEnumerable<LookupRiskPhrase> lityReturn= InstanceFor<LookupRiskPhraseDataProvider>(LookupRiskPhraseDataProvider.ContextDescription).GetEntities(this.Params.Entity, out result);
            // Violations are raised through ThrowBusinessResult, so the list is returned only when
            // none were reported.
            if (result.HasViolations()) this.ThrowBusinessResult(result);

            return lityReturn;
        }

		protected override LookupRiskPhrase KeyToEntity(int key)
		{
            return InstanceFor<LookupRiskPhraseDataProvider>(LookupRiskPhraseDataProvider.ContextDescription).GetEntity(key);
        }


        protected override IEnumerable<EntityViewBase<global::Lanlavik.PV.Common.Supply.LookupRiskPhrase>> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            // Error messages are enabled only once the typed criteria reach the minimum length:
            // with a minimum of 3, "ab" turns them off and "abc" turns them on.
            options.WithErrorMessage = param.Criteria.ToString().Length >= this.Params.Entity.FilterValueMinLength;
            return base.Filter(param, options, out autocompletion);
        }

    }
}
