/*
 * Keeps a global cache of exclusion causes keyed by Guid and fills it on demand from the input
 * exclusion cause service. Load asks the service only for ids not yet cached, then adds the
 * returned entities to the cache. Content wraps the same cache in a dictionary view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public class ExclusionCauseDataProvider : BusinessDataProviderBase
    {
        public static readonly BusinessDataProviderDescription<ExclusionCauseDataProvider> Description = new BusinessDataProviderDescription<ExclusionCauseDataProvider>(ObjectScope.Global);

        private Cache<Guid, ExclusionCause> Cache
        {
            get { return InstanceFor(_cacheDescription); }
        }
        private static CacheDescription<Guid, ExclusionCause> _cacheDescription = new CacheDescription<Guid, ExclusionCause>(ObjectScope.Global);

        /// <summary>
        /// Compatibilité avec l'ancienne methode d'accés via le FlowDocument.
        /// </summary>
        public CacheContentDictionary<Guid, ExclusionCause> Content
        {
            get
            {
                // Both callbacks passed here are empty, so entries come into this view only
                // through Load.
                return new CacheContentDictionary<Guid, ExclusionCause>(Cache,
                                                                        key => {},
                                                                        () => {});
            }
        }

        /// <summary>
        /// Charge les objets dont l'identifiant est passe en parametre. 
        /// </summary>
        /// <param name="causeIds">identifiants des causes d'exclusion</param>
        public void Load(IEnumerable<Guid> causeIds)
        {
            // Only ids missing from the cache are requested; e.g. inputs {a, b, c} with a cached
            // send {b, c}.
            List<Guid> ids = causeIds.Where(id => !Cache.ContainsByTechnicalKey(id)).ToList();
            // An empty input or a fully cached set returns without calling the service.
            if (ids.Count() == 0)
                return;

            var filter = new ExclusionCauseFilter();
            // The HashSet also drops duplicate ids from the input.
            filter.Ids = new HashSet<Guid>(ids);

            var result = ServiceProviderHelper<IInputExclusionCauseService>.Instance.Load(filter);
            Cache.Add(result.Value);
        }
    }
}
