/*
 * Caches ObjectBusinessKind entries by Id, filled from every lookup sheet. Content wraps the
 * shared cache with Update as its refresh callback. Update does nothing once the cache state is
 * Updated; otherwise it loads all sheets at full level, adds each sheet's object business kinds
 * that are not yet cached, and marks the cache Updated. UpdateCache only resets that state so the
 * next Update call reloads the sheets.
 */
namespace Lanlavik.PV.Core.Map.Spreading
{
    using System;
    using System.Linq;

    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Map.Config;
    using Lanlavik.PV.Common.Map.Config.Sheet;
    using Lanlavik.PV.Core.Map.Config;

    /// <summary>
    /// Cache context for <see cref="ObjectBusinessKind"/>.
    /// </summary>
    public class ObjectBusinessKindDataProvider : BusinessDataProviderBase
    {
        #region Description

        /// <summary>
        /// The <see cref="ObjectBusinessKind"/> business data provider description.
        /// </summary>
        public static readonly BusinessDataProviderDescription<ObjectBusinessKindDataProvider> Description =
            new BusinessDataProviderDescription<ObjectBusinessKindDataProvider>(ObjectScope.Instance);

        /// <summary>
        /// The cache description.
        /// </summary>
        private static CacheDescription<Guid, ObjectBusinessKind> _cacheDescription =
            new CacheDescription<Guid, ObjectBusinessKind>(ObjectScope.Instance);

        #endregion

        #region Cache

        /// <summary>
        /// Gets the cached <see cref="ObjectBusinessKind"/> content.
        /// </summary>
        private Cache<Guid, ObjectBusinessKind> Cache
        {
            get
            {
                return InstanceFor<Cache<Guid, ObjectBusinessKind>>(_cacheDescription);
            }
        }

        /// <summary>
        /// Gets the cache content.
        /// </summary>
        public CacheContentDictionary<Guid, ObjectBusinessKind> Content
        {
            get
            {
                // Cache content
                return new CacheContentDictionary<Guid, ObjectBusinessKind>(this.Cache, Update);
            }
        }

        /// <summary>
        /// Updates cache values.
        /// </summary>
        private void Update()
        {
            if (Cache.State == CacheState.Updated)
            {
                return;
            }

            // Load LookupSheet
            LookupSheetFilter lookUpSheetFiler = new LookupSheetFilter();
            lookUpSheetFiler.LoadingLevel = LoadingLevel.Full;
            // Rights are turned off so they do not limit which sheets' business kinds get cached.
            lookUpSheetFiler.ApplyRights = false;

            foreach (var item in this.InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description)
                                     .GetEntities(lookUpSheetFiler).Value
                                     .SelectMany(item => item.SheetBusinessKind.ObjectBusinessKinds))
            {
                // A kind that appears on two sheets, or is already cached, is added only once, and
                // the instance already in the cache is kept.
                if (!Cache.ContainsByTechnicalKey(item.Id))
                {
                    Cache.Add(item.Id, item);
                }
            }

            Cache.State = CacheState.Updated;
        }

        /// <summary>
        /// Updates the cache content.
        /// </summary>
        public void UpdateCache()
        {
            if (Cache.State == CacheState.Updated)
            {
                // Existing entries are not cleared, so a reload only adds kinds whose Id is new.
                // Kinds removed from the sheets stay cached, and changed kinds keep their old
                // instance.
                Cache.State = CacheState.NotUpdated;
            }
        }

        #endregion
    }
}
