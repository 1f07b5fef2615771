using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Module pour le lookup des types d&#39;interventions
	/// </summary>
	public class LookupIAEKindModule : UICustomLookupModule<LookupIAEKindModule, LookupIAEKind, int, LookupIAEKindFilter>
	{
		/// <summary>
		/// Récupère l&#39;élément correspondant à la clé donnée.
		/// </summary>
		/// <param name="key">Clé de l&#39;élément souhaité</param>
		protected override LookupIAEKind KeyToEntity(int key)
		{
            // The provider is session-scoped, so this lookup shares the cache that GetEntities
            // fills.
            var exploitationDataProvider = InstanceFor<LookupIAEKindDataProvider>(LookupIAEKindDataProvider.Description);
            return exploitationDataProvider.GetEntity(key);
		}

		/// <summary>
		/// Récupère la valeur texte a affciher de la vue lookup
		/// </summary>
		/// <param name="view">Vue du lookup</param>
		protected override string ViewToText(EntityViewBase<LookupIAEKind> view)
		{
			return view.Entity.Name;
		}

		/// <summary>
		/// Charge les types d&#39;interventions à proposer dans le lookup en fonction du filtre
		/// </summary>
		protected override IEnumerable<LookupIAEKind> LoadEntities()
		{
			var exploitationDataProvider = InstanceFor<LookupIAEKindDataProvider>(LookupIAEKindDataProvider.Description);
            // Params.Entity is the lookup's current filter; its criteria are applied in memory on
            // the cached list.
            var result = exploitationDataProvider.GetEntities(Params.Entity, out var businessResult);
			// Business errors from the provider are reported here, before the entities are shown
			// in the lookup.
			CheckBusinessResult(businessResult);
			return result;
		}

	}
}
