/*
 * Gives access to the ZNTKind entries for the session, keyed by Guid and held in a session-scoped
 * cache. Content wraps that cache and hands Update to it as the loading callback. Update fetches
 * the list from the ZNT kind service and marks the cache Loaded.
 */
using System;

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Core.List.ZNT;

namespace Lanlavik.PV.Core
{
    /// <summary>Classe métier MWC donnant accès à la liste des {d:Link Lanlavik.PV.Common.List.ZNT.ZNTKind} valides d'un utilisateur.</summary>
    public class ZntKindDataProvider : BusinessDataProviderBase
    {
        public static readonly BusinessDataProviderDescription<ZntKindDataProvider> Description = new BusinessDataProviderDescription<ZntKindDataProvider>(ObjectScope.Session);
        static CacheDescription<Guid, ZNTKind> _cacheDescription = new CacheDescription<Guid, ZNTKind>(ObjectScope.Session);

        private Cache<Guid, ZNTKind> Cache
        {
            get { return InstanceFor(_cacheDescription); }
        }
        #region Getters/Setters
        /// <summary>Accès au dictionnaire</summary>
        public CacheContentDictionary<Guid, ZNTKind> Content
        {
            get { return new CacheContentDictionary<Guid, ZNTKind>(this.Cache, Update); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns early once the cache is Loaded, so the service is only asked again after the
        /// cache state changes.
        /// </summary>
        private void Update()
        {
            if (Cache.State == CacheState.Loaded)
            {
                return;
            }

            var result = default(BusinessResult);
            var collection = ServiceProviderHelper<IInputZNTKindService>.Instance.LoadZNTKinds(false, out result);
            Cache.Add(collection);
            // The state is set only after Add succeeds, so a failed load leaves the cache not
            // Loaded.
            Cache.State = CacheState.Loaded;
        }
        #endregion
    }
}
