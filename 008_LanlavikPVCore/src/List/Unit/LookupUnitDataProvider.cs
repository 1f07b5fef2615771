using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.List.Unit
{
    /// <summary>
    /// Data provider pour les unités.
    /// </summary>
    public class LookupUnitDataProvider : BusinessDataProviderBase
    {
        #region Constructeurs & Destructeurs

        /// <summary>
        /// Constructeur.
        /// </summary>
        public LookupUnitDataProvider()
        {
            // The provider is application-scoped, so this subscription keeps the cache in step
            // with application-wide clear requests for as long as the provider lives.
            InstanceFor<UINotifier<ClearCacheNotifierEventArgs>>(ClearCacheNotifierDescription.Description).Notified += ClearCache_Notified;
        }

        #endregion

        #region Description

        /// <summary>
        /// Description pour l'application.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupUnitDataProvider>
            ApplicationDescription = new BusinessDataProviderDescription<LookupUnitDataProvider>(ObjectScope.Application);

        #endregion

        #region Attributs

        /// <summary>
        /// Mise en cache des données à charger.
        /// </summary>
        private Dictionary<Guid, LookupUnit> _itemsCache;

        #endregion

        #region Méthodes

        #region Clear & Invalidate

        /// <summary>
        /// Efface les caches de l'entity manager.
        /// </summary>
        private void ClearCache_Notified(object sender, ClearCacheNotifierEventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// Vide le cache.
        /// </summary>
        public void Clear()
        {
            // Nulling the dictionary makes the next GetEntities call reload every unit from the
            // service; nothing is reloaded eagerly here.
            _itemsCache = null;
        }

        /// <summary>
        /// <see cref="Clear"/>.
        /// </summary>
        public void Invalidate()
        {
            Clear();
        }

        #endregion

        #region Accès BusinessResult lookup

        /// <summary>
        /// Retourne l'unité correspondant à l'<paramref name="id"/>.
        /// </summary>
        public LookupUnit GetEntity(Guid id)
        {
            return GetEntityBr(id).Value;
        }

        /// <summary>
        /// Retourne l'unité correspondant à l'<paramref name="id"/>(avec <see cref="BusinessResult"/>, exception custom en cas de problème).
        /// </summary>
        public BusinessResult<LookupUnit> GetEntityBr(Guid id)
        {
            // Visibility All keeps the visibility flags from hiding the requested unit; the other
            // filter fields stay at their defaults.
            var filter = new LookupUnitFilter
                                {
                                    UnitVisibility = UnitVisibilityKind.All,
                                    IdsToLoad = id.Yield().ToHashSet()
                                };
            BusinessResult<List<LookupUnit>> listResult = GetEntities(filter);

            var result = new BusinessResult<LookupUnit>();
            result.Merge(listResult);
            // An unknown id or a failed load leaves Value at its default, so GetEntity returns
            // that default, and violations only reach callers that read the BusinessResult.
            if (listResult.Value.IsNotNullOrEmpty())
            {
                result.Value = listResult.Value[0];
            }
            return result;
        }

        /// <summary>
        /// Retourne toutes les unités selon la query <paramref name="query"/>.
        /// </summary>
        public IEnumerable<LookupUnit> GetEntities(LookupUnitFilter query, out BusinessResult br)
        {
            BusinessResult<List<LookupUnit>> result = GetEntities(query);
            br = result;
            return result.Value;
        }

        #endregion

        #region Charge les unités

        /// <summary>
        /// Retourne toutes les unités selon la query <paramref name="query"/>.
        /// </summary>
        public BusinessResult<List<LookupUnit>> GetEntities(LookupUnitFilter query)
        {
            BusinessResult<List<LookupUnit>> result;
            BusinessResult<List<LookupUnit>> loadResult = null;

            // The cache is filled from one unfiltered load; every query after that is answered
            // from memory until Clear runs.
            if (_itemsCache == null)
            {
                loadResult = LoadData();
                // If the load failed and Value is null, Add throws while iterating it.
                Add(new LookupUnitFilter(), loadResult.Value);
            }

            // Cas public => chargement par Ids.
            if (query.IdsToLoad != null)
            {
                // Ids not in the cache are silently skipped, so the result can be shorter than
                // IdsToLoad. Any violations from the initial load are merged in below.
                result = LoadWithIds(query.IdsToLoad);
            }
            else // Traitement des cas privés
            {
                result = new BusinessResult<List<LookupUnit>>
                             {
                                 Value = _itemsCache.Values.ToList()
                             };
            }

            if (loadResult != null)
            {
                result.Merge(loadResult);
                // A failed load is not kept, so the next call loads again.
                if (!loadResult.IsSuccess)
                {
                    _itemsCache = null;
                }
            }

            // Both branches always assign a list, so this guard only matters if that ever changes.
            if (result.Value != null)
            {
                result.Value = ConvertToPublicResult(query, result.Value);

                // Tri
                Sort(result.Value);
            }

            return result;
        }

        /// <summary>
        /// Returns null when no load is needed: either the cache is already filled, or an empty id
        /// set was asked for. Otherwise it returns an empty filter, matching the unfiltered load in
        /// GetEntities.
        /// </summary>
        public LookupUnitFilter GetLoadingFilter(LookupUnitFilter query)
        {
            // Pas de chargement si mis en cache.
            if (_itemsCache != null)
            {
                return null;
            }

            // Pas d'ids à charger
            if (query.IdsToLoad != null && query.IdsToLoad.Count == 0)
            {
                return null;
            }

            return new LookupUnitFilter();
        }

        /// <summary>
        /// Ajoute la liste des données spécifiée au cache privé.
        /// </summary>
        public void Add(LookupUnitFilter loadingFilter, List<LookupUnit> items)
        {
            // Replaces the whole cache rather than merging. A duplicate id keeps the last item,
            // and an empty list leaves an empty but non-null cache, so no reload happens.
            _itemsCache = new Dictionary<Guid, LookupUnit>();
            foreach (LookupUnit item in items)
            {
                _itemsCache[item.Id] = item;
            }
        }

        /// <summary>
        /// Filtre les unités mises en cache selon le filtre indiqué.
        /// </summary>
        private static List<LookupUnit> ConvertToPublicResult(LookupUnitFilter filter, IEnumerable<LookupUnit> cachedResult)
        {
            // Initialisation du visibility manager.
            var itemsVisibility = new ItemsVisibility<LookupUnit>(cachedResult);

            // Chargement par Ids.
            if (filter.IdsToLoad != null)
            {
                // Hide and Show are applied in order. All Hide rules run first, so the Show rules
                // for SelectedKeys and IdsToDisplay below can bring back items the filters
                // removed.
                itemsVisibility.Hide(item => !filter.IdsToLoad.Contains(item.Id));
            }

            if (!string.IsNullOrEmpty(filter.CodeToLoad))
            {
                itemsVisibility.Hide(item => item.Code != filter.CodeToLoad);
            }

            itemsVisibility.Hide(item => !IsLookupUnitShouldBeDisplayed(item, filter));

            // Masquage des items n'ayant pas de libellé contenant le mot recherché
            if (filter.FilterValue != null)
            {
                var searchString = new StringWithoutDiacriticsSearch
                {
                    Search = filter.FilterValue,
                    IgnoreCase = true
                };
                // The search ignores case and diacritics, so "ete" matches "Été".
                itemsVisibility.Hide(item => !searchString.ContainsSearch(item.Name));
            }

            // Affichage des unités sélectionnées
            if (filter.SelectedKeys != null)
            {
                // Selected units stay visible even when they fail the filters, so a current
                // selection is never dropped from the list.
                itemsVisibility.Show(item => filter.SelectedKeys.Contains(item.Id));
            }

            // Affichage des unités indiquées (par exemple pour restituer certains items qui ne conviendraient pas aux filtres)
            if (filter.IdsToDisplay != null)
            {
                itemsVisibility.Show(item => filter.IdsToDisplay.Contains(item.Id));
            }

            return itemsVisibility.GetVisible();
        }

        public static bool IsLookupUnitShouldBeDisplayed(LookupUnit lookupUnit, LookupUnitFilter filter)
        {
            // Each flag test requires the unit's flags to be a subset of the filter's. For
            // example, filter kinds A|B accept a unit of kind A but not one of A|C. A filter value
            // of None disables that test. For visibility, the filter's flags must instead all be
            // present on the unit.
            bool result = (filter.UnitVisibility == UnitVisibilityKind.All ||
                           (filter.UnitVisibility & lookupUnit.UnitVisibility) == filter.UnitVisibility)
                          && (filter.UnitUsageKinds != UnitUsageKinds.DataUnitKind
                              || lookupUnit.AnalysisDataIds.Contains(filter.AnalysisDataId))
                          && ((filter.UnitKinds & lookupUnit.UnitKinds) == lookupUnit.UnitKinds
                              || filter.UnitKinds == UnitKinds.None)
                          && ((filter.UnitUsageKinds & lookupUnit.UnitUsages) == lookupUnit.UnitUsages
                              || filter.UnitUsageKinds == UnitUsageKinds.None)
                        && (filter.DataKinds == DataKinds.None ||
                            (filter.DataKinds != DataKinds.None &&
                            filter.DataKinds.HasFlag((lookupUnit.IsReferential ?
                                DataKinds.ReferentialData :
                                DataKinds.ParameterData))));
            
            return result;
        }

        /// <summary>
        /// Trie les unités.
        /// </summary>
        private static void Sort(List<LookupUnit> items)
        {
            // List.Sort is unstable, but items that compare equal on every key are
            // indistinguishable here anyway.
            items.Sort(new UnitComparer());
        }

        private class UnitComparer : IComparer<LookupUnit>
        {
            public int Compare(LookupUnit x, LookupUnit y)
            {
                // Referential units sort before non-referential ones.
                if (x.IsReferential != y.IsReferential)
                {
                    if (x.IsReferential == false)
                    {
                        return 1;
                    }

                    return -1;
                }

                if (x.UnitKindOrder != y.UnitKindOrder)
                {
                    // Subtraction assumes the order values are small enough not to overflow int.
                    return x.UnitKindOrder - y.UnitKindOrder;
                }

                if (x.UnitSystemKind != y.UnitSystemKind)
                {
                    return x.UnitSystemKind - y.UnitSystemKind;
                }

                if (x.Conversion != y.Conversion)
                {
                    // Math.Sign on the decimal difference avoids overflow and puts larger
                    // conversions first. For example, 1000 sorts before 1.
                    return -Math.Sign(x.Conversion - y.Conversion);
                }

                return string.CompareOrdinal(x.Name, y.Name);
            }
        }

        /// <summary>
        /// Retourne les unités en cache correspondant aux ids indiqués.
        /// </summary>
        private BusinessResult<List<LookupUnit>> LoadWithIds(HashSet<Guid> ids)
        {
            BusinessResult<List<LookupUnit>> result = new BusinessResult<List<LookupUnit>>();
            result.Value = new List<LookupUnit>();
            // Guid.Empty is skipped because it never identifies a unit. GetEntities fills the
            // cache before calling this, so _itemsCache is non-null here.
            foreach (Guid id in ids.Where(id => id != Guid.Empty))
            {
                LookupUnit item;
                if (_itemsCache.TryGetValue(id, out item))
                {
                    result.Value.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Charge les données.
        /// </summary>
        private BusinessResult<List<LookupUnit>> LoadData()
        {
            var filter = new LookupUnitFilter();
            BusinessResult businessResult;
            var result = new BusinessResult<List<LookupUnit>>
            {
                Value = (List<LookupUnit>)InstanceOf<ILoadListService>().LoadUnits(filter, out businessResult)
            };
            result.Merge(businessResult);
            return result;
        }

        #endregion

        #region Convert key to code

        /// <summary>
        /// Convertit un code en clé primaire de l'entité.
        /// </summary>
        /// <param name="code">Code à convertir.</param>
        /// <param name="businessResult">Résultat.</param>
        /// <returns>Clé.</returns>
        public Guid CodeToKey(string code, out BusinessResult businessResult)
        {
            var filter = new LookupUnitFilter
                {
                    LoadingLevel = LoadingLevel.Minimum,
                    CodeToLoad = code,
                    UnitVisibility = UnitVisibilityKind.All
                };
            // First() throws when no unit has the given code, so an unknown code surfaces as an
            // exception and not as a result violation.
            return GetEntities(filter, out businessResult).First().Id;
        }

        #endregion

        #region Unit conversion

        /// <summary>
        /// Retourne la conversion de l'unité indiquée par rapport à l'unité de référence.
        /// </summary>
        public decimal? GetUnitConversion(Guid unitId)
        {
            var unit = GetEntity(unitId);
            // Yields null when the id is unknown.
            return unit?.Conversion;
        }

        #endregion

        #endregion
    }
}
