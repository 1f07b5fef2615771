/*
 * Backs a lookup of cultural practices by sending both kinds of fetch through the data provider
 * registered under LookupCulturalPracticeDataProvider.Description. A single entry is resolved by
 * its integer key, and the full list is loaded with the lookup's filter parameter and shown by
 * name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Map.Spreading
{
	public class LookupCulturalPracticeModule : UICustomLookupModule<LookupCulturalPracticeModule, LookupCulturalPractice, int, LookupCulturalPracticeFilter>
	{
		protected override LookupCulturalPractice KeyToEntity(int key)
		{
			return InstanceFor<LookupCulturalPracticeDataProvider>(LookupCulturalPracticeDataProvider.Description).GetEntity(key);
		}

		protected override IEnumerable<LookupCulturalPractice> LoadEntities()
		{
			BusinessResult businessResult;

			var entities = ((LookupCulturalPracticeDataProvider)InstanceFor<LookupCulturalPracticeDataProvider>(LookupCulturalPracticeDataProvider.Description)).GetEntities(Params.Entity, out businessResult);
			// Any problem the provider reported is handled here, before the list is returned; the
			// sort by name only runs when the result is enumerated.
			CheckBusinessResult(businessResult);

			return from e in entities orderby e.Name select e;
		}
		protected override string ViewToText(EntityViewBase<LookupCulturalPractice> view)
		{
			return view.Entity.Name;
		}
	}
}
