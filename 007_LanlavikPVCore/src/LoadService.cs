using System.Collections;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core
{
    public class LoadService : Lanlavik.ServiceModel.ServiceBase, ILoadService
    {
#pragma warning disable S1133 // Deprecated code should be removed
        /// <summary>
        /// Always returns exactly one loading entry for the filter; a null collection yields an
        /// empty collection rather than no entry, so callers still see the filter as loaded.
        /// </summary>
        private static List<LookupLoadingEntity> AddBusinessEntities(LookupFilterBase filter, IList businessEntities)
        {
            var lookupLoadingEntities = new List<LookupLoadingEntity>();
            if (businessEntities != null)
            {
                lookupLoadingEntities.Add(new LookupLoadingEntity()
                {
                    Filter = filter,
                    Entities = new LookupEntityCollection(businessEntities)
                });
            }
            else
            {
                lookupLoadingEntities.Add(new LookupLoadingEntity()
                {
                    Filter = filter,
                    Entities = new LookupEntityCollection()
                });
            }

            return lookupLoadingEntities;
        }
#pragma warning restore S1133 // Deprecated code should be removed

        /// <summary>
        /// Remplir les entités liées selon le genre:
        /// 1 liste foliaire par genre dans le filtre du genre
        /// </summary>
        private static List<LookupLoadingEntity> AddBusinessEntities(LookupFertiListDataFilter filter, Dictionary<FertiListDataKind, LookupFertiListDataCollection> lookupFertiListDatasByKind)
        {
            var lookupLoadingEntities = new List<LookupLoadingEntity>();
            // One entry per dictionary key, each filter narrowed to that single kind; an empty
            // dictionary returns an empty list.
            foreach (var fertiListDataKind in lookupFertiListDatasByKind.Keys)
            {
                // Each kind gets its own deep copy of the filter; reusing the shared instance
                // would leave every entry pointing at the last kind assigned.
                var fertiListDataFilter = Data.CloneableManager.DeepCopy(filter);
                fertiListDataFilter.FertiListDataKinds = new List<FertiListDataKind>() { fertiListDataKind };
                lookupLoadingEntities.Add(
                    new LookupLoadingEntity()
                    {
                        Filter = fertiListDataFilter,
                        Entities = new LookupEntityCollection(lookupFertiListDatasByKind[fertiListDataKind])
                    });
            }

            return lookupLoadingEntities;
        }

        /// <summary>
        /// Same per-kind split as the foliar lists: one deep-copied filter restricted to one group
        /// kind, paired with that kind's groups.
        /// </summary>
        private static List<LookupLoadingEntity> AddBusinessEntities(LookupFertiGroupFilter filter, Dictionary<FertiGroupKind, LookupFertiGroupCollection> lookupFertiGroupsByKind)
        {
            var lookupLoadingEntities = new List<LookupLoadingEntity>();
            foreach (var fertiGroupKind in lookupFertiGroupsByKind.Keys)
            {
                var fertiGroupFilter = Data.CloneableManager.DeepCopy(filter);
                fertiGroupFilter.FertiGroupKinds = new List<FertiGroupKind>() { fertiGroupKind };
                lookupLoadingEntities.Add(
                    new LookupLoadingEntity()
                    {
                        Filter = fertiGroupFilter,
                        Entities = new LookupEntityCollection(lookupFertiGroupsByKind[fertiGroupKind])
                    });
            }

            return lookupLoadingEntities;
        }
    }
}
