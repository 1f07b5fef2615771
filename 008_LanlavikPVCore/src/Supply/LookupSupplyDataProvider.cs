/*
 * Serves supply lookup entries to comboboxes and trees from a local query cache, keeping that
 * cache in step with seed, fertilizer and phyto changes. LoadData fetches a size threshold and the
 * supplies from services and drops the whole result when it exceeds that threshold.
 * ConvertToCachedQuery and the static equality handler decide which stored query can answer a new
 * one. GetDisplayableEntities then filters the cached values according to the loading level. Sort
 * orders the result, loading the varieties first so the comparer can read their botanical species
 * names.
 */
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using System.Linq;
using Lanlavik.PV.Common.DataProvider;

namespace Lanlavik.PV.Core.Supply
{
	/// <summary>
	/// Lookup data provider of supply
	/// </summary>
	public class LookupSupplyDataProvider : QueryPVDataProviderBase<LookupSupplyDataProvider, Guid, LookupSupply, LookupSupplyFilter>
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public LookupSupplyDataProvider()
			: base()
		{
			// All three notifiers share one handler, so a change to seeds, fertilizers or phytos
			// evicts and refreshes the matching cached entries in this instance.
			this.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(SupplyDataChangedNotifierDescriptions.SeedDataChangedNotifierDescription).Notified +=
				new EventHandler<DataChangedNotifierEventArgs>(LookupSupplyDataProvider_Notified);
			this.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(SupplyDataChangedNotifierDescriptions.FertilizerDataChangedNotifierDescription).Notified +=
				new EventHandler<DataChangedNotifierEventArgs>(LookupSupplyDataProvider_Notified);
			this.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(SupplyDataChangedNotifierDescriptions.PhytoDataChangedNotifierDescription).Notified +=
				new EventHandler<DataChangedNotifierEventArgs>(LookupSupplyDataProvider_Notified);
		}

		/// <summary>
		/// Runs once per type, so every instance shares this cache description and its equality
		/// handler.
		/// </summary>
		static LookupSupplyDataProvider()
		{
			Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupSupply, LookupSupplyFilter>(ObjectScope.Local);
			// The cache calls this handler to decide whether a new query can be answered from a
			// query it has already stored.
			Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
		}

		/// <summary>
		/// Returns true only when the shared AreEqualsEvent comparison passes and every
		/// supply-specific filter listed below also matches; id lists are compared through
		/// EqualsHelper, and the other properties with ==.
		/// </summary>
		private static bool QueryCacheDescription_AreEqualsEvent(LookupSupplyFilter publicQuery, LookupSupplyFilter cachedQuery)
		{
			// The shared comparison comes first; the supply-specific properties are checked only
			// when it succeeds.
			bool areEqual = AreEqualsEvent(publicQuery, cachedQuery);
			if (areEqual
				&& publicQuery.CanCreateUserDataFromReferential == cachedQuery.CanCreateUserDataFromReferential
				&& publicQuery.DataKinds == cachedQuery.DataKinds
				&& publicQuery.UsedActionOnly == cachedQuery.UsedActionOnly
				&& publicQuery.ActionDate == cachedQuery.ActionDate
				&& EqualsHelper<Guid>.AreEquals(publicQuery.CropHarvestIds, cachedQuery.CropHarvestIds)
				&& publicQuery.MustAddTextToWaterSupplies == cachedQuery.MustAddTextToWaterSupplies
				&& publicQuery.SupplyKinds == cachedQuery.SupplyKinds
				&& publicQuery.SupplyKindsWithDisplayOnlySeedTreatment == cachedQuery.SupplyKindsWithDisplayOnlySeedTreatment
                && publicQuery.SupplyCategories == cachedQuery.SupplyCategories
                && publicQuery.FarmGroupId == cachedQuery.FarmGroupId
                && EqualsHelper<Guid>.AreEquals(publicQuery.FarmGroupIds, cachedQuery.FarmGroupIds)
                && publicQuery.CurrentHarvestYearId == cachedQuery.CurrentHarvestYearId
				&& publicQuery.DisplayUnapprovedPhytos == cachedQuery.DisplayUnapprovedPhytos
				&& EqualsHelper<int>.AreEquals(publicQuery.BotanicalSpeciesIds, cachedQuery.BotanicalSpeciesIds)
				&& EqualsHelper<Guid>.AreEquals(publicQuery.FarmIds, cachedQuery.FarmIds)
				&& publicQuery.IsBotanicalSpeciesDisplayed == cachedQuery.IsBotanicalSpeciesDisplayed
				&& publicQuery.IsOpenFromAction == cachedQuery.IsOpenFromAction
				&& publicQuery.DisplayUsedSupplies == cachedQuery.DisplayUsedSupplies
				&& publicQuery.DisplayBioTreatmentPhytos == cachedQuery.DisplayBioTreatmentPhytos)
			{
				return true;
			}
			return false;
		}

		private void LookupSupplyDataProvider_Notified(object sender, DataChangedNotifierEventArgs e)
		{
			// Events with no action or an empty id list are ignored, so nothing is evicted for
			// them.
			if (e != null && e.Action != StateContextInfoLevel.None && e.Ids != null && e.Ids.Count > 0)
			{
				List<Guid> absentKeys;
				// Only ids already held in the cache are evicted; ids listed in absentKeys are not
				// handled further here.
				var cachedEItems = GetEntitiesInCache(e.Ids, out absentKeys);
				var keysToClear = new HashSet<Guid>(cachedEItems.Select(s => s.Id));
				// Eviction happens for every action, including Create; the reload below is skipped
				// for Create.
				ClearCacheByKeys(keysToClear);
				// List after modification to show new modifications ---------------
				if (e.Action != StateContextInfoLevel.Create)
				{
					// Reloads the evicted ids by id across all data kinds and the four supply
					// categories, so refreshed entries return to the cache whatever the original
					// query filtered.
					var parameters = new LookupSupplyFilter
					{
						IdsToLoad = new HashSet<Guid>(keysToClear),
						DataKinds = DataKinds.All,
						LoadingLevel = LoadingLevel.ById,
						SupplyCategories = SupplyCategories.Fertilizer | SupplyCategories.Seed | SupplyCategories.Phyto | SupplyCategories.SeedTreatment
					};
					// The harvest year is passed only when the event carries a non-empty one.
					if (!GuidHelper.IsNullOrEmpty(e.HarvestYearId))
					{
						parameters.CurrentHarvestYearId = e.HarvestYearId;
					}
					// The returned entities are not used; the call is made to fill the cache
					// again.
					GetEntities(parameters);
				}
			}
		}

		/// <summary>
		/// Loads data from business
		/// </summary>
		/// <param name="query">Query</param>
		/// <param name="businessResult">Business result, what happend in application layer</param>
		/// <returns>Loaded data, if they are null, so <see cref="businessResult"/> explain why</returns>
		protected override IEnumerable<LookupSupply> LoadData(LookupSupplyFilter query, out BusinessResult businessResult)
		{
			// Init
			businessResult = new BusinessResult<LookupSupplyCollection>();
			// Reset before each load so the service starts from the beginning rather than from a
			// previous position.
			query.LastLoadedId = Guid.Empty;
			// The threshold is fetched first, and its result is merged so its violations reach the
			// caller.
			BusinessResult<Threshold> businessResultThreshold = ServiceProviderHelper<IThresholdService>.Instance.GetThreshold(ThresholdConcept.LookupSupplyMaximumValue);
			businessResult.Merge(businessResultThreshold);
			// no respect threshold to avoid a second call to service
			query.RespectThreshold = false;
			// Load data
			var lookupSupplyMCResut = ServiceProviderHelper<ILoadSupplyService>.Instance.LoadSupplies(query);
			businessResult.Merge(lookupSupplyMCResut);
			LookupSupplyCollection result = lookupSupplyMCResut.Value;
			// The blocking limit is BlockValue times Value: for example, 2 and 500 block any
			// result with more than 1000 supplies.
			var blockValue = businessResultThreshold.Value.BlockValue;
			var blockThreshold = businessResultThreshold.Value.Value;
			if (result.Count > blockValue * blockThreshold)
			{
				// The message key depends on whether the query comes from a combobox.
				businessResult.Violations.Add(BusinessErrorKinds.Lookup.HasTooManyItems, BusinessViolationLevel.Blocking,
											  query.IsOpenFromCombobox ? "Common.Message.HasTooManySupplies" : "Common.Message.HasTooManyItems");
				// A blocked result is returned as null, so the caller has only the violations to
				// go on.
				result = null;
			}
			(businessResult as BusinessResult<LookupSupplyCollection>).Value = result;
			return result;
		}

		///<summary>
		///Get the cached entity corresponding to a query
		///</summary>
		protected override LookupSupply GetEntityByQuery(LookupSupplyFilter query, IEnumerable<LookupSupply> cachedEntities)
		{
			// Specific code for combobox when the user select an element
			if (query.LoadingLevel == LoadingLevel.ByFilterValue && query.FilterValue != null)
			{
				// Used when a combobox value is selected: the first cached supply whose Name
				// equals the filter text exactly is returned.
				return cachedEntities.FirstOrDefault(supply => supply.Name == query.FilterValue);
			}
			// Any other loading level, or a null filter value, returns null.
			return null;
		}

		/// <summary>
		/// Get disponible entities
		/// </summary>
		/// <param name="parameters">Query corresponding to the disponible entities</param>
		/// <param name="values">Entities available </param>
		/// <returns>SortedList of <see cref="LookupSupply"/></returns>
		protected override IEnumerable<LookupSupply> GetDisplayableEntities(IEnumerable<LookupSupply> values, LookupSupplyFilter parameters)
		{
			// Stays empty when no branch below fills it; for example, a tree query that is neither
			// ByChar nor ById with ids returns no items.
			List<LookupSupply> dispValues = new List<LookupSupply>();

			//For Combobox
			if (parameters.LoadingLevel == LoadingLevel.All)
			{
				// supply kind to load selection
				if (parameters.DataKinds == DataKinds.UserData)
				{
					// only user's data (private data)
					values = values.Where(item => item.IsReferential == 0).ToList();
				}
				// UserData and Referential are mutually exclusive; for any other DataKinds value,
				// both kinds are kept.
				if (parameters.DataKinds == DataKinds.Referential)
				{
					// only referential data (private and public data)
					values = values.Where(item => item.IsReferential == 1);
				}
				// supply categories to load selection
				SupplyCategories supplyCategoriesFilter = parameters.SupplyCategories;
				// Removes from the category filter every category that is a master of a requested
				// supply kind, so the finer kind test decides for those categories instead.
				foreach (SupplyCategories supplyCategoryVal in parameters.SupplyKinds.MasterEnumValuesOf<SupplyCategories, SupplyKinds>())
				{
					supplyCategoriesFilter = supplyCategoriesFilter & ~supplyCategoryVal;
				}
				foreach (LookupSupply item in values)
				{
					// Selected items skip every filter below, so the combobox can always show its
					// current selection.
					if (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(item.Id))
					{
						// always load selected item
						// because it is requiered by the combobox component
					}
					else
					{
						// && binds tighter than ||: an item is skipped when it is invisible and
						// UsedActionOnly is false, or when its id is among AffectedSupplyIds.
						if (item.IsVisible != 1 && !parameters.UsedActionOnly
						    || parameters.AffectedSupplyIds != null && parameters.AffectedSupplyIds.Contains(item.Id))
						{
							continue;
						}
						// Farm groups are compared only when both the item and the query have one;
						// a mismatch then skips the item.
						if (!GuidHelper.IsNullOrEmpty(item.FarmGroupId) && parameters.FarmGroupId.HasValue && parameters.FarmGroupId != item.FarmGroupId.Value)
						{
							continue;
						}
						// supply kind will overwrite supply categories, so test of supply kind must be done alone
						if (parameters.SupplyKinds != SupplyKinds.None || supplyCategoriesFilter != SupplyCategories.None)
						{
							// With only kinds left, the item's kind, parsed from SupplyKindId,
							// must be contained in SupplyKinds or in
							// SupplyKindsWithDisplayOnlySeedTreatment.
							if (supplyCategoriesFilter == SupplyCategories.None)
							{
								// test with supply kinds
								if ((parameters.SupplyKinds & (SupplyKinds)Enum.Parse(typeof(SupplyKinds), item.SupplyKindId.ToString()))
									!= (SupplyKinds)Enum.Parse(typeof(SupplyKinds), item.SupplyKindId.ToString())
								    && (parameters.SupplyKindsWithDisplayOnlySeedTreatment & (SupplyKinds)Enum.Parse(typeof(SupplyKinds), item.SupplyKindId.ToString()))
									!= (SupplyKinds)Enum.Parse(typeof(SupplyKinds), item.SupplyKindId.ToString()))
								{
									// The item's kind appears in neither kind mask.
									continue;
								}
							}
							else if (parameters.SupplyKinds == SupplyKinds.None)
							{
								// test with supply categories
								if ((supplyCategoriesFilter & item.SupplyCategory) != item.SupplyCategory)
								{
									// With only categories, every flag of the item's category must
									// be in the reduced category filter.
									continue;
								}
							}
							else
							{
								// test with supply kinds (but supply kind may not correcpond whith supply category)
								// and supply categories
								if ((parameters.SupplyKinds & (SupplyKinds)Enum.Parse(typeof(SupplyKinds), item.SupplyKindId.ToString()))
									!= (SupplyKinds)Enum.Parse(typeof(SupplyKinds), item.SupplyKindId.ToString())
								    && (parameters.SupplyKindsWithDisplayOnlySeedTreatment & (SupplyKinds)Enum.Parse(typeof(SupplyKinds), item.SupplyKindId.ToString()))
									!= (SupplyKinds)Enum.Parse(typeof(SupplyKinds), item.SupplyKindId.ToString())
									&& (supplyCategoriesFilter & item.SupplyCategory) != item.SupplyCategory)
								{
									// With both set, an item is dropped only when it fails both
									// kind masks and also the category test; passing any one of
									// them keeps it.
									continue;
								}
							}
						}
					}
					dispValues.Add(item);
				}
			}
			//For Tree
			else
			{
				// Works on a list copy so that RemoveAll below leaves the caller's sequence
				// untouched.
				var newValues = values.ToList();

				// User's Data
				if (parameters.DataKinds == DataKinds.All && parameters.LoadingLevel == LoadingLevel.ByChar)
				{
					// Matches the user supplies that the ByChar filter below would also keep:
					// visible or used-action-only, in a compatible farm group, and sharing at
					// least one bit with the requested kinds.
					Predicate<LookupSupply> isUserSupply = item =>
						item.IsReferential == 0
						&& (item.IsVisible == 1 || parameters.UsedActionOnly)
						&& (GuidHelper.IsNullOrEmpty(item.FarmGroupId) || GuidHelper.IsNullOrEmpty(parameters.FarmGroupId) || parameters.FarmGroupId == item.FarmGroupId.Value)
						&& (parameters.SupplyKinds == SupplyKinds.None || ((Lanlavik.PV.Common.SupplyKinds)item.SupplyKindId & parameters.SupplyKinds) != 0);
					// Keys on the pair of kind id and name, so one name can exist under different
					// kinds.
					var userSupplyNames = new HashSet<Tuple<int, string>>(
						newValues
							.Where(item => isUserSupply(item))
							.Select(item => Tuple.Create(item.SupplyKindId, item.Name))
					);
					// A referential supply with the same kind and name as a displayed user supply
					// is removed, so only the user's copy appears; for example, a user supply "X"
					// of kind 4 hides a referential "X" of kind 4.
					newValues.RemoveAll(item =>
						item.IsReferential == 1
						&& userSupplyNames.Contains(Tuple.Create(item.SupplyKindId, item.Name)));
				}

				// Filtered data + Refine data
				if (parameters.LoadingLevel == LoadingLevel.ByChar)
				{
					// Selected keys are always kept; any other item must pass visibility,
					// AffectedSupplyIds exclusion, the farm-group check (user data only) and the
					// kind masks.
					dispValues = newValues.Where(item =>
						   (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(item.Id))
						|| (item.IsVisible == 1 || parameters.UsedActionOnly)
						&& (parameters.AffectedSupplyIds == null || !parameters.AffectedSupplyIds.Contains(item.Id))
						&& (item.IsReferential == 1 || item.IsReferential == 0
							&& (GuidHelper.IsNullOrEmpty(item.FarmGroupId) || GuidHelper.IsNullOrEmpty(parameters.FarmGroupId)
								|| parameters.FarmGroupId == item.FarmGroupId.Value))
						&& (parameters.SupplyKinds == SupplyKinds.None
							|| (parameters.SupplyKinds & EnumHelper.GetValueOfEnum<SupplyKinds>(item.SupplyKindId)) == EnumHelper.GetValueOfEnum<SupplyKinds>(item.SupplyKindId)
							|| (parameters.SupplyKindsWithDisplayOnlySeedTreatment & EnumHelper.GetValueOfEnum<SupplyKinds>(item.SupplyKindId)) == EnumHelper.GetValueOfEnum<SupplyKinds>(item.SupplyKindId))
					).ToList();
				}
				// Direct access to automatic supply
				else
				{
					// Everything is passed on here; the IdsToLoad restriction is applied later.
					if (parameters.LoadingLevel == LoadingLevel.ById && parameters.IdsToLoad != null && parameters.IdsToLoad.Any())
					{
						// Referential data and User's data are all loaded but they will be filtered by IdsToLoad in the dispProvider
						dispValues = newValues;
					}
				}
			}
			// Copies into a new list so the sort never reorders dispValues.
			var result = dispValues.ToList();
			Sort(result, parameters.FilterValue);
			return result;
		}

		private void Sort(List<LookupSupply> items, string filterValue)
		{
			// Varieties are loaded by id with no threshold, so the comparer can read each supply's
			// botanical species name from the variety cache.
			var varietyDataProvider = InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description);
			LookupVarietyFilter varietyParameters = new LookupVarietyFilter
			{
				LoadingLevel = LoadingLevel.ById,
				RespectThreshold = false,
				IdsToLoad = new HashSet<Guid>(items.Where(item => item.SeedVarietyId.HasValue).Select(item => item.SeedVarietyId.Value))
			};
			varietyDataProvider.GetEntities(varietyParameters);
			// The lookup yields null when the variety or its species is missing, so the comparer
			// must accept null names.
			var comparer = new LookupSupplyComparer(
				varietyId => varietyDataProvider.GetEntity(varietyId)?.BotanicalSpecies?.Name);
			// With typed text, the comparer orders by that text; otherwise it puts referential
			// supplies first.
			if (!string.IsNullOrEmpty(filterValue))
			{
				comparer.FilterValue = filterValue;
			}
			else
			{
				comparer.ReferentialFirst = true;
			}
			items.Sort(comparer);
		}

		/// <summary>
		/// Convert the public query to the cached one (in order to mapping only relevant filters)
		/// </summary>
		protected override LookupSupplyFilter ConvertToCachedQuery(LookupSupplyFilter publicQuery)
		{
			// copie d'un parameter
			LookupSupplyFilter returnedFilter = publicQuery.DeepCopy();
			// Cuts the text to its minimum length; for example, with a minimum of 3, "wheat"
			// becomes "whe", so longer typed text can reuse the cache loaded for its prefix.
			if (returnedFilter.LoadingLevel == LoadingLevel.ByChar && returnedFilter.FilterValue.Length >= returnedFilter.FilterValueMinLength)
			{
				returnedFilter.FilterValue = returnedFilter.FilterValue.Substring(0, (int)returnedFilter.FilterValueMinLength);
			}
			// not used for cached level query
			returnedFilter.AllowDisplayUnapprovedPhytos = false;
			returnedFilter.DataKindsToDisplay = DataKinds.None;
			returnedFilter.SupplyCategoriesForTreeView = null;
			returnedFilter.IsFilterEnable = false;
			return returnedFilter;
		}

        /// <summary>
        /// Return convertion value for water supply
        /// </summary>
        /// <param name="supplyId">selected water supply id</param>
        /// <returns>value of convertion rate</returns>
        public decimal GetConversionForWaterSupply(Guid supplyId)
        {
            // Returns 1 unless the supply exists, is of the Water kind and its unit has a
            // conversion value.
            LookupSupply supply = this.GetEntity(supplyId);
            if (supply != null)
            {
                if ((EnumHelperPV.EnumValueOf<SupplyKinds>(supply.SupplyKindId.ToString()) == SupplyKinds.Water))
                {
                    decimal? result = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetUnitConversion(supply.UnitId);
                    if (result != null)
                    {
                        // For example, a unit conversion of 10 gives 10000 / 10 = 1000.
                        return 10000 / Convert.ToDecimal(result);
                    }
                }
            }
            return 1;
        }
	}
}
