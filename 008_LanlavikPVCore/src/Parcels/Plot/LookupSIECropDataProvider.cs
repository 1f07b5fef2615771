using System.Collections.Generic;
using System.Linq;

using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;

using Lanlavik.Data;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Fournisseur de données de <see cref="LookupSIECrop"/> pour un LookupModule
	/// </summary>
	public class LookupSIECropDataProvider : QueryPVDataProviderBase<LookupSIECropDataProvider, System.Guid, LookupSIECrop, LookupSIECropFilter>
	{

		/// <summary>
		/// Type statique, évènement de mise en cache des paramètres de chargement des <see cref="LookupSIECrop"/>
		/// </summary>
		static LookupSIECropDataProvider()
		{
			// On crée un nouvel évènement qui définit comment comparer les requêtes pour savoir si le cache
			// est à jour. Notre classe LookupSIECropFilter contient la propriété HarvestYear
			// qui doit être prise en compte dans la comparaison. On utilise notre 
			// méthode AreEqualsEvent qui prends en compte cette propriété
			Description.QueryCacheDescription = new QueryCacheDescription<System.Guid, LookupSIECrop, LookupSIECropFilter>(Lanlavik.ComponentModel.ObjectScope.Local);
			// HarvestYear, FilterValue and IdsToLoad decide whether a cached load can be reused;
			// ExcludedSIECropId and DisplayUnmixableSIECrop are applied only at display time, so
			// they stay out of the key.
			Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
		}

		/// <summary>
		/// Evènement qui permet de savoir si 2 requêtes sont égales
		/// </summary>
		/// <param name="publicQuery">requête à comparer</param>
		/// <param name="cachedQuery">requête à comparer comparer</param>
		/// <returns></returns>
		protected static bool QueryCacheDescription_AreEqualsEvent(LookupSIECropFilter publicQuery, LookupSIECropFilter cachedQuery)
		{
			// On appelle l'implémentation par défaut pour comparer les propriété de QueryBase
			// IdsToLoad, LoadingLevel, PageNumber, PageSize
			bool areEquals = AreEqualsEvent(publicQuery, cachedQuery);

			// On surcharge la comparaison
			if (areEquals)
			{
				// Unlike the other providers, IdsToLoad is compared through EqualsHelper rather
				// than by reference.
				areEquals = publicQuery.HarvestYear == cachedQuery.HarvestYear &&
										EqualsHelper<System.Guid>.AreEquals(publicQuery.IdsToLoad, cachedQuery.IdsToLoad) &&
										publicQuery.LoadingLevel == cachedQuery.LoadingLevel &&
										publicQuery.FilterValue == cachedQuery.FilterValue;
			}
			return areEquals;
		}

		/// <summary>
		/// Permet de récupéerer les LookupSIECrop via le service
		/// </summary>
		/// <param name="query"><see cref="LookupSIECropFilter"/> utilisé pour filtrer les résultats</param>
		/// <param name="businessResult">résultat métier</param>
		/// <returns>collection des LookupSIECrop</returns>
		protected override IEnumerable<LookupSIECrop> LoadData(LookupSIECropFilter query, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			BusinessResult<LookupSIECropCollection> result = ServiceProviderHelper<ILoadParcelsService>.Instance.LoadSIECrops(query);
			businessResult.Merge(result);
			// The value is returned even when violations were merged into businessResult.
			return result.Value;
		}

		/// <summary>
		/// Get the displayable Element
		/// </summary>
		/// <param name="values">values</param>
		/// <param name="parameters">parameters</param>
		/// <returns>values</returns>
		protected override IEnumerable<LookupSIECrop> GetDisplayableEntities(IEnumerable<LookupSIECrop> values, LookupSIECropFilter parameters)
		{
			// Only a single crop can be excluded here.
			IEnumerable<LookupSIECrop> result = values.Where(item => item.Id != parameters.ExcludedSIECropId);
			result = result.Where(item => item.StartingYear <= parameters.HarvestYear && (!item.EndingYear.HasValue || item.EndingYear.Value >= parameters.HarvestYear));  //Campagne incluse dans la période de validité
			if (!parameters.DisplayUnmixableSIECrop)
			{
				// With DisplayUnmixableSIECrop off, only crops whose CanBeMixed equals 1 are kept,
				// so any other value hides the crop.
				result = result.Where(item => item.CanBeMixed == 1);
			}
			return result;
		}

	}
}
