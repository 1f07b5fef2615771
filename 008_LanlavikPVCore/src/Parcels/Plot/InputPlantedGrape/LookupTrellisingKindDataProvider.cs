/*
 * Supplies the trellising-kind reference list by calling the parcels service. Results are cached
 * per session through the query-cache description that the static constructor sets up.
 */
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.Parcels;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape
{
    /// <summary>
    /// Fournisseur de données pour les listes de référence des types de palissage.
    /// </summary>
    public class LookupTrellisingKindDataProvider : Lanlavik.PV.Common.DataProvider.QueryPVDataProviderBase<LookupTrellisingKindDataProvider, int, LookupTrellisingKind, LookupTrellisingKindFilter>
    {
        #region Constructors

        static LookupTrellisingKindDataProvider()
        {
            // A static constructor runs once per type, so these cache settings are shared by every
            // provider instance.
            Description.QueryCacheDescription = new QueryCacheDescription<int, LookupTrellisingKind, LookupTrellisingKindFilter>(ObjectScope.Session);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// Returning true makes every incoming filter match any cached one, so the filter never
        /// splits the cache.
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupTrellisingKindFilter publicQuery, LookupTrellisingKindFilter cachedQuery)
        {
            return true;
        }

        #endregion Constructors

        #region Overrides

        /// <summary>
        /// The query is ignored: the service loads all trellising kinds, and its business result is
        /// passed straight out.
        /// </summary>
        protected override IEnumerable<LookupTrellisingKind> LoadData(LookupTrellisingKindFilter query, out BusinessResult businessResult)
        {
            return ServiceProviderHelper<ILoadParcelsService>.Instance.LoadTrellisingKinds(out businessResult);
        }

        #endregion Overrides
    }
}
