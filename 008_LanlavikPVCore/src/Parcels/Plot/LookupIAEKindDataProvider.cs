using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Data Provider représentant le loaded de la liste des types des interventions
	/// </summary>
	public class LookupIAEKindDataProvider : BusinessDataProviderBase
	{
		/// <summary>
		/// Description des propriétés du DataProvider
		/// </summary>
		public new static readonly BusinessDataProviderDescription<LookupIAEKindDataProvider> Description = new BusinessDataProviderDescription<LookupIAEKindDataProvider>(ObjectScope.Session);

		/// <summary>
		/// cache
		/// </summary>
		private Dictionary<int, LookupIAEKind> _itemsCache;

		/// <summary>
		/// Permet de vider le cache.
		/// </summary>
		public void Clear()
		{
			// Setting the cache to null makes the next GetEntities call reload every intervention
			// kind from the service.
			_itemsCache = null;
		}

		/// <summary>
		/// Retourne un objet métier à partir de son identifiant.
		/// </summary>
		/// <param name="id">Identifiant de l'objet métier à obtenir.</param>
		/// <returns>Objet métier du type souhaité.</returns>
		public LookupIAEKind GetEntity(int id)
		{
			return GetEntityBr(id).Value;
		}

		/// <summary>
		/// Retourne un objet métier à partir de son identifiant.
		/// </summary>
		public BusinessResult<LookupIAEKind> GetEntityBr(int id)
		{
			// A single-id filter goes through the same path as a list query, so hidden or
			// filtered-out kinds come back as no value rather than as the entity.
			var query = new LookupIAEKindFilter();
			query.IdsToLoad = new HashSet<int>(id.Yield());
			var br = GetEntities(query);
			var result = new BusinessResult<LookupIAEKind>();
			result.Merge(br);
			// When the id is not found, Value stays unset and only the merged messages of the list
			// query are returned.
			if (br.Value.IsNotNullOrEmpty())
			{
				result.Value = br.Value[0];
			}
			return result;
		}

		/// <summary>
		/// Récupère la liste des types d'intervention en fonction des critères du filtre
		/// </summary>
		/// <param name="query">Critères de filtre</param>
		/// <param name="br">BusinessResult contenant les informations de succès ou non de l&#39;opération, ainsi que les messages et erreurs le cas échéant.</param>
		public IEnumerable<LookupIAEKind> GetEntities(LookupIAEKindFilter query, out BusinessResult br)
		{
			var result = GetEntities(query);
			br = result;
			return result.Value;
		}

		/// <summary>
		/// Retourne collection d&#39;entités de type LookupIAEKind.
		/// </summary>
		/// <param name="query">Filtre fournissant les critères des entités de type LookupIAEKind à récupérer.</param>
		public BusinessResult<List<LookupIAEKind>> GetEntities(LookupIAEKindFilter query)
		{
			// Récupération des données.
			BusinessResult<List<LookupIAEKind>> result;
			BusinessResult<List<LookupIAEKind>> loadResult = null;
			// The cache is filled once per session with the unfiltered list, and every later query
			// filters that copy in memory.
			if (_itemsCache == null)
			{
				loadResult = LoadData();
				if (!loadResult.Value.IsNotNullOrEmpty())
				{
					return loadResult;
				}
				// Add builds a dictionary keyed on Id, so a duplicate Id in the loaded list
				// throws.
				Add(new LookupIAEKindFilter(), loadResult.Value);
			}

			// The load result's messages are merged into the result built from the id lookup or
			// from the cache copy.
			if (query.IdsToLoad != null)
			{
				result = LoadWithIds(query.IdsToLoad);
			}
			else
			{
				// Récupération de tous les éléments
				result = new BusinessResult<List<LookupIAEKind>>();
				result.Value = _itemsCache.Values.ToList();
			}
			if (loadResult != null)
			{
				result.Merge(loadResult);
			}

			if (result.Value != null)
			{
				// Filtering runs on every call, so the same cached list can serve queries with
				// different criteria.
				result.Value = ConvertToPublicResult(query, result.Value);
				// Sorting is ordinal, so uppercase names come before lowercase ones and accented
				// letters come after plain ones.
				Sort(result.Value);
			}

			return result;
		}

		/// <summary>
		/// Renvoi le filtre de chargement pour une nouvelle instanciation du cache
		/// </summary>
		public LookupIAEKindFilter GetLoadingFilter(LookupIAEKindFilter query)
		{
			if (_itemsCache != null)
			{
				return null;
			}
			// An empty id set means nothing is requested, so no loading filter is needed.
			if (query.IdsToLoad != null && query.IdsToLoad.Count == 0)
			{
				return null;
			}

			// Chargement de toutes les valeurs avec le filtre par défaut
			return new LookupIAEKindFilter();
		}

		/// <summary>
		/// Ajoute le résultat du filtre
		/// </summary>
		/// <param name="loadingFilter">filtre de lookup sur les types d'intervention</param>
		/// <param name="items">liste à ajouter dans le cache</param>
		public void Add(LookupIAEKindFilter loadingFilter, List<LookupIAEKind> items)
		{
			_itemsCache = items.ToDictionary(item => item.Id);
		}

		/// <summary>
		/// Convertit l&#39;ensemble des données en un résultat filtré
		/// </summary>
		/// <param name="filter">filtre de lookup sur les types d'intervention</param>
		/// <param name="cachedResult">résultat en cache</param>
		private List<LookupIAEKind> ConvertToPublicResult(LookupIAEKindFilter filter, IEnumerable<LookupIAEKind> cachedResult)
		{
			var items = new ItemsVisibility<LookupIAEKind>(cachedResult);
			if (filter.IdsToLoad != null)
			{
				items.Hide(item => !filter.IdsToLoad.Contains(item.Id));
			}
			// The default value of SIEKindSheet, ObjectKind.None and a SIEKindId of zero each mean
			// that criterion is not applied.
			if (filter.SIEKindSheet != default(SIEKindSheet))
			{
				items.Hide(item => item.SIEKindSheet != filter.SIEKindSheet);
			}
			if (filter.ObjectKind != ObjectKind.None)
			{
				items.Hide(item => item.ObjectKind != filter.ObjectKind);
			}
			if (filter.SIEKindId != 0)
			{
				var sieKind = InstanceFor<LookupSIEKindDataProvider>(LookupSIEKindDataProvider.Description).GetEntity(filter.SIEKindId);
				items.Hide(item => item.Id != sieKind.DefaultIAEKindId);
			}
			// With both ShowVisible and ShowHidden false, every item is hidden except the selected
			// keys.
			if (!filter.ShowVisible)
			{
				items.Hide(item => item.IsVisible);
			}
			if (!filter.ShowHidden)
			{
				items.Hide(item => !item.IsVisible);
			}
			if (filter.FilterValue != null)
			{
				var search = new StringWithoutDiacriticsSearch();
				search.Search = filter.FilterValue;
				search.IgnoreCase = true;
				items.Hide(item => search.ContainsSearch(item.Name) == false);
			}
			if (filter.SelectedKeys != null)
			{
				// Selected keys are shown again after every Hide, so a current selection stays
				// listed even when other criteria exclude it.
				items.Show(item => filter.SelectedKeys.Contains(item.Id));
			}
			return items.GetVisible();
		}

		private static void Sort(List<LookupIAEKind> items)
		{
			items.Sort((x, y) => string.CompareOrdinal(x.Name, y.Name));
		}

		private BusinessResult<List<LookupIAEKind>> LoadWithIds(HashSet<int> ids)
		{
			var result = new BusinessResult<List<LookupIAEKind>>();
			result.Value = new List<LookupIAEKind>();
			// Id zero is skipped, and ids missing from the cache are dropped without any message.
			foreach (int id in ids.Where(id => id != 0))
			{
				if (_itemsCache.TryGetValue(id, out LookupIAEKind value))
				{
					result.Value.Add(value);
				}
			}
			return result;
		}

		private static BusinessResult<List<LookupIAEKind>> LoadData()
		{
			var service = ServiceProviderHelper<ILoadParcelsService>.Instance;
			var result = service.LoadIAEKinds(new LookupIAEKindFilter());
			return result;
		}

	}
}
