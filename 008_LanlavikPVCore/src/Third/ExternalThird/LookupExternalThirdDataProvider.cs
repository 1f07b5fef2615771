/*
 * Supplies lookup external thirds through an application-scoped query cache that loads from the
 * third loading service. The static constructor installs the cache with an equality check that
 * also compares company, farm group, third kinds and the spreading-unit flag. Cached results are
 * reused only when those fields match too. Each instance listens for external-third data changes
 * and rebuilds the cache by reloading the ids already cached plus the notified ones.
 * GetDisplayableEntities then filters the loaded items by visibility, kind, exclusion list and
 * company or farm group scope, and sorts them by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;

namespace Lanlavik.PV.Core.Third.ExternalThird
{
    /// <summary>
    /// Données des tiers externes
    /// </summary>
    public class LookupExternalThirdDataProvider : QueryPVDataProviderBase<LookupExternalThirdDataProvider, Guid, LookupExternalThird, LookupExternalThirdFilter>
    {

        static LookupExternalThirdDataProvider()
        {
            // The cache is created with ObjectScope.Application, and its equality hook is attached
            // before any instance exists.
            Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupExternalThird, LookupExternalThirdFilter>(ObjectScope.Application);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        public LookupExternalThirdDataProvider()
        {
            // Subscribes to the external-third change notifier so cached lookups are rebuilt when
            // thirds change.
            InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(ThirdDataChangedNotifierDescriptions.ExternalThirdDataNotifierChangedDescription).Notified += LookupExternalThirdDataProvider_Notified;
        }

        #region Méthodes

        private void LookupExternalThirdDataProvider_Notified(object sender, DataChangedNotifierEventArgs e)
        {           
            // Ignores null arguments and notifications whose Action is None.
            if (e != null && e.Action != StateContextInfoLevel.None)
            {
                BusinessResult businessResult;
                // Snapshot of the cached lookups, taken before Clear empties the cache.
                List<LookupExternalThird> cachedItem = GetEntities().ToList();
                LookupExternalThirdFilter filter = new LookupExternalThirdFilter();
                
                // At the QueryIds level the load goes by explicit ids, and LoadData also skips its
                // diagnostic.
                filter.LoadingLevel = LoadingLevel.QueryIds;
                if (cachedItem.IsNotNullOrEmpty() || e.Ids.IsNotNullOrEmpty())
                {
                    filter.IdsToLoad = new HashSet<Guid>();
                    //Ajout des élément actuellement en cache
                    foreach (LookupExternalThird item in cachedItem)
                    {
                        filter.IdsToLoad.Add(item.Id);
                    }
                    //Ajout des ids à mettre à jour
                    if (e.Action != StateContextInfoLevel.DeleteAction && e.Ids != null)
                    {
                        foreach (Guid id in e.Ids)
                        {
                            if (!filter.IdsToLoad.Contains(id))
                            {
                                filter.IdsToLoad.Add(id);
                            }
                        }
                    }
                }
                // Clear must follow the snapshot; the reload then refills the cache for the
                // collected ids.
                Clear();
                GetEntities(filter, out businessResult);
            }
        }

        private static bool QueryCacheDescription_AreEqualsEvent(LookupExternalThirdFilter publicQuery, LookupExternalThirdFilter cachedQuery)
        {
            // Base comparison first; the extra fields are checked only when it already matches.
            bool equals = AreEqualsEvent(publicQuery, cachedQuery);
            if (equals)
            {
                equals = (publicQuery.CompanyId == cachedQuery.CompanyId
                        && publicQuery.FarmGroupId == cachedQuery.FarmGroupId
                        && publicQuery.ThirdKinds == cachedQuery.ThirdKinds
                        && publicQuery.IsUsedSpreadingUnitOnly == cachedQuery.IsUsedSpreadingUnitOnly);
            }
            return equals;
        }
        /// <summary>
        /// Lit les données fournies par la requête
        /// </summary>
        /// <param name="query">Requête</param>
        /// <param name="businessResult">Retour de la requête</param>
        /// <returns>Données récupérées selon les critères de la query</returns>
        protected override IEnumerable<LookupExternalThird> LoadData(LookupExternalThirdFilter query, out BusinessResult businessResult)
        {
            try
            {
                // Diagnostic only: a non-id query with no company, no farm group and no farm group
                // list records an event with the current stack trace. Any exception in this block
                // is swallowed so loading continues.
                if (query.LoadingLevel != LoadingLevel.QueryIds)
                {
                    if (GuidHelper.IsNullOrEmpty(query.CompanyId)
                      && GuidHelper.IsNullOrEmpty(query.FarmGroupId))
                    {
                        if (query.FarmGroupIds == null || !query.FarmGroupIds.Any())
                        {
                            //H11202 : [Traces] Anomalie ObjectReference sur Cache (ZLController.GetPhytoLibraryContextForWS)
                            TraceEventParameters parms = new TraceEventParameters();
                            parms.SetProperty("CallStack", System.Environment.StackTrace);
                            Trace.TrackEvent("SuiviBug774602_FarmGroupIdNull", parms);
                        }
                    }
                }
            }
            catch (Exception)
            {
                //Ne pas bloquer et ne pas remonter l'erreur
            }
            // Runs whether or not the diagnostic ran or threw. The service fills businessResult.
            return ServiceProviderHelper<ILoadThirdService>.Instance.LoadExternalThirds(query, null, out businessResult);
        }

        /// <summary>
        /// Filtre les données à afficher en fonction des critères attendus par le formulaire
        /// </summary>
        /// <param name="values">Liste en provenance du service</param>
        /// <param name="parameters">Query</param>
        /// <returns></returns>
        protected override IEnumerable<LookupExternalThird> GetDisplayableEntities(IEnumerable<LookupExternalThird> values, LookupExternalThirdFilter parameters)
        {
            List<LookupExternalThird> retVal = new List<LookupExternalThird>();
            if (values != null)
            {
                foreach (var item in values)
                {
                    // Visibility gate: passes when the query asks for spreading-unit use only,
                    // when the item is On, or when its id is in SelectedKeys. A hidden but
                    // selected item therefore stays listed.
                    if (parameters.IsUsedSpreadingUnitOnly || item.IsVisible == FlagConstants.On || (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(item.Id)))
                    {
                        // Kind gate: every kind bit of the item must be in the query's kinds,
                        // unless the query has None. Example: query kinds K1|K2 keep an item of
                        // kind K1 and drop one of kind K3.
                        if ((parameters.ThirdKinds & item.ThirdKind) == item.ThirdKind || parameters.ThirdKinds == ThirdKinds.None)
                        {
                            // ne pas filtrer les éléments à afficher si pas de négativation
                           if (parameters.AffectedIds == null || !(parameters.AffectedIds.Any() && parameters.AffectedIds.Contains(item.Id)))
                           {
                                // Scope gate: an item is kept when its farm group or its company
                                // matches the query. Otherwise it is kept only if it has a farm
                                // group listed in FarmGroupIds.
                                if (!GuidHelper.IsEqual(item.FarmGroupId, parameters.FarmGroupId) && !GuidHelper.IsEqual(item.CompanyId, parameters.CompanyId))
                                {
                                    // verif là si null si aucun groupe enfant + compare à thirdFarmId par rapport aux groupes enfants sur l'inverse
                                    if (parameters.FarmGroupIds == null || !item.FarmGroupId.HasValue || !parameters.FarmGroupIds.Contains(item.FarmGroupId.Value))
                                        continue;
                                }
                                retVal.Add(item);
                            }
                        }
                    }
                }
            }
            // Sorted by Name through OrderBy, which is evaluated lazily when enumerated.
            return retVal.OrderBy(item => item.Name);
        }


        #endregion
    }
}
