/*
 * Serves a lookup of plot kinds: keys are resolved and lists loaded through the shared plot kind
 * data provider, and each kind shows as its name.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Lookup of the plot kinds (main, secondary, undersown... plot).
	/// </summary>
	public class LookupPVPlotKindModule : UICustomLookupModule<LookupPVPlotKindModule, LookupPVPlotKind, int, LookupPVPlotKindFilter>
	{
		protected override LookupPVPlotKind KeyToEntity(int key)
		{
			return InstanceFor<LookupPVPlotKindDataProvider>(LookupPVPlotKindDataProvider.Description).GetEntity(key);
		}

		protected override string ViewToText(EntityViewBase<LookupPVPlotKind> view)
		{
			return view.Entity.Name;
		}

		protected override IEnumerable<LookupPVPlotKind> LoadEntities()
		{
			var result = InstanceFor<LookupPVPlotKindDataProvider>(LookupPVPlotKindDataProvider.Description).GetEntities(Params.Entity, out var businessResult);
			// The lookup's own filter params drive the query, and the provider's business result
			// is checked before the loaded kinds are returned.
			CheckBusinessResult(businessResult);
			return result;
		}
	}
}
