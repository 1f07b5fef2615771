/*
 * Loads the contracts of one partner, keyed by Guid, for the contract lookup, behind a query cache
 * set up once in the static constructor. LoadData reads them from LookupOADContractData by
 * PartnerId.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.OAD;
using System.Collections.Generic;
using System;

namespace Lanlavik.PV.Core.OAD
{
	/// <summary>
	/// Lookup de service connecté par prestataire.
	/// </summary>
	public class LookupOADContractDataProvider : QueryPVDataProviderBase<LookupOADContractDataProvider, Guid, LookupOADContract, LookupOADContractFilter>
	{
		static LookupOADContractDataProvider()
		{
			Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupOADContract, LookupOADContractFilter>();
			Description.QueryCacheDescription.AreEqualsEvent +=
				new QueryEqualsDelegate<LookupOADContractFilter>(QueryCacheDescription_AreEqualsEvent);
		}

		/// <summary>
		/// Cached results are reused for any filter whose PartnerId matches by GuidHelper.IsEqual;
		/// other filter fields are ignored.
		/// </summary>
		private static Boolean QueryCacheDescription_AreEqualsEvent(LookupOADContractFilter publicQuery, LookupOADContractFilter cachedQuery)
		{
			return GuidHelper.IsEqual(publicQuery.PartnerId, cachedQuery.PartnerId);
		}

		/// <summary>
		/// Charge la donnée.
		/// </summary>
		/// <param name="query">Filtre contenant l'identifiant du prestataire.</param>
		/// <param name="businessResult">Résultat du test.</param>
		protected override IEnumerable<LookupOADContract> LoadData(LookupOADContractFilter query, out BusinessResult businessResult)
		{
			// No violations are ever recorded here, so callers checking this result never raise an
			// error from this provider.
			businessResult = new BusinessResult();
			return LookupOADContractData.Get(query.PartnerId);
		}
	}
}
