/*
 * Partner lookup control that reads partners from LookupOADPartnerDataProvider using the filter in
 * Params.Entity, raises any business violations, and lists them by Name.
 */
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common.OAD;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.OAD
{
	/// <summary>
	/// Recherche de prestataire.
	/// </summary>
	public class LookupOADPartnerModule : UICustomLookupModule<LookupOADPartnerModule, LookupOADPartner, System.Guid, LookupOADPartnerFilter>
	{
		protected override LookupOADPartner KeyToEntity(System.Guid key)
		{
			// A selected Guid is turned back into its partner through the same provider.
			return base.InstanceFor<LookupOADPartnerDataProvider>().GetEntity(key);
		}

		protected override IEnumerable<LookupOADPartner> LoadEntities()
		{
			BusinessResult businessResult;
			IEnumerable<LookupOADPartner> entities = base.InstanceFor<LookupOADPartnerDataProvider>().GetEntities(this.Params.Entity, out businessResult);

			if (businessResult.HasViolations())
			{
				base.ThrowBusinessResult(businessResult);
			}

			// Partners are listed in ascending Name order, which is also the text shown for each
			// view.
			return entities.OrderBy(e => e.Name);
		}

		protected override string ViewToText(EntityViewBase<LookupOADPartner> view)
		{
			return view.Entity.Name;
		}
	}
}
