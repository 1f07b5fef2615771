/*
 * Answers lookups of targets for supply actions, keyed by crop and phyto, from a query cache and
 * calls the load-list service only for what the cache lacks. A static description sets up that
 * cache and gives it a value-based comparison of filters, so two filter objects with the same
 * field values reach the same cached query. GetEntities branches on the loading level. A full load
 * fetches rows by id. The two without-blob levels gather per-crop results, fetch uncached crops,
 * and cache the rows per crop and for the empty crop. They then drop withdrawn rows, reduce to one
 * row per target and treatment kind, and append unapproved and selected targets. AddToCache,
 * GetEntity and Clear work on the same cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Core.List;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.Target
{
    /// <summary>
    /// Holds no fields of its own: all cached data sits in the query cache that QueriesCache
    /// resolves through the static description.
    /// </summary>
    public class LookupActionSupplyTargetDataProvider : BusinessDataProviderBase
    {
        /// <summary>
        /// Built once in the static constructor and shared by every instance; the
        /// QueryCacheDescription property reads its cache description.
        /// </summary>
        public static readonly QueryBusinessDataProviderDescription<LookupActionSupplyTargetDataProvider, EntityKey, LookupActionSupplyTarget, LookupActionSupplyTargetFilter, LookupActionSupplyTargetFilter> Description;

        /// <summary>
        /// Order matters: Description must exist before its QueryCacheDescription is assigned, and
        /// that must exist before the comparison handler is subscribed.
        /// </summary>
        static LookupActionSupplyTargetDataProvider()
        {
            Description = new QueryBusinessDataProviderDescription<LookupActionSupplyTargetDataProvider,
                EntityKey, LookupActionSupplyTarget, LookupActionSupplyTargetFilter,
                LookupActionSupplyTargetFilter>(ObjectScope.Instance);

            Description.QueryCacheDescription = new QueryCacheDescription<EntityKey, LookupActionSupplyTarget, LookupActionSupplyTargetFilter>(ObjectScope.Instance);

            // Registers the handler below as the cache's filter comparison, so filters built
            // afresh in GetEntities can find entries added earlier.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// Définit la méthode pour comparer les queries dans le cache
        /// </summary>
        /// <param name="publicQuery"></param>
        /// <param name="cachedQuery"></param>
        /// <returns></returns>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupActionSupplyTargetFilter publicQuery,
                                                                 LookupActionSupplyTargetFilter cachedQuery)
        {
            // Every filter field takes part, with collections compared through EqualsHelper.
            // LookupActionSupplyTargetQueryKey is compared by reference, so equal but distinct key
            // objects do not match. A field added to the filter must also be added here, or two
            // queries that differ only in it would share one cached result.
            if (publicQuery.ActionDate == cachedQuery.ActionDate
                && publicQuery.CanCreateUserDataFromReferential == cachedQuery.CanCreateUserDataFromReferential
                && publicQuery.CropId == cachedQuery.CropId
                && PV.Common.DataProvider.EqualsHelper<Guid>.AreEquals(publicQuery.CropIds, cachedQuery.CropIds)
                && publicQuery.CurrentTargetKindId == cachedQuery.CurrentTargetKindId
                && publicQuery.DataKinds == cachedQuery.DataKinds
                && publicQuery.DisplayUnapprovedTargets == cachedQuery.DisplayUnapprovedTargets
                && publicQuery.Families == cachedQuery.Families
                && publicQuery.FilterValue == cachedQuery.FilterValue && publicQuery.FilterValueMinLength == cachedQuery.FilterValueMinLength
                && PV.Common.DataProvider.EqualsHelper<EntityKey>.AreEquals(publicQuery.IdsToLoad, cachedQuery.IdsToLoad)
                && publicQuery.IsFilterEnable == cachedQuery.IsFilterEnable && publicQuery.LoadingLevel == cachedQuery.LoadingLevel
                && ReferenceEquals(publicQuery.LookupActionSupplyTargetQueryKey, cachedQuery.LookupActionSupplyTargetQueryKey)
                && publicQuery.PhytoId == cachedQuery.PhytoId
                && PV.Common.DataProvider.EqualsHelper<EntityKey>.AreEquals(publicQuery.SelectedKeys, cachedQuery.SelectedKeys)
                && publicQuery.WithAllCrops == cachedQuery.WithAllCrops
                && publicQuery.WithAllTargets == cachedQuery.WithAllTargets)
            {
                return true;
            }

            return false;
        }

        private Lanlavik.Data.QueryCache<EntityKey, LookupActionSupplyTarget, LookupActionSupplyTargetFilter>
            QueriesCache
        {
            // Resolved on each access through InstanceFor with the shared description; every read
            // and write of cached rows in this class goes through this property.
            get { return this.InstanceFor(QueryCacheDescription); }
        }

        private Lanlavik.Data.QueryCacheDescription
            <EntityKey, LookupActionSupplyTarget, LookupActionSupplyTargetFilter> QueryCacheDescription
        {
            // Forwards to the static description so instance code does not repeat the long generic
            // type.
            get { return Description.QueryCacheDescription; }
        }

        /// <summary>
        /// Ajoute des données au cache
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="lookupActionSupplyTargets"></param>
        public void AddToCache(LookupActionSupplyTargetFilter filter,
                               IEnumerable<LookupActionSupplyTarget> lookupActionSupplyTargets)
        {
            // Nothing is stored for a null filter or when there are no rows, so a later lookup
            // with that filter still misses the cache.
            if (filter != null && !EnumerableHelper.IsNullOrEmpty(lookupActionSupplyTargets))
            {
                QueriesCache.AddQuery(filter, lookupActionSupplyTargets);
            }
        }

        /// <summary>
        /// Charge les données suivant les paramètres avancé, en utilisant le cache s'il est disponible
        /// </summary>
        /// <param name="query"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public IEnumerable<LookupActionSupplyTarget> GetEntities(LookupActionSupplyTargetFilter query, out BusinessResult businessResult)
        {
            // Stays an empty result unless a service call runs. When several calls run in the
            // without-blob branch, the last one's result is what the caller gets.
            businessResult = new BusinessResult();
            var returnedList = new LookupActionSupplyTargetCollection();

            // Collects only what the cache could not serve: missing ids in the full-load branch
            // and missing crop ids in the crop branch.
            LookupActionSupplyTargetFilter tmpFilter = new LookupActionSupplyTargetFilter();

            // Full load: each requested id is looked up in the cache by entity key, and only the
            // misses go to the service.
            if (query.LoadingLevel == LoadingLevel.LoadAll)
            {
                foreach (var id in query.IdsToLoad)
                {
                    if (QueriesCache.ContainsEntity(id)) returnedList.Add(QueriesCache.GetEntity(id));
                    else
                    {
                        if (tmpFilter.IdsToLoad == null) tmpFilter.IdsToLoad = new HashSet<EntityKey>();
                        // Repeated ids in the query are sent to the service once.
                        if (!tmpFilter.IdsToLoad.Contains(id)) tmpFilter.IdsToLoad.Add(id);
                    }
                }

                if (!tmpFilter.IdsToLoad.IsEmpty())
                {
                    // récupérer le résutat à partir du service
                    tmpFilter.LoadingLevel = query.LoadingLevel;
                    // Only the level and data kinds are copied, so the service sees just the
                    // missing ids and not the query's other criteria.
                    tmpFilter.DataKinds = query.DataKinds;
                    IEnumerable<LookupActionSupplyTarget> org =
                        ServiceProviderHelper<ILoadListService>.Instance.LoadActionSupplyTargetsFromIds(tmpFilter,
                                                                                                        out businessResult);
                    if (org.IsNotNullOrEmpty())
                    {
                        // Rows are stored as entities rather than under a query, so later full
                        // loads and GetEntity find them by id. Cached rows are added to the result
                        // first, so for ids [X, Y] where only Y is cached, Y comes before X.
                        QueriesCache.AddEntities(org);
                    }
                    returnedList.AddRange(org);
                }
            }
            else if (query.LoadingLevel == LoadingLevel.LoadAllWithoutBlob || query.LoadingLevel == LoadingLevel.LoadWOAllCropTargetsWithoutBlob)
            {
                // Without-blob levels. The crop-based steps run only when crops are given. With no
                // crops, the result stays empty until the unapproved targets are added below.
                LookupActionSupplyTargetFilter tmpSearchTargetFilter = null;

                if (query.CropIds.IsNotNullOrEmpty())
                {
                    // getting entities from query in cache
                    query.CropIds = query.CropIds.Distinct().ToList();

                    foreach (Guid cropId in query.CropIds)
                    {
                        // The per-crop cache key always uses LoadAllWithoutBlob and
                        // DisplayUnapprovedTargets false. Both without-blob levels therefore share
                        // the same cached entries.
                        tmpSearchTargetFilter = new LookupActionSupplyTargetFilter
                        {
                            LoadingLevel = LoadingLevel.LoadAllWithoutBlob,
                            CropId = cropId,
                            PhytoId = query.PhytoId,
                            DisplayUnapprovedTargets = false,
                        };

                        if (QueriesCache.ContainsQuery(tmpSearchTargetFilter))
                        {
                            var res = QueriesCache.GetEntitiesByQuery(tmpSearchTargetFilter);
                            if (res != null)
                            {
                                returnedList.AddRange(res);
                            }
                            
                        }
                        else tmpFilter.CropIds.Add(cropId);
                    }

                    // The empty-crop key holds the phyto's rows that are not tied to one crop.
                    tmpSearchTargetFilter = new LookupActionSupplyTargetFilter
                    {
                        LoadingLevel = LoadingLevel.LoadAllWithoutBlob,
                        CropId = Guid.Empty,
                        PhytoId = query.PhytoId,
                        DisplayUnapprovedTargets = false
                    };

                    // Remembered for the final merge, so empty-crop rows already served from the
                    // cache are not taken again from the service result.
                    bool emptyCropCached = QueriesCache.ContainsQuery(tmpSearchTargetFilter);
                    if (emptyCropCached)
                    {
                        var res = QueriesCache.GetEntitiesByQuery(tmpSearchTargetFilter);
                        if (res != null)
                        {
                            returnedList.AddRange(res);
                        }
                        
                    }

                    // The service runs only if at least one crop missed the cache. It receives the
                    // whole query with every crop, so rows for cached crops come back again.
                    if (tmpFilter.CropIds.Count > 0)
                    {
                        // Appel du service
                        var tmpResult = ServiceProviderHelper<ILoadListService>.Instance.LoadActionSupplyTargets(query, out businessResult);

                        // stockage dans le cache
                        if (tmpResult != null)
                        {
                            foreach (Guid cropId in query.CropIds)
                            {
                                tmpSearchTargetFilter = new LookupActionSupplyTargetFilter
                                {
                                    LoadingLevel = LoadingLevel.LoadAllWithoutBlob,
                                    CropId = cropId,
                                    PhytoId = query.PhytoId,
                                    DisplayUnapprovedTargets = false,
                                };

                                // Rows with an empty PhytoId are never stored under a crop key. A
                                // crop's subset is passed straight to AddQuery even when empty,
                                // without the non-empty check that AddToCache applies.
                                var temp = tmpResult.FindAll(item => item.CropId == cropId && item.PhytoId != Guid.Empty);
                                // Crops already cached keep their existing entry and are not
                                // overwritten by this response.
                                if (!QueriesCache.ContainsQuery(tmpSearchTargetFilter))
                                {
                                    QueriesCache.AddQuery(tmpSearchTargetFilter, temp);
                                }
                            }

                            tmpSearchTargetFilter = new LookupActionSupplyTargetFilter
                            {
                                LoadingLevel = LoadingLevel.LoadAllWithoutBlob,
                                CropId = Guid.Empty,
                                PhytoId = query.PhytoId,
                                DisplayUnapprovedTargets = false
                            };

                            // Same rule for the empty crop: an existing entry is kept and only a
                            // missing one is filled from this response.
                            if (!QueriesCache.ContainsQuery(tmpSearchTargetFilter))
                            {
                                var temp = tmpResult.FindAll(item => item.CropId == Guid.Empty && item.PhytoId != Guid.Empty);

                                if (temp != null)
                                {
                                    QueriesCache.AddQuery(tmpSearchTargetFilter, temp);
                                }
                            }

                            // Rows with an empty PhytoId are always kept. Empty-crop rows are kept
                            // only if that entry was not served from the cache. Crop rows are kept
                            // if their crop was fetched or was not requested. Example: crops [A,
                            // B] with A cached: A's rows from the service are dropped because they
                            // were added earlier, and B's are kept.
                            if (tmpResult.Count > 0)
                            {
                                // Rows already served from the cache are not added a second time.
                                returnedList.AddRange(tmpResult.FindAll(item => item.PhytoId == Guid.Empty
                                    || (item.CropId == Guid.Empty
                                        ? !emptyCropCached
                                        : !query.CropIds.Contains(item.CropId) || tmpFilter.CropIds.Contains(item.CropId))));
                            }
                        }
                    }
                }

                // récupérer les cibles par culture (là où elles sont liées à au moins une culture que l'on recherche
                returnedList =
                    new LookupActionSupplyTargetCollection(returnedList.FindAll(item => ((item.WithdrawalDate.HasValue ? item.WithdrawalDate >= query.ActionDate : true))));

                // Rows withdrawn before ActionDate are gone at this point; a row without a
                // withdrawal date is kept. The block below then keeps one row per target and
                // treatment kind, valid across all requested crops.
                if (returnedList.Count > 0)
                {
                    var temp = new List<LookupActionSupplyTarget>();
                    // Visits the requested crops first and the empty crop last; temp receives at
                    // most one row per target and treatment kind.
                    foreach (Guid cropId in Enumerable.Concat(query.CropIds, new List<Guid>() {Guid.Empty}))
                    {
                        var cropTargets = returnedList.FindAll(item => item.CropId == cropId);
                        if (cropTargets != null)
                        {
                            foreach (LookupActionSupplyTarget target in cropTargets)
                            {
                                // The first crop that yields a row for a pair decides it; later
                                // crops skip that pair.
                                if (temp.FirstOrDefault(item => item.TargetId == target.TargetId && item.TreatmentKindId == target.TreatmentKindId) == null)
                                {
                                    // Rows of the same pair for the other specific crops. If there
                                    // are CropIds.Count - 1 of them, every requested crop has an
                                    // approval, and the lowest ApprovedDosis wins. Example: crops
                                    // [A, B, C], target found on A, rows on B and C: 2 equals 3 -
                                    // 1, so the row with the smallest dose among the three is
                                    // kept.
                                    var tmp2 = returnedList.FindAll(item => item.TargetId == target.TargetId && item.TreatmentKindId == target.TreatmentKindId && item.CropId != cropId && item.CropId != Guid.Empty && !item.IsAllCrops && !item.IsAllTargets);
                                    if (tmp2 != null && tmp2.Count == query.CropIds.Count - 1)
                                    {
                                        tmp2.Add(target);
                                        var tmpFormulaToReturn = tmp2.OrderBy(item => item.ApprovedDosis).First();
                                        if (tmpFormulaToReturn != null)
                                            temp.Add(tmpFormulaToReturn);
                                    }
                                    else
                                    {
                                        // Second try: all-targets rows for the other crops are
                                        // added to the count before it is compared again.
                                        var tmp3 = returnedList.FindAll(item => item.TargetId == target.TargetId
                                                            && item.TreatmentKindId == target.TreatmentKindId
                                                            && item.CropId != cropId
                                                            && item.CropId != Guid.Empty
                                                            && !item.IsAllCrops
                                                            && item.IsAllTargets);
                                        if (tmp3 != null)
                                        {
                                            if (tmp2 == null)
                                            {
                                                tmp2 = new List<LookupActionSupplyTarget>();
                                            }
                                            tmp2.AddRange(tmp3);
                                            if (tmp2.Count == query.CropIds.Count - 1)
                                            {
                                                tmp2.Add(target);
                                                var tmpFormulaToReturn = tmp2.OrderBy(item => item.ApprovedDosis).First();
                                                if (tmpFormulaToReturn != null) temp.Add(tmpFormulaToReturn);
                                            }
                                            else
                                            {
                                                // Third try: all-crops rows for the pair that are
                                                // not all-targets. Any match is enough here, and the
                                                // lowest dose among them and the current row is
                                                // kept.
                                                tmp2 = returnedList.FindAll(item => item.TargetId == target.TargetId && item.TreatmentKindId == target.TreatmentKindId && item.CropId == Guid.Empty && item.IsAllCrops && !item.IsAllTargets);
                                                if (tmp2.IsNotNullOrEmpty())
                                                {
                                                    tmp2.Add(target);
                                                    var tmpFormulaToReturn = tmp2.OrderBy(item => item.ApprovedDosis).First();
                                                    if (tmpFormulaToReturn != null) temp.Add(tmpFormulaToReturn);
                                                }
                                                else
                                                {
                                                    // Last try: rows that are both all-crops and
                                                    // all-targets. If this finds nothing too, the pair
                                                    // is left out of the result.
                                                    tmp2 = returnedList.FindAll(item => item.TargetId == target.TargetId && item.TreatmentKindId == target.TreatmentKindId && item.CropId == Guid.Empty && item.IsAllCrops && item.IsAllTargets);
                                                    if (tmp2.IsNotNullOrEmpty())
                                                    {
                                                        tmp2.Add(target);
                                                        var tmpFormulaToReturn = tmp2.OrderBy(item => item.ApprovedDosis).First();
                                                        if (tmpFormulaToReturn != null) temp.Add(tmpFormulaToReturn);
                                              }   }   }   }   }
                                }
                            }
                        }
                    }

                    // If no pair qualified, every remaining empty-crop row is returned as is,
                    // without reduction.
                    if (temp.Count == 0)
                    {
                        var tmpUndefCrop = returnedList.FindAll(item => item.CropId == Guid.Empty);
                        if (tmpUndefCrop.IsNotNullOrEmpty())
                        {
                            temp.AddRange(tmpUndefCrop);
                        }
                    }

                    // The reduced set replaces the gathered rows for the steps that follow.
                    returnedList = new LookupActionSupplyTargetCollection(temp);
                }

                // Appel du service pour les phytos sans cible SSI mode consultation OU aucune culture sélectionnée. Sinon, peu importe culture, phyto ou autre, pas de cible va être remonté
                if (query.DisplayUnapprovedTargets || query.CropIds.Count == 0)
                {
                    // The unapproved list is cached under an empty crop and empty phyto with
                    // DisplayUnapprovedTargets true. That flag keeps it apart from crop entries,
                    // and the list is shared by every phyto.
                    tmpSearchTargetFilter = new LookupActionSupplyTargetFilter
                        {
                            LoadingLevel = LoadingLevel.LoadAllWithoutBlob,
                            CropId = Guid.Empty,
                            PhytoId = Guid.Empty,
                            DisplayUnapprovedTargets = true
                        };
                    IEnumerable<LookupActionSupplyTarget> tmpResult;
                    // On teste si les résultats sont déjà en cache
                    if (QueriesCache.ContainsQuery(tmpSearchTargetFilter))
                    {
                        tmpResult = QueriesCache.GetEntitiesByQuery(tmpSearchTargetFilter);
                    }
                    else
                    {
                        // Les résultats ne sont pas en cache, on récupère les à partir du service
                        tmpResult = this.InstanceOf<ILoadListService>().LoadUnapprouvedActionSupplyTargets(out businessResult);
                        // résultats récupérés, mise en cache
                        if (tmpResult != null)
                        {
                            if (!QueriesCache.ContainsQuery(tmpSearchTargetFilter))
                            {
                                QueriesCache.AddQuery(tmpSearchTargetFilter, tmpResult);
                            }
                        }
                    }
                    if (tmpResult != null)
                    {
                        // on ajoute ces résultats s'ils n'ont pas déjà été ajouter par par l'indent TCI
                        foreach (LookupActionSupplyTarget tmpTarget in tmpResult)
                        {
                            // Matching is on TargetId alone, so an unapproved row is skipped when
                            // any row for that target is already present, whatever its crop or
                            // treatment kind.
                            if (returnedList.FirstOrDefault(item => item.TargetId == tmpTarget.TargetId) == null) returnedList.Add(tmpTarget);
                        }
                    }
                }

                // remonter les dévelopements en cours
                if (query.SelectedKeys != null && query.SelectedKeys.Count > 0)
                {
                    // Keeps selected entries visible even when filtering removed them. The key
                    // fields are cast straight from the key, so each selected key must hold a Guid
                    // TargetId, CropId and PhytoId and bool IsAllCrops and IsAllTargets.
                    foreach (EntityKey key in query.SelectedKeys)
                    {
                        if (!GuidHelper.IsNullOrEmpty((Guid)key["TargetId"]))
                        {
                            // Si le target n'existe pas déjà dans la liste, et qu'il s'agit d'un résultat du service renvoyé spécifiquement pour la consultation des cibles non validées, alors aller le chercher
                            if (returnedList.FirstOrDefault(item => (EntityKey.GetKey(item, KeyUsage.WriteKey)).Equals(key)) == null
                                && (Guid)key["CropId"] == Guid.Empty
                                && !(bool)key["IsAllCrops"]
                                && !(bool)key["IsAllTargets"]
                                && (Guid)key["PhytoId"] == Guid.Empty
                                && returnedList.FirstOrDefault(item => (Guid)item.ActionSupplyTargetId["TargetId"] == (Guid)key["TargetId"]) == null)
                            {
                                // Only keys for an unapproved-style row qualify: empty crop, not
                                // all-crops or all-targets, empty phyto, and no listed row with
                                // that target. The row is read from the cache only; if it is not
                                // cached, nothing is added.
                                var tmpTarget = QueriesCache.GetEntity(key);
                                // Also skipped if a row with the same phyto, target and dose is
                                // already listed.
                                if (tmpTarget != null && returnedList.FirstOrDefault(item => (item.PhytoId == tmpTarget.PhytoId && item.TargetId == tmpTarget.TargetId && item.ApprovedDosis == tmpTarget.ApprovedDosis)) == null)
                                {
                                    returnedList.Add(tmpTarget);
                                }
                            }
                        }
                    }
                }
            }

            // Any other loading level falls through to here with an empty collection and an empty
            // businessResult.
            return returnedList;
        }

        /// <summary>
        /// Retourne une LookupActionSupplyTarget depuis le cache ou null si l'entrée ne figure pas dans le cache.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public LookupActionSupplyTarget GetEntity(EntityKey id)
        {
            // Reads the cache only and never calls the service.
            return QueriesCache.GetEntity(id);
        }

        /// <summary>
        /// Vider le cache
        /// </summary>
        public void Clear()
        {
            // After this, every GetEntities path misses the cache and goes back to the service
            // until it is filled again.
            QueriesCache.Clear();
        }
    }
}
