namespace Lanlavik.PV.Core.Map.Spreading
{
    using System;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Map.Config.Sheet;
    using Lanlavik.PV.Core.Map.Config;
    using Lanlavik.PV.Core.Parcels.Plot;
    using Lanlavik.ServiceModel;

    /// <summary>
    /// Cache context for <see cref="SPEKind"/>.
    /// </summary>
    public class SpeKindDataProvider : BusinessDataProviderBase
    {
        #region Description

        /// <summary>
        /// The <see cref="SPEKind"/> business data provider description.
        /// </summary>
        public static readonly BusinessDataProviderDescription<SpeKindDataProvider> Description =
            new BusinessDataProviderDescription<SpeKindDataProvider>(ObjectScope.Instance);

        /// <summary>
        /// The cache description.
        /// </summary>
        private static CacheDescription<Guid, Common.Parcels.Plot.SPEKind> _cacheDescription =
            new CacheDescription<Guid, Common.Parcels.Plot.SPEKind>(ObjectScope.Instance);

        #endregion

        #region Cache

        /// <summary>
        /// Gets the cached <see cref="SPEKind"/> content.
        /// </summary>
        private Cache<Guid, Common.Parcels.Plot.SPEKind> Cache
        {
            get
            {
                return InstanceFor<Cache<Guid, Common.Parcels.Plot.SPEKind>>(_cacheDescription);
            }
        }

        /// <summary>
        /// Gets the cache content.
        /// </summary>
        public CacheContentDictionary<Guid, Common.Parcels.Plot.SPEKind> Content
        {
            get
            {
                // Cache content
                return new CacheContentDictionary<Guid, Common.Parcels.Plot.SPEKind>(this.Cache, Update);
            }
        }

        /// <summary>
        /// Update cache values.
        /// </summary>
        private void Update()
        {
            // Loaded at most once until the state is reset; this class has no way of its own to
            // reset it.
            if (Cache.State == CacheState.Updated)
            {
                return;
            }

            // Load SPEKinds
            BusinessResult result;
            // The business result is not checked, so a failed load still marks the cache as
            // updated.
            var listSPEKind = ServiceProviderHelper<IInputPlotService>.Instance.LoadSPEKinds(out result);
            Cache.Add(listSPEKind);

            // Set after adding, so a throw in Add leaves the cache to be loaded again on the next
            // read.
            Cache.State = CacheState.Updated;
        }

        #endregion
    }
}
