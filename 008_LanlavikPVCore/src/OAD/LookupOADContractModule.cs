/*
 * Contract lookup control that gets its entities from LookupOADContractDataProvider, filtered by
 * the partner in Params.Entity, and shows each contract by its Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common.OAD;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.OAD
{
	/// <summary>
	/// Lookup de service connecté par prestataire.
	/// </summary>
	public class LookupOADContractModule : UICustomLookupModule<LookupOADContractModule, LookupOADContract, Guid, LookupOADContractFilter>
	{
		protected override LookupOADContract KeyToEntity(Guid key)
		{
			// Resolves a stored key back to its contract through the same provider.
			return base.InstanceFor<LookupOADContractDataProvider>().GetEntity(key);
		}

		protected override IEnumerable<LookupOADContract> LoadEntities()
		{
			BusinessResult businessResult;
			IEnumerable<LookupOADContract> entities = base.InstanceFor<LookupOADContractDataProvider>().GetEntities(this.Params.Entity, out businessResult);

			// Violations from loading are raised through ThrowBusinessResult before any entities
			// are returned.
			if (businessResult.HasViolations())
			{
				base.ThrowBusinessResult(businessResult);
			}

			// Entries are listed in ascending Name order.
			return entities.OrderBy(e => e.Name);
		}

		protected override string ViewToText(EntityViewBase<LookupOADContract> view)
		{
			return view.Entity.Name;
		}
	}
}
