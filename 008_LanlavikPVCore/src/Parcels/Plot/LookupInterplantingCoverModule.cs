using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.PACList;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Module pour le lookup du type des interventions à table
	/// </summary>
	public class LookupInterplantingCoverModule : UICustomLookupModule<LookupInterplantingCoverModule, LookupInterplantingCover, short, LookupInterplantingCoverFilter>
	{
		/// <summary>
		/// Récupère l&#39;élément correspondant à la clé donnée.
		/// </summary>
		/// <param name="key">Clé de l&#39;élément souhaité</param>
		protected override LookupInterplantingCover KeyToEntity(short key)
		{
			// A key is resolved through the same project-scoped provider and cache used for
			// listing.
			return InstanceFor<LookupInterplantingCoverDataProvider>(LookupInterplantingCoverDataProvider.Description).GetEntity(key);
		}

		/// <summary>
		/// Récupère la valeur texte a affciher de la vue lookup
		/// </summary>
		/// <param name="view">Vue du lookup</param>
		protected override string ViewToText(EntityViewBase<LookupInterplantingCover> view)
		{
			return view.Entity.Name;
		}

		/// <summary>
		/// Charge les types d&#39;interventions à table à proposer dans le lookup en fonction du filtre
		/// </summary>
		protected override IEnumerable<LookupInterplantingCover> LoadEntities()
		{
			// Results depend on the filter's harvest year, so changing the year in Params.Entity
			// changes which cache entry is used.
			var result = InstanceFor<LookupInterplantingCoverDataProvider>(LookupInterplantingCoverDataProvider.Description).GetEntities(Params.Entity, out var businessResult);
			// Service messages merged in LoadData surface here, so a failed load is reported
			// rather than showing an empty list silently.
			CheckBusinessResult(businessResult);
			return result;
		}
	}
}
