using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Core.List;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Fournisseur de données de type <see cref="LookupOADCommandKind"/>
    /// </summary>
    public class LookupOADCommandKindDataProvider : QueryPVDataProviderBase<LookupOADCommandKindDataProvider, int, LookupOADCommandKind, LookupOADCommandKindFilter>
    {
        static LookupOADCommandKindDataProvider()
        {
            // The cache is scoped to Business, and AreEqualsEvent decides when a new filter can
            // reuse a cached query instead of calling the server.
            Description.QueryCacheDescription = new QueryCacheDescription<int, LookupOADCommandKind, LookupOADCommandKindFilter>(ObjectScope.Business);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }
        static bool QueryCacheDescription_AreEqualsEvent(LookupOADCommandKindFilter publicQuery, LookupOADCommandKindFilter cachedQuery)
        {
            return AreEqualsEvent(publicQuery, cachedQuery);
        }
        /// <summary>
        /// Méthode contenant la logique d'obtention des données
        /// </summary>
        /// <param name="query">Le filtre passé en paramètre par la méthode appelante</param>
        /// <param name="businessResult">Le résultat renvoyé par la méthode appelante</param>
        /// <returns>La liste de valeurs obtenues par appel serveur</returns>
        protected override IEnumerable<LookupOADCommandKind> LoadData(LookupOADCommandKindFilter query, out BusinessResult businessResult)
        {
            // The whole BusinessResult is handed back through the out parameter, so the caller
            // sees the service's violations; on failure, Value may be null.
            BusinessResult<List<LookupOADCommandKind>> countriesResult = ServiceProviderHelper<ILoadListService>.Instance.LoadOADCommandKinds(query);
            businessResult = countriesResult;
            return countriesResult.Value;
        }
    }
}
