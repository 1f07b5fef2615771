/*
 * Serves farm lookup entities, keeping every farm it has loaded in a dictionary keyed by Id and
 * each name-prefix search in an incremental filter cache. GetEntities(query) picks a path from the
 * filter: criteria queries go straight to ILoadThirdService, id queries fetch only ids not yet
 * cached, and FilterValue queries reuse cached prefix results. Every loaded list is merged into
 * the dictionary, then filtered again locally and sorted by name. Company-change and farm-change
 * notifications clear both caches and reload the default filter settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third;

namespace Lanlavik.PV.Core.Third.Farm {

	/// <summary>
	/// Farm lookup data provider.
	/// </summary>
	public class LookupFarmDataProvider : Lanlavik.Data.BusinessDataProviderBase {

		/// <summary>Object description.</summary>
		/// <remarks>Unique instance of the class.</remarks>
		public static readonly ObjectDescription<LookupFarmDataProvider> Description = new ObjectDescription<LookupFarmDataProvider>(ObjectScope.Session);

		/// <summary>
		/// Holds every farm returned by any load, keyed by Id; a later load overwrites the entry
		/// with the same Id. Backs GetEntities() and the id path.
		/// </summary>
		private readonly Dictionary<Guid, LookupFarm> _itemsCache;
		/// <summary>
		/// Holds name-prefix search results keyed by the normalized prefix; a null entry means the
		/// server reported too many items for that prefix.
		/// </summary>
		private readonly IncrementalFilterCache<LookupFarm> _filterValueQueryCache;

		/// <summary>Creates an instance of the class.</summary>
		/// <remarks>Attaches this instance to CompanyDataNotifierChangedDescription and FarmDataNotifierChangedDescription notifiers.
		/// So, this provider is cleared if new data are incoming.</remarks>
		public LookupFarmDataProvider() {
			_itemsCache = new Dictionary<Guid, LookupFarm>();
			_filterValueQueryCache = new IncrementalFilterCache<LookupFarm>();

			// Company notifications reset the caches only on CompanyChange, while farm
			// notifications reset them on any action other than Nothing.
			InstanceFor(ThirdDataChangedNotifierDescriptions.CompanyDataNotifierChangedDescription).Notified += CompanyNotified;
			InstanceFor(ThirdDataChangedNotifierDescriptions.FarmDataNotifierChangedDescription).Notified += FarmNotified;
		}

		private void CompanyNotified(object sender, DataChangedNotifierEventArgs e) {
			if (e != null && e.Action == StateContextInfoLevel.CompanyChange) {
				ResetFarmCache();
			}
		}

		private void FarmNotified(object sender, DataChangedNotifierEventArgs e) {
			if (e != null && e.Action != StateContextInfoLevel.Nothing) {
				ResetFarmCache();
			}
		}

		private void ResetFarmCache() {
			// Clears both caches first, then nulls the default filter settings and reloads them
			// through a new InputDefaultFilterSettingsModule.
			Clear();
			PVContextManager.DefaultFilterSettings = null;

			new InputDefaultFilterSettingsModule(null).LoadData();
		}

		/// <summary>
		/// Public reset of both caches; unlike ResetFarmCache it leaves the default filter settings
		/// alone.
		/// </summary>
		public void Clear() {
			this._itemsCache.Clear();
			this._filterValueQueryCache.Clear();
		}

		/// <summary>Gets all differents id for given farms ids.</summary>
		/// <param name="farmIds">List of farmId</param>
		/// <returns>List of farmGroupId(NoDuplicate)</returns>
		public List<Guid> GetFarmGroupIds(List<Guid> farmIds) {
			// Only IdsToLoad is set, so GetEntities takes the id path: uncached ids are fetched
			// and Guid.Empty is skipped. Example: farms A and B both in group G give [G].
			var filter = new LookupFarmFilter
							 {
								 IdsToLoad = new HashSet<Guid>(farmIds)
							 };

			return GetEntities(filter).Value.Select(item => item.FarmGroupId).Distinct().ToList();

		}

		/// <summary>
		/// Return all farm entities in cache for ids given in parameter.
		/// </summary>
		/// <param name="ids">Farms ids.</param>
		/// <param name="notInCacheIds">Farm ids not in cache.</param>
		/// <returns>Farm entities in cache</returns>
		public List<LookupFarm> GetEntitiesInCache(IEnumerable<Guid> ids, out List<Guid> notInCacheIds) {
			// Pure cache read with no server call; null ids give two empty lists, and a duplicate
			// id appears twice in whichever list it lands in.
			var entities = new List<LookupFarm>();
			notInCacheIds = new List<Guid>();

			if (ids != null) {
				foreach (var id in ids) {
					LookupFarm entity;
					if (this._itemsCache.TryGetValue(id, out entity)) {
						entities.Add(entity);
					}
					else {
						notInCacheIds.Add(id);
					}
				}
			}

			return entities;
		}

		/// <summary>Add entities in loaded farms cache.</summary>
		/// <param name="entities">Entities to add.</param>
		public void AddToCache(IEnumerable<LookupFarm> entities) {
			this.MergeInItemsCache(entities);
		}

		/// <summary>
		/// Yields whatever Value GetEntityBr leaves, which is unset when no farm matched the id.
		/// </summary>
		public LookupFarm GetEntity(Guid id) {
			return this.GetEntityBr(id).Value;
		}

		public BusinessResult<LookupFarm> GetEntityBr(Guid id) {
			// A single-id filter goes down the id path, so Guid.Empty is dropped there and gives
			// an empty result.
			var query = new LookupFarmFilter { LoadingLevel = LoadingLevel.NameAndAdress, IdsToLoad = new HashSet<Guid>(id.Yield()) };

			var br = this.GetEntities(query);

			var result = new BusinessResult<LookupFarm>();
			// Merging copies the load violations, so callers see errors even when no farm is
			// returned.
			result.Merge(br);

			if (br.Value.IsNotNullOrEmpty()) {
				result.Value = br.Value[0];
			}

			return result;
		}

		/// <summary>
		/// return All farms visible in current context.
		/// It's all LookupFarms loaded in farm id cache...
		/// </summary>
		public IEnumerable<LookupFarm> GetEntities() {
			// Returns the dictionary's live Values view: it holds only what earlier loads cached
			// and changes with later merges or Clear.
			return this._itemsCache.Values;
		}

		public IEnumerable<LookupFarm> GetEntities(LookupFarmFilter query, out BusinessResult br) {
			var result = this.GetEntities(query);
			br = result;
			return result.Value;
		}

		public BusinessResult<List<LookupFarm>> GetEntities(LookupFarmFilter query) {
			BusinessResult<List<LookupFarm>> result;

			// cas la query a comme critère de recherche une collection ou une chaine, pas besoin de passer par le cache,
			// on renvoi directement le résultat récupéré depuis le serveur
			if (query.CompanyLaborIds.IsNotNullOrEmpty() || !string.IsNullOrEmpty(query.PACIdentification) ||
			    query.CityIds.IsNotNullOrEmpty() || !string.IsNullOrEmpty(query.FarmGroupName) || !string.IsNullOrEmpty(query.Name) ||
			    !string.IsNullOrEmpty(query.NationalIdentification) || !string.IsNullOrEmpty(query.PACIdentification) ||
			    !string.IsNullOrEmpty(query.Code)) {
				// CompanyIds, FarmGroupIds and ExcludedFarmId do not choose this server path; they
				// are applied only afterwards in ConvertToPublicResult.
				result = this.LoadEntities(query);
			}
			//Chargement par ids via le cache...
			else if (query.IdsToLoad != null) {
				// When both IdsToLoad and FilterValue are set, ids win here, and the name prefix
				// is still applied later by ConvertToPublicResult.
				result = this.LoadWithIds(query.IdsToLoad);
			}
			else if (query.FilterValue != null) {
				result = this.LoadWithFilterValue(query.FilterValue);
			}
			else {
				result = this.LoadEntities(query);
			}

			// Everything loaded is cached before the local filtering, so items filtered out of
			// this result still become visible through GetEntities() and later id lookups.
			if (result.Value != null) {
				this.MergeInItemsCache(result.Value);
			}

			if (result.Value != null) {
				// Applies every set filter field again locally and sorts by name, so all paths
				// return results in the same shape; a null Value is left null.
				result.Value = ConvertToPublicResult(query, result.Value);
			}

			return result;
		}

		private void MergeInItemsCache(IEnumerable<LookupFarm> farms) {
			foreach (var item in farms) {
				this._itemsCache[item.Id] = item;
			}
		}

		private BusinessResult<List<LookupFarm>> LoadWithIds(HashSet<Guid> ids) {
			// Expects a non-null set; GetEntities only calls this when IdsToLoad is not null.
			var result = new BusinessResult<List<LookupFarm>> { Value = new List<LookupFarm>() };

			//On recupere uniquement les entités qui ne sont pas déja en cache
			var query = new LookupFarmFilter();
			{
				query.LoadingLevel = LoadingLevel.NameAndAdress;
				// Example: ids {A (cached), B, Guid.Empty} send only {B} to the server.
				query.IdsToLoad = new HashSet<Guid>(ids
															.Where(id => id != Guid.Empty)				    //On retire les guid vide
															.Where(id => !this._itemsCache.ContainsKey(id)) //On filtre uniquement les entités qui ne sont pas déjà en cache...
				);
			};

			// Au moins un element n'est pas en cache...
			if (query.IdsToLoad.Count != 0) {
				var br = this.LoadEntities(query);

				result.Merge(br);

				if (br == null) {
					return result;
				}

				// On violations the fetched farms are not cached, so the result holds only ids
				// cached before this call, along with the merged violations.
				if (!br.HasViolations()) {
					this.MergeInItemsCache(br.Value);
				}
			}

			// Toutes les farm sont dans le cache, pas besoin de faire de requette vers le CRM
			result.Value = new List<LookupFarm>();

			// Ids the server did not return are simply missing from the list, with no violation
			// added for them.
			foreach (var id in ids.Where(id => id != Guid.Empty)) {
				LookupFarm entity;
				if (this._itemsCache.TryGetValue(id, out entity)) {
					result.Value.Add(entity);
				}
			}

			return result;
		}

		private BusinessResult<List<LookupFarm>> LoadWithFilterValue(string namePrefix) {
			// Example: "Éric" and "eric" both become the key "ERIC" after RemoveDiacritics and
			// upper-casing with the current culture.
			namePrefix = FormatRule.RemoveDiacritics(namePrefix).ToUpper(CultureInfo.CurrentCulture);

			// An empty prefix returns an empty list without calling the server.
			if (namePrefix == string.Empty) {
				return new BusinessResult<List<LookupFarm>> { Value = new List<LookupFarm>() };
			}

			BusinessResult<List<LookupFarm>> result;
			List<LookupFarm> queryResults;
			if (this._filterValueQueryCache.TryGet(namePrefix, out queryResults)) {
				result = new BusinessResult<List<LookupFarm>>();
				result.Value = queryResults;
				// A cached null stands for an earlier too-many-items answer, so the same violation
				// is built again without a server call.
				if (queryResults == null) {
					result.Violations.Add(BusinessErrorKinds.Lookup.HasTooManyItems, BusinessViolationLevel.Error, "Common.Message.HasTooManyItems");
				}

				return result;
			}

			var query = new LookupFarmFilter {
				LoadingLevel = LoadingLevel.SearchResult,
				FilterValue = namePrefix
			};

			result = this.LoadEntities(query);

			// Stores null rather than the list when there are too many items; any other violation
			// still caches result.Value.
			this._filterValueQueryCache.Add(namePrefix, result.HasViolations(BusinessErrorKinds.Lookup.HasTooManyItems) ? null : result.Value);

			return result;
		}

		private static List<LookupFarm> ConvertToPublicResult(LookupFarmFilter publicQuery, IEnumerable<LookupFarm> cachedResult) {

			IEnumerable<LookupFarm> result = cachedResult;

			// Filters are combined with AND, and each one applies only when its field is set.
			if (publicQuery.IdsToLoad.IsNotNullOrEmpty()) {
				result = result.Where(item => publicQuery.IdsToLoad.Contains(item.Id));
			}

			if (publicQuery.FilterValue != null) {
				var search = new StringWithoutDiacriticsSearch { Search = publicQuery.FilterValue, IgnoreCase = true };
				// FilterValue matches names by prefix, while the text filters below match anywhere
				// in the field.
				result = result.Where(item => search.StartsWithSearch(item.Name));
			}

			if (publicQuery.CompanyIds.IsNotNullOrEmpty()) {
				result = result.Where(item => publicQuery.CompanyIds.Contains(item.CompanyId));
			}

			if (publicQuery.CityIds.IsNotNullOrEmpty()) {
				// CityIds are strings parsed with new Guid, so a malformed entry throws a
				// FormatException.
				var cityIdsIdx = new HashSet<Guid>(publicQuery.CityIds.Select(item => new Guid(item)));
				result = result.Where(item => cityIdsIdx.Contains(item.CityId));
			}

			if (!string.IsNullOrWhiteSpace(publicQuery.FarmGroupName)) {
				var search = new StringWithoutDiacriticsSearch { Search = publicQuery.FarmGroupName, IgnoreCase = true };
				result = result.Where(item => search.ContainsSearch(item.FarmGroupName));
			}

			if (!string.IsNullOrWhiteSpace(publicQuery.Name)) {
				var search = new StringWithoutDiacriticsSearch { Search = publicQuery.Name, IgnoreCase = true };
				result = result.Where(item => search.ContainsSearch(item.Name));
			}

			if (!string.IsNullOrWhiteSpace(publicQuery.NationalIdentification)) {
				var search = new StringWithoutDiacriticsSearch { Search = publicQuery.NationalIdentification, IgnoreCase = true };
				result = result.Where(item => search.ContainsSearch(item.NationalIdentification));
			}

			if (!string.IsNullOrWhiteSpace(publicQuery.PACIdentification)) {
				var search = new StringWithoutDiacriticsSearch { Search = publicQuery.PACIdentification, IgnoreCase = true };
				result = result.Where(item => search.ContainsSearch(item.PACIdentification));
			}

			if (!string.IsNullOrWhiteSpace(publicQuery.Code)) {
				var search = new StringWithoutDiacriticsSearch { Search = publicQuery.Code, IgnoreCase = true };
				result = result.Where(item => search.ContainsSearch(item.FarmCode));
			}

			if (publicQuery.FarmGroupIds.IsNotNullOrEmpty()) {
				var farmGroupIdsIdx = new HashSet<Guid>(publicQuery.FarmGroupIds);
				result = result.Where(item => farmGroupIdsIdx.Contains(item.FarmGroupId));
			}

			if (publicQuery.ExcludedFarmId.HasValue) {
				result = result.Where(item => item.Id != publicQuery.ExcludedFarmId.Value);
			}

			// Sorts by Name and materializes the list, so the deferred Where clauses run once
			// here.
			return result.OrderBy(item => item.Name).ToList();
		}

		private BusinessResult<List<LookupFarm>> LoadEntities(LookupFarmFilter filter) {
			// The service is resolved on each call; violations come back through the out parameter
			// and are merged into the result.
			var br = this.InstanceOf<ILoadThirdService>().LoadFarms(filter, out var violationBr);

			var result = new BusinessResult<List<LookupFarm>> { Value = (List<LookupFarm>)br };

			result.Merge(violationBr);

			return result;
		}


	}
}
