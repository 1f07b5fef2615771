using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.OAD;

namespace Lanlavik.PV.Core.OAD
{
	/// <summary>
	/// Chargeur de données pour la lookup des prestataires de service.
	/// </summary>
	public class LookupOADPartnerDataProvider : QueryPVDataProviderBase<LookupOADPartnerDataProvider, System.Guid, LookupOADPartner, LookupOADPartnerFilter>
	{
		static LookupOADPartnerDataProvider()
		{
			// Set up once per type in the static constructor, before any query uses the cache.
			Description.QueryCacheDescription = new QueryCacheDescription<System.Guid, LookupOADPartner, LookupOADPartnerFilter>();
			Description.QueryCacheDescription.AreEqualsEvent +=
				new QueryEqualsDelegate<LookupOADPartnerFilter>(QueryCacheDescription_AreEqualsEvent);
		}

		/// <summary>
		/// A cached result is reused only when both NoSpotifarmRight and LoadingLevel match; any
		/// other filter field is ignored for cache matching, so it must not change the result set.
		/// </summary>
		private static System.Boolean QueryCacheDescription_AreEqualsEvent(LookupOADPartnerFilter publicQuery, LookupOADPartnerFilter cachedQuery)
		{
			return publicQuery.NoSpotifarmRight == cachedQuery.NoSpotifarmRight &&
				publicQuery.LoadingLevel == cachedQuery.LoadingLevel;
		}

		/// <summary>
		/// Charge la donnée.
		/// </summary>
		/// <param name="query">Filtre de recherche des prestataires.</param>
		/// <param name="businessResult">Résultat du test.</param>
		protected override IEnumerable<LookupOADPartner> LoadData(LookupOADPartnerFilter query, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			// The whole filter is passed on, unlike the contract loader, which passes only the
			// partner identifier.
			return LookupOADPartnerData.Get(query);
		}
	}
}
