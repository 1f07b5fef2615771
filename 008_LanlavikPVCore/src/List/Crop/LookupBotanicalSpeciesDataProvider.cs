/*
 * LookupBotanicalSpeciesDataProvider serves botanical species for lookups from a dictionary cache
 * keyed by Id. The first ordinary query loads every species through ILoadListService and fills the
 * cache. Later queries are answered from memory, filtered by the query and sorted by name. Queries
 * flagged IsOnlySeedUsed or IsOnlyBotanicalSpeciesUsed go to the service each time and are never
 * cached. LookupBotanicalSpeciesModule reaches the provider through the session-scoped
 * ContextDescription. It uses GetEntities for lists and GetEntity for single keys, and turns
 * business violations into exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Crop
{
    public class LookupBotanicalSpeciesDataProvider : BusinessDataProviderBase
    {
        /// <summary>
        /// Instances resolved with this description share one cache within the session scope; Clear
        /// or Reset are the only ways to drop it.
        /// </summary>
        public static readonly ObjectDescription<LookupBotanicalSpeciesDataProvider> ContextDescription
                        = new ObjectDescription<LookupBotanicalSpeciesDataProvider>(ObjectScope.Session);

        /// <summary>
        /// Filled by MergeInItemsCache; once non-empty it is treated as the complete species list.
        /// </summary>
        private readonly Dictionary<int, LookupBotanicalSpecies> _itemsCache;

        public LookupBotanicalSpeciesDataProvider() : base()
        {
            _itemsCache = new Dictionary<int, LookupBotanicalSpecies>();
        }

        /// <summary>
        /// Réinitialise le cache.
        /// </summary>
        public void Clear()
        {
            _itemsCache.Clear();
        }

        /// <summary>
        /// Réinitialise le cache avec une liste d'items pré-chargée.
        /// </summary>
        /// <param name="items"></param>
        public void Reset(IList<LookupBotanicalSpecies> items)
        {
            // Clearing first ensures ids missing from the new list do not survive. If items holds
            // duplicate ids, the last one wins.
            this.Clear();
            this.MergeInItemsCache(items);
        }

        /// <summary>
        /// Obtient le libellé d'espèce botanique par son identifiant.
        /// </summary>
        /// <param name="id">Identifiant de l'espèce botanique</param>
        /// <returns>LookupBotanicalSpecies</returns>
        public LookupBotanicalSpecies GetEntity(int id)
        {
            // Any violations in the result are dropped. The caller gets whatever Value holds,
            // which is left unset when no species matched the id.
            return GetEntityBr(id).Value;
        }

        /// <summary>
        /// Obtient le libellé d'espèce botanique par son identifiant.
        /// </summary>
        /// <param name="id">Identifiant de l'espèce botanique</param>
        /// <returns>BusinessResult de LookupBotanicalSpecies</returns>
        public BusinessResult<LookupBotanicalSpecies> GetEntityBr(int id)
        {
            // The one-id filter goes through GetEntities, so it can be answered from the cache,
            // loading it first if it is empty.
            LookupBotanicalSpeciesFilter filter = new LookupBotanicalSpeciesFilter()
            { LoadingLevel = LoadingLevel.Normal, IdsToLoad = new HashSet<int>(id.Yield()) };
            BusinessResult<List<LookupBotanicalSpecies>> result = this.GetEntities(filter);
            var businessResult = new BusinessResult<LookupBotanicalSpecies>();
            businessResult.Merge(result);
            // Only the first match is kept; a missing id leaves Value unset, with no violation
            // added.
            if (result.Value.IsNotNullOrEmpty())
            {
                businessResult.Value = result.Value[0];
            }
            return businessResult;
        }

        /// <summary>
        /// Obtient la liste des espèces botaniques correspondant à un filtre utilisateur.
        /// </summary>
        /// <param name="query">Filtre utilisateur</param>
        /// <param name="br">Le BusinessResult obtenu du service de chargement de la liste</param>
        /// <returns>La liste d'espèces botaniques</returns>
        public IEnumerable<LookupBotanicalSpecies> GetEntities(LookupBotanicalSpeciesFilter query, out BusinessResult br)
        {
            BusinessResult<List<LookupBotanicalSpecies>> businessResult = GetEntities(query);
            // br is the same object returned, so its violations and its Value are the ones the
            // caller sees.
            br = businessResult;
            return businessResult.Value;
        }

        /// <summary>
        /// Obtient la liste des espèces botaniques correspondant à un filtre utilisateur.
        /// </summary>
        /// <param name="query">Filtre utilisateur</param>
        /// <returns>BusinessResult de la liste d'espèces botaniques</returns>
        public BusinessResult<List<LookupBotanicalSpecies>> GetEntities(LookupBotanicalSpeciesFilter query)
        {
            BusinessResult<List<LookupBotanicalSpecies>> publicResult;

            // Est-ce qu'un des filtres est renseigné ? Si oui, on ne se sert pas du cache
            if (query.IsOnlySeedUsed || query.IsOnlyBotanicalSpeciesUsed)
            {
                publicResult = this.LoadEntities(query);
                Sort(publicResult.Value);

                return publicResult;
            }

            publicResult = new BusinessResult<List<LookupBotanicalSpecies>>();

            // An empty load leaves the cache empty, so the next query calls the service again.
            if (_itemsCache.Count == 0)
            {
                // Le cache est vide
                // On passe par un filtre interne sans les critères de recherche
                var filter = new LookupBotanicalSpeciesFilter()
                { LoadingLevel = LoadingLevel.Everything };

                BusinessResult<List<LookupBotanicalSpecies>> loadResult = this.LoadEntities(filter);
                publicResult.Merge(loadResult);

                // Remplissage du cache
                this.MergeInItemsCache(loadResult.Value);
            }

            // Zero ids and ids missing from the cache are skipped.
            List<LookupBotanicalSpecies> cachedResult = (query.IdsToLoad != null)
                                                             ? query.IdsToLoad
                                                                    .Where(id => id != 0 && this._itemsCache.ContainsKey(id))
                                                                    .Select(item => this._itemsCache[item]).ToList()
                                                             : this._itemsCache.Values.ToList();

            if (cachedResult != null)
            {
                // The cache is never changed by the user's criteria; filtering works on a copied
                // list.
                publicResult.Value = ConvertToPublicResult(query, cachedResult);
                Sort(publicResult.Value);
            }

            return publicResult;
        }

        private static List<LookupBotanicalSpecies> ConvertToPublicResult(LookupBotanicalSpeciesFilter publicQuery, IEnumerable<LookupBotanicalSpecies> cachedResult)
        {
            // The Where clauses are lazy and run together once, at ToList.
            var r = cachedResult;

            if (publicQuery.AffectedBotaSpeIds.IsNotNullOrEmpty())
            {
                // Ids in AffectedBotaSpeIds are removed from the result.
                r = r.Where(item => !publicQuery.AffectedBotaSpeIds.Contains(item.Id));
            }

            if (publicQuery.IdsToLoad.IsNotNullOrEmpty())
            {
                // IdsToLoad is applied again here, so an empty set does not filter anything out.
                r = r.Where(item => publicQuery.IdsToLoad.Contains(item.Id));
            }

            // Filtre utilisateur
            if (publicQuery.FilterValue != null)
            {
                var search = new StringWithoutDiacriticsSearch
                {
                    Search = publicQuery.FilterValue,
                    IgnoreCase = true
                };

                // Only items whose Name passes StartsWithSearch are kept, with IgnoreCase set. For
                // example, FilterValue "av" keeps "Avena".
                r = r.Where(item => search.StartsWithSearch(item.Name));
            }

            return r.ToList();
        }

        private static void Sort(List<LookupBotanicalSpecies> supplies)
        {
            // Ordinal order compares character codes, so "Zea" (Z = 90) sorts before "avena" (a =
            // 97). Names starting with accented letters sort after all unaccented ASCII letters.
            supplies.Sort((x, y) => string.CompareOrdinal(x.Name, y.Name));
        }

        private void MergeInItemsCache(IEnumerable<LookupBotanicalSpecies> items)
        {
            foreach (LookupBotanicalSpecies item in items)
            {
                // The indexer overwrites an existing Id rather than throwing the way
                // Dictionary.Add would.
                this._itemsCache[item.Id] = item;
            }
        }

        private BusinessResult<List<LookupBotanicalSpecies>> LoadEntities(LookupBotanicalSpeciesFilter filter)
        {
            var br = new BusinessResult<List<LookupBotanicalSpecies>>()
            {
                Value = (List<LookupBotanicalSpecies>)this.InstanceOf<Lanlavik.PV.Core.List.ILoadListService>().LoadBotanicalSpecies(
                                                                      filter,
                                                                      out BusinessResult br2)
            };

            br.Merge(br2);

            return br;
        }
    }

    public class LookupBotanicalSpeciesModule : UICustomLookupModule<LookupBotanicalSpeciesModule,
                                                                      LookupBotanicalSpecies,
                                                                      int,
                                                                      LookupBotanicalSpeciesFilter>
    {
        protected override string ViewToText(Windows.Data.EntityViewBase<LookupBotanicalSpecies> view)
        {
            // The species Name is the text displayed for a selected entry.
            return view.Entity.Name;
        }

        protected override IEnumerable<LookupBotanicalSpecies> LoadEntities()
        {
            var entities = base.InstanceFor<LookupBotanicalSpeciesDataProvider>(LookupBotanicalSpeciesDataProvider.ContextDescription)
                        .GetEntities(Params.Entity, out BusinessResult br);
            // Violations abort the load with an exception instead of handing back a partial list.
            if (br.HasViolations())
            {
                ThrowBusinessResult(br);
            }

            return entities;
        }

        protected override LookupBotanicalSpecies KeyToEntity(int key)
        {
            // Keys are resolved through the same session provider, so a key lookup can fill the
            // cache for later list queries.
            return base.InstanceFor<LookupBotanicalSpeciesDataProvider>(LookupBotanicalSpeciesDataProvider.ContextDescription)
                       .GetEntity(key);
        }

        protected override IEnumerable<Windows.Data.EntityViewBase<LookupBotanicalSpecies>> Filter(
            Data.Query.QueryFilterParams param,
            Data.Query.QueryFilterOptions options,
            out string autocompletion)
        {
            // Error messages are enabled only once the typed criteria reach FilterValueMinLength.
            // With a minimum of 3, "ab" gives false and "abc" gives true.
            options.WithErrorMessage = param.Criteria.ToString().Length >= this.Params.Entity.FilterValueMinLength;

            return base.Filter(param, options, out autocompletion);
        }
    }
}
