/*
 * Keeps an in-memory dictionary of every user keyed by Id and answers filtered queries from it.
 * When the cache is empty, GetEntities loads all users at full level through ILoadCommonService,
 * stores them with Add, then takes either the requested Ids or all cached users, applies the
 * filter and sorts by last then first name. The constructor subscribes to the global user
 * data-changed notifier, whose notifications empty the cache so the next query reloads.
 * UpdateEntities swaps one cached user for another only while a cache exists.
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
using Lanlavik.PV.Common.Third;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Third
{
	public class UserDataProvider : BusinessDataProviderBase
	{
		private class PVUserComparer : IComparer<PVUser>
		{
			/// <summary>
			/// Compares last names, then first names, ignoring case in the current culture; "smith,
			/// Ann" sorts before "Smith, Bob" because the last names tie and Ann precedes Bob.
			/// </summary>
			public int Compare(PVUser x, PVUser y)
			{
				int num = string.Compare(x.LastName, y.LastName, ignoreCase: true, CultureInfo.CurrentCulture);
				if (num != 0)
				{
					return num;
				}
				num = string.Compare(x.FirstName, y.FirstName, ignoreCase: true, CultureInfo.CurrentCulture);
				return num;
			}
		}

		public static readonly ObjectDescription<UserDataProvider> ContextDescription = new ObjectDescription<UserDataProvider>(ObjectScope.Context);

		/// <summary>
		/// Null means nothing is loaded yet; otherwise it holds every loaded user.
		/// </summary>
		private Dictionary<Guid, PVUser> _itemsCache;

		public UserDataProvider()
		{
			InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(ThirdDataChangedNotifierDescriptions.UserDataNotifierChangedDescription).Notified += UserDataProvider_Notified;
		}

		private void UserDataProvider_Notified(object sender, DataChangedNotifierEventArgs e)
		{
			Clear();
		}

		public void Clear()
		{
			_itemsCache = null;
		}

		/// <summary>
		/// The old entry is removed before the new one is added, so equal Ids replace the entry;
		/// Dictionary.Add throws if addEntity's Id is still present.
		/// </summary>
		public void UpdateEntities(PVUser addEntity, PVUser deleteEntity)
		{
			if (_itemsCache == null)
			{
				return;
			}
			_itemsCache.Remove(deleteEntity.Id);
			_itemsCache.Add(addEntity.Id, addEntity);
		}

		/// <summary>
		/// Only the Value is returned, so any messages in the business result are dropped.
		/// </summary>
		public PVUser GetEntity(Guid id)
		{
			return GetEntityBr(id).Value;
		}

		/// <summary>
		/// Runs a one-Id query; load messages are merged in, but Value is set only when a user is
		/// found.
		/// </summary>
		public BusinessResult<PVUser> GetEntityBr(Guid id)
		{
			UserFilter query = new UserFilter
			{
				IdsToLoad = new HashSet<Guid>(YieldExtensions.Yield<Guid>(id))
			};
			BusinessResult<List<PVUser>> entities = GetEntities(query);
			BusinessResult<PVUser> businessResult = new BusinessResult<PVUser>();
			businessResult.Merge(entities);
			if (EnumerableHelper.IsNotNullOrEmpty<PVUser>((IEnumerable<PVUser>)entities.Value))
			{
				businessResult.Value = entities.Value[0];
			}
			return businessResult;
		}

		public IEnumerable<PVUser> GetEntities(UserFilter query, out BusinessResult br)
		{
			BusinessResult<List<PVUser>> entities = GetEntities(query);
			br = entities;
			return entities.Value;
		}

		public BusinessResult<List<PVUser>> GetEntities(UserFilter query)
		{
			BusinessResult<List<PVUser>> obj;
			BusinessResult<List<PVUser>> loadResult = null;
			if (_itemsCache == null)
			{
				loadResult = LoadData();
				// A failed load gives no users: its result is returned as it is, and the next call loads again.
				if (loadResult.Value == null)
				{
					return loadResult;
				}
				Add(new UserFilter(), loadResult.Value);
			}
			// Without IdsToLoad every cached user is copied into a new list before filtering.
			if (query.IdsToLoad != null)
			{
				obj = LoadWithIds(query.IdsToLoad);
			}
			else
			{
				obj = new BusinessResult<List<PVUser>>();
				obj.Value = _itemsCache.Values.ToList();
			}
			// Messages from a fresh load are merged into whichever result is returned.
			if (loadResult != null)
			{
				obj.Merge(loadResult);
			}
			if (obj.Value != null)
			{
				obj.Value = ConvertToPublicResult(query, obj.Value);
				Sort(obj.Value);
			}
			return obj;
		}

		/// <summary>
		/// Returns null when no load is needed, because the cache exists or the query asks for an
		/// empty Id set; otherwise a full-level filter.
		/// </summary>
		public UserFilter GetLoadingFilter(UserFilter query)
		{
			if (_itemsCache != null)
			{
				return null;
			}
			if (query.IdsToLoad != null && query.IdsToLoad.Count == 0)
			{
				return null;
			}
			return CreateFilter();
		}

		private static UserFilter CreateFilter()
		{
			UserFilter userFilter = new UserFilter();
			userFilter.LoadingLevel = LoadingLevel.Full;
			return userFilter;
		}

		public void Add(UserFilter loadingFilter, List<PVUser> items)
		{
			// Replaces the whole cache; ToDictionary throws if two users share an Id.
			_itemsCache = items.ToDictionary((PVUser item) => item.Id);
		}

		private static List<PVUser> ConvertToPublicResult(UserFilter filter, IEnumerable<PVUser> cachedResult)
		{
			// Each set criterion adds a Hide rule; SelectedKeys adds a Show rule after all the
			// hides.
			ItemsVisibility<PVUser> itemsVisibility = new ItemsVisibility<PVUser>(cachedResult);
			if (filter.IdsToLoad != null)
			{
				itemsVisibility.Hide((PVUser item) => !filter.IdsToLoad.Contains(item.Id));
			}
			// Guid.Empty means no third is excluded.
			if (filter.ExcludeThirdId != Guid.Empty)
			{
				itemsVisibility.Hide((PVUser item) => filter.ExcludeThirdId == item.ThirdId);
			}
			if (filter.FirstName != null)
			{
				itemsVisibility.Hide((PVUser item) => string.Compare(item.FirstName, filter.FirstName, ignoreCase: true, CultureInfo.CurrentCulture) != 0);
			}
			if (filter.LastName != null)
			{
				itemsVisibility.Hide((PVUser item) => string.Compare(item.LastName, filter.LastName, ignoreCase: true, CultureInfo.CurrentCulture) != 0);
			}
			if (filter.FilterValue != null)
			{
				StringWithoutDiacriticsSearch search = new StringWithoutDiacriticsSearch
				{
					Search = filter.FilterValue,
					IgnoreCase = true
				};
				// A user is hidden only when neither first nor last name contains the search text.
				itemsVisibility.Hide((PVUser item) => !search.ContainsSearch(item.FirstName) && !search.ContainsSearch(item.LastName));
			}
			if (filter.SelectedKeys != null)
			{
				itemsVisibility.Show((PVUser item) => filter.SelectedKeys.Contains(item.Id));
			}
			return itemsVisibility.GetVisible();
		}

		private static void Sort(List<PVUser> items)
		{
			items.Sort(new PVUserComparer());
		}

		private BusinessResult<List<PVUser>> LoadWithIds(HashSet<Guid> ids)
		{
			BusinessResult<List<PVUser>> result = new BusinessResult<List<PVUser>>();
			result.Value = new List<PVUser>();
			// Empty Guids are skipped and Ids missing from the cache are left out, so the result
			// can be shorter than ids.
			foreach (Guid item in ids.Where((Guid id) => id != Guid.Empty))
			{
				if (_itemsCache.TryGetValue(item, out var value))
				{
					result.Value.Add(value);
				}
			}
			return result;
		}

		private static BusinessResult<List<PVUser>> LoadData()
		{
			PVUserCollection entities = ServiceProviderHelper<ILoadCommonService>.Instance.LoadUsers(CreateFilter(), out var br);
			BusinessResult<List<PVUser>> businessResult = new BusinessResult<List<PVUser>>();
			businessResult.Merge(br);
			// The value is stored even when br carries errors; GetEntities only checks it for
			// null.
			businessResult.Value = (List<PVUser>)entities;
			return businessResult;
		}
	}
}
