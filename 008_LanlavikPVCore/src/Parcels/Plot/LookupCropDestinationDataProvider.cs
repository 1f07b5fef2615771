/*
 * Serves crop destination lookup items from an in-memory cache that is filled once from the
 * parcels service at concise loading level, with items sorted by name. GetEntities takes the id
 * path or the full-load path, and both paths fill the cache on first use. ConvertToPublicResult
 * then builds a new filtered list by id, name prefix, botanical species and a functional right.
 * GetEntityBr and GetEntity wrap a one-id query and take the first match. Clear drops the cache so
 * that the next query loads from the service again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot
{
  public class LookupCropDestinationDataProvider : BusinessDataProviderBase
  {
    public static readonly BusinessDataProviderDescription<LookupCropDestinationDataProvider> Description = new BusinessDataProviderDescription<LookupCropDestinationDataProvider>(ObjectScope.Application);
    /// <summary>
    /// Maps each Id to its item; null means nothing has been loaded yet.
    /// </summary>
    private Dictionary<int, LookupCropDestination> _itemsCache;

    /// <summary>
    /// Only the next query pays for a reload; lists already returned keep their items.
    /// </summary>
    public void Clear()
    {
      this._itemsCache = (Dictionary<int, LookupCropDestination>) null;
    }

    /// <summary>
    /// Gives back whatever Value GetEntityBr left, and the service messages are lost.
    /// </summary>
    public LookupCropDestination GetEntity(int id)
    {
      return this.GetEntityBr(id).Value;
    }

    /// <summary>
    /// Value is set only when something matched, so id 0 or an unknown id leaves it unset while the
    /// merged load messages are kept.
    /// </summary>
    public BusinessResult<LookupCropDestination> GetEntityBr(int id)
    {
      BusinessResult<List<LookupCropDestination>> entities = this.GetEntities(new LookupCropDestinationFilter()
      {
        IdsToLoad = new HashSet<int>(YieldExtensions.Yield<int>(id))
      });
      BusinessResult<LookupCropDestination> businessResult = new BusinessResult<LookupCropDestination>();
      businessResult.Merge((BusinessResult) entities);
      if (entities.Value.IsNotNullOrEmpty<LookupCropDestination>())
        businessResult.Value = entities.Value[0];
      return businessResult;
    }

    /// <summary>
    /// Same result as the overload below, with the list and its messages split apart.
    /// </summary>
    public IEnumerable<LookupCropDestination> GetEntities(
      LookupCropDestinationFilter query,
      out BusinessResult br)
    {
      BusinessResult<List<LookupCropDestination>> entities = this.GetEntities(query);
      br = (BusinessResult) entities;
      return entities.Value;
    }

    public BusinessResult<List<LookupCropDestination>> GetEntities(
      LookupCropDestinationFilter query)
    {
      BusinessResult<List<LookupCropDestination>> entities;
      // A non-null but empty IdsToLoad still takes the id path and yields an empty list.
      if (query.IdsToLoad != null)
        entities = this.LoadWithIds(query.IdsToLoad);
      else
        entities = this.LoadEntities();
      if (entities.Value != null)
        entities.Value = LookupCropDestinationDataProvider.ConvertToPublicResult(query, entities.Value);
      return entities;
    }

    private static List<LookupCropDestination> ConvertToPublicResult(
      LookupCropDestinationFilter publicQuery,
      IEnumerable<LookupCropDestination> cachedResult)
    {
      IEnumerable<LookupCropDestination> source = cachedResult;
      // The filters stack lazily in this order and run once, in the ToList at the end.
      if (publicQuery.IdsToLoad.IsNotNullOrEmpty<int>())
        source = source.Where<LookupCropDestination>((Func<LookupCropDestination, bool>) (item => publicQuery.IdsToLoad.Contains(item.Id)));
      if (publicQuery.FilterValue != null)
      {
        // Keeps items whose Name starts with FilterValue, with case ignored, as
        // StringWithoutDiacriticsSearch decides.
        StringWithoutDiacriticsSearch search = new StringWithoutDiacriticsSearch()
        {
          Search = publicQuery.FilterValue,
          IgnoreCase = true
        };
        source = source.Where<LookupCropDestination>((Func<LookupCropDestination, bool>) (item => search.StartsWithSearch(item.Name)));
      }
      // A BotanicalSpeciesId of 0 means no species filter.
      if (publicQuery.BotanicalSpeciesId != 0)
        source = source.Where<LookupCropDestination>((Func<LookupCropDestination, bool>) (item => item.BotanicalSpeciesIds.Contains(publicQuery.BotanicalSpeciesId)));
      int siexRightId = 303;
      Function function = FunctionManager.Instance.GetFunction(siexRightId.ToString());
      // A missing function counts the same as NotAccessible. Either way, items whose
      // FunctionalRightId equals siexRightId are hidden unless SelectedKeys holds their Id, so an
      // item already selected stays listed. For example, an item with right 303 and Id 7 is kept
      // when SelectedKeys is {7} and dropped when SelectedKeys is null, while an item with no
      // right is always kept.
      if (function == null || function.RightType == RightType.NotAccessible)
        source = source.Where<LookupCropDestination>((Func<LookupCropDestination, bool>) (item =>
        {
          int? functionalRightId = item.FunctionalRightId;
          int num = siexRightId;
          return !(functionalRightId.GetValueOrDefault() == num & functionalRightId.HasValue) || publicQuery.SelectedKeys != null && publicQuery.SelectedKeys.Contains(item.Id);
        }));
      return source.ToList<LookupCropDestination>();
    }

    /// <summary>
    /// Sorts in place by Name, ignoring case under the current culture; LoadData calls it once per
    /// service load.
    /// </summary>
    private static void Sort(List<LookupCropDestination> items)
    {
      items.Sort((Comparison<LookupCropDestination>) ((a, b) => string.Compare(a.Name, b.Name, true, CultureInfo.CurrentCulture)));
    }

    private BusinessResult<List<LookupCropDestination>> LoadWithIds(HashSet<int> ids)
    {
      BusinessResult<List<LookupCropDestination>> businessResult = new BusinessResult<List<LookupCropDestination>>();
      // Fills the cache on first use; if the load gave no list, the cache stays null and no ids
      // are found.
      if (this._itemsCache == null)
        businessResult.Merge((BusinessResult) this.LoadEntities());
      businessResult.Value = new List<LookupCropDestination>();
      // Ids of 0 are skipped and unknown ids are left out without any message. Output follows the
      // set's enumeration order, not name order.
      foreach (int num in ids.Where<int>((Func<int, bool>) (id => id != 0)))
      {
        LookupCropDestination cropDestination;
        if (this._itemsCache != null && this._itemsCache.TryGetValue(num, out cropDestination))
          businessResult.Value.Add(cropDestination);
      }
      return businessResult;
    }

    private BusinessResult<List<LookupCropDestination>> LoadEntities()
    {
      // A cache hit returns a new list and no messages.
      if (this._itemsCache != null)
      {
        BusinessResult<List<LookupCropDestination>> businessResult = new BusinessResult<List<LookupCropDestination>>();
        businessResult.Value = this._itemsCache.Values.ToList<LookupCropDestination>();
        return businessResult;
      }
      BusinessResult<List<LookupCropDestination>> data = LookupCropDestinationDataProvider.LoadData();
      // ToDictionary throws on a duplicate id; a failed load leaves the cache null, so the next
      // call loads again.
      if (data.Value == null)
        return data;
      this._itemsCache = data.Value.ToDictionary<LookupCropDestination, int>((Func<LookupCropDestination, int>) (item => item.Id));
      return data;
    }

    private static BusinessResult<List<LookupCropDestination>> LoadData()
    {
      BusinessResult<List<LookupCropDestination>> businessResult = new BusinessResult<List<LookupCropDestination>>();
      LookupCropDestinationFilter query = new LookupCropDestinationFilter()
      {
        LoadingLevel = LoadingLevel.Concise
      };
      BusinessResult result;
      // The service reports through the out result, which is merged even when no collection comes
      // back.
      LookupCropDestinationCollection destinationCollection = ServiceProviderHelper<ILoadParcelsService>.Instance.LoadCropDestinations(query, out result);
      businessResult.Merge(result);
      if (destinationCollection != null)
      {
        businessResult.Value = destinationCollection.ToList<LookupCropDestination>();
        LookupCropDestinationDataProvider.Sort(businessResult.Value);
      }
      return businessResult;
    }
  }
}
