using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.Unit
{
    /// <summary>
    /// Data provider pour un type d'unité.
    /// </summary>
    public class LookupUnitKindDataProvider : DataProviderBase<UnitKinds, LookupUnitKind, LookupUnitKindFilter>
    {
        #region Description

        /// <summary>
        /// Cache aplpication des unités en cache.
        /// </summary>
        public static readonly CacheDescription<UnitKinds, LookupUnitKind> LookupUnitKindCacheDescription = new CacheDescription<UnitKinds, LookupUnitKind>(ObjectScope.Application);

        /// <summary>
        /// Description pour l'application.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupUnitKindDataProvider>
            ApplicationDescription = new BusinessDataProviderDescription<LookupUnitKindDataProvider>(ObjectScope.Application);

        #endregion

        #region Propriétés

        #region Cache

        /// <summary>
        /// Cache de la donnée.
        /// </summary>
        public Cache<UnitKinds, LookupUnitKind> LookupUnitKindCache
        {
            get { return InstanceFor<Cache<UnitKinds, LookupUnitKind>>(LookupUnitKindCacheDescription); }
        }

        #endregion

        #endregion

        #region Méthodes

        #region Chargement des données

        #region Closed Lookups

        /// <summary>
        /// Retourne tous les <see cref="LookupUnitKind"/> qui doivent être affichables selon le filtre passé en paramètres.
        /// </summary>
        /// <param name="values">Retourne tous les <see cref="LookupUnitKind"/>.</param>
        /// <param name="parameters">Filtre d'affichage.</param>
        /// <returns>Retourne tous les <see cref="LookupUnitKind"/> affichables.</returns>
        protected override IEnumerable<LookupUnitKind> GetDisplayableEntities(IEnumerable<LookupUnitKind> values, LookupUnitKindFilter parameters)
        {
            List<LookupUnitKind> result = new List<LookupUnitKind>();
            foreach (LookupUnitKind item in values)
            {
                // Same subset rule as for units: a kind shows only if all its flags are within the
                // displayable set, and None shows every kind.
                if (parameters.DisplayableUnitKinds == UnitKinds.None
                    || (parameters.DisplayableUnitKinds & item.Kind) == item.Kind)
                {
                    result.Add(item);
                }
            }

            // Trie par ordre d'importance
            return result.OrderBy(item => item.OrderNumber);
        }

        /// <summary>
        /// Charge la donnée.
        /// </summary>
        /// <param name="parameters">Parameter.</param>
        /// <param name="loadingKind">LoadingKind.</param>
        /// <param name="businessResult">BusinessResult.</param>
        /// <returns>Entity.</returns>
        protected override IEnumerable<LookupUnitKind> LoadEntities(LookupUnitKindFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            // Parameters and loadingKind are ignored; only input unit kinds are ever loaded.
            return ServiceProviderHelper<ILoadUnitService>.Instance.LoadUnitKinds(UnitUsageKinds.InputUnitKind, out businessResult);
        }

        #endregion

        /// <summary>
        /// Charge tous les types d'unité.
        /// </summary>
        public IEnumerable<LookupUnitKind> LoadUnitKinds()
        {
            // S'il y a un cache et qu'il n'est pas incomplet
            if (LookupUnitKindCache.State == CacheState.Hit)
            {
                // Si des messages sont stockés, on les affiche.
                BusinessResult businessResult;
                // The service is called only when the cache state is Hit, and the state is then
                // set to Filled. The cast requires the service to return a List.
                foreach (LookupUnitKind unitKind in (List<LookupUnitKind>)ServiceProviderHelper<ILoadUnitService>.Instance.LoadUnitKinds(UnitUsageKinds.InputUnitKind, out businessResult))
                {
                    LookupUnitKindCache.Add(unitKind);
                }
                // Messages are shown here because this method returns only the values and has no
                // BusinessResult to pass back.
                BusinessResultManager.DisplayBusinessResultMessages(businessResult);
                LookupUnitKindCache.State = CacheState.Filled;
            }

            return LookupUnitKindCache.Values;
        }

        #endregion

        #endregion
    }
}
