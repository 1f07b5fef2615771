using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.PACList;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Data Provider représentant le loaded de la liste des types d&#39;interventions à onserver dans l&#39;intercultures (vivant / mort)
	/// </summary>
	public class LookupInterplantingCoverDataProvider : QueryPVDataProviderBase<LookupInterplantingCoverDataProvider, short, LookupInterplantingCover, LookupInterplantingCoverFilter>
	{

		static LookupInterplantingCoverDataProvider()
		{
			// The query cache is scoped to the project, so its cached results are kept per
			// project.
			Description.QueryCacheDescription = new QueryCacheDescription<short, LookupInterplantingCover, LookupInterplantingCoverFilter>(ObjectScope.Project);
			Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
		}

		/// <summary>
		/// Permet de dire si les critères de la requête publique identifiée par le paramètre publicQuery sont égaux à ceux la requête du cache identifiée par le paramètre cachedQuery.
		/// </summary>
		/// <param name="publicQuery">Critères de la requête publique à comparer</param>
		/// <param name="cachedQuery">Critères de la requête mise en cache à comparer</param>
		private static bool QueryCacheDescription_AreEqualsEvent(LookupInterplantingCoverFilter publicQuery, LookupInterplantingCoverFilter cachedQuery)
		{
			// The base comparison does not include HarvestYearId, and without this check one
			// year's cached covers would be returned for another year.
			var result = AreEqualsEvent(publicQuery, cachedQuery);
			if (result)
			{
				result = publicQuery.HarvestYearId == cachedQuery.HarvestYearId;
			}
			return result;
		}

		/// <summary>
		/// Lecture des données à cacher.
		/// </summary>
		protected override IEnumerable<LookupInterplantingCover> LoadData(LookupInterplantingCoverFilter query, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			// Each distinct filter, including its harvest year, causes one service call; after
			// that the query cache serves the result.
			var result = ServiceProviderHelper<Core.List.PACList.ILoadPACListService>.Instance.LoadInterplantingCover(query);
			businessResult.Merge(result);
			return result.Value;
		}
	}
}
