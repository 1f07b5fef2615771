using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core
{
    public class LoadService : Lanlavik.ServiceModel.ServiceBase, ILoadService
    {
        /// <summary>
        /// Loads the lists of the client's loading lists in one call: for each filter, in their order, the list the
        /// list service loads for a filter of that type (an empty list when it loads none), as one loading entry.
        /// </summary>
        public List<LookupLoadingEntity> LoadEntities(List<LookupFilterBase> filters, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            var lookupLoadingEntities = new List<LookupLoadingEntity>();
            var loadListService = new Lanlavik.PV.Core.List.LoadListService();
            foreach (LookupFilterBase filter in filters)
            {
                lookupLoadingEntities.AddRange(AddBusinessEntities(filter, LoadList(loadListService, filter, businessResult)));
            }
            return lookupLoadingEntities;
        }

        /// <summary>
        /// The list of the filter, loaded by the list service's method that takes a filter of its type (its other
        /// parameters the business result), its violations merged; null when no method takes it.
        /// </summary>
        private static IList LoadList(object loadListService, LookupFilterBase filter, BusinessResult businessResult)
        {
            MethodInfo method = loadListService.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(item =>
            {
                ParameterInfo[] parameters = item.GetParameters();
                return parameters.Length > 0 && parameters[0].ParameterType == filter.GetType()
                    && parameters.Skip(1).All(parameter => parameter.IsOut && parameter.ParameterType.GetElementType() == typeof(BusinessResult));
            });
            if (method == null)
            {
                return null;
            }

            object[] arguments = new object[method.GetParameters().Length];
            arguments[0] = filter;
            object list = method.Invoke(loadListService, arguments);
            foreach (BusinessResult result in arguments.Skip(1).OfType<BusinessResult>())
            {
                businessResult.Merge(result);
            }
            if (list is BusinessResult listResult)
            {
                businessResult.Merge(listResult);
                list = list.GetType().GetProperty("Value")?.GetValue(list);
            }
            return list as IList;
        }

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
