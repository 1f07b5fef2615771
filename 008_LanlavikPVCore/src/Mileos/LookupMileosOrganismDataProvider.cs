using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.ServiceModel;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Mileos
{
	/// <summary>
	/// Chargeur de données pour la lookup des organismes producteurs Mileos.
	/// </summary>
	public class LookupMileosOrganismDataProvider : QueryPVDataProviderBase
		<LookupMileosOrganismDataProvider, string, LookupMileosOrganism, LookupMileosOrganismFilter>
	{
		static LookupMileosOrganismDataProvider()
		{
			// Set up once per type, before any query reaches the cache.
			Description.QueryCacheDescription = 
				new QueryCacheDescription
					<string, LookupMileosOrganism, LookupMileosOrganismFilter>();
			Description.QueryCacheDescription.AreEqualsEvent +=
				QueryCacheDescription_AreEqualsEvent;
		}

		static bool QueryCacheDescription_AreEqualsEvent
			(LookupMileosOrganismFilter publicQuery, 
			LookupMileosOrganismFilter cachedQuery)
		{
			// The cache key is the country alone, compared with ordinal, case-sensitive equality;
			// two null countries also count as equal.
			return string.Equals(publicQuery.Country, cachedQuery.Country);
		}

		/// <summary>
		/// Chargement des organismes Mileos.
		/// </summary>
		/// <param name="query">Le filtre pour la recherche.</param>
		/// <returns>Les organismes producteurs récupérés suivant le filtre de recherche.</returns>
		protected override IEnumerable<LookupMileosOrganism> LoadData
			(LookupMileosOrganismFilter query, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			// The organisms come from the remote service, not from local business data.
			var Result = ServiceProviderHelper<ILoadMileosService>.Instance.LoadMileosOrganisms(query);

			// Service violations are merged into the result, so the caller sees them through the
			// business result.
			businessResult.Merge(Result);
			return Result.Value;
		}


		/// <summary>
		/// Façon dont les organismes sont représentés.
		/// </summary>
		protected override IEnumerable<LookupMileosOrganism> GetDisplayableEntities
			(IEnumerable<LookupMileosOrganism> values,
			LookupMileosOrganismFilter parameters)
		{
			// Sorting by name happens at display time; the cached data keeps the order the service
			// returned.
			return values.OrderBy(item => item.Name);
		}
	}
}
