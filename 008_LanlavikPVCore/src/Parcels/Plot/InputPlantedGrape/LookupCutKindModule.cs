/*
 * Exposes cut kinds as a lookup list through the shared LookupCutKindDataProvider instance. A
 * single key resolves through the provider's GetEntity, and full lists come from GetEntities
 * sorted by name. Each item's Name is also its display text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape
{
	public class LookupCutKindModule : UICustomLookupModule<LookupCutKindModule, LookupCutKind, Int32, LookupCutKindFilter>
	{
		protected override LookupCutKind KeyToEntity(Int32 key)
		{
			return InstanceFor<LookupCutKindDataProvider>(LookupCutKindDataProvider.Description).GetEntity(key);
		}

		protected override IEnumerable<LookupCutKind> LoadEntities()
		{
			var entities = InstanceFor<LookupCutKindDataProvider>(LookupCutKindDataProvider.Description).GetEntities(Params.Entity, out var businessResult);
			// Throws instead of returning entities when the load reported violations.
			if (businessResult.HasViolations()) ThrowBusinessResult(businessResult);
			// The sort is by Name only, so entries with equal names keep no guaranteed relative
			// order.
			return entities.OrderBy(e => e.Name);
		}

		protected override string ViewToText(EntityViewBase<LookupCutKind> view)
		{
			return view.Entity.Name;
		}
	}
}
