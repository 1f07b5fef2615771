using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.List;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.List.Crop
{
	/// <summary>
	/// Represents a <see cref="LookupCropDataProvider"/> implementation.
	/// </summary>
	public class LookupCropDataProvider : QueryPVDataProviderBase<LookupCropDataProvider, Guid, LookupCrop, LookupCropFilter>
	{
		#region Static constructor
		/// <summary>
		/// Initializes an instance of the <see cref="LookupCropDataProvider"/> class.
		/// </summary>
		static LookupCropDataProvider()
		{
			// Set in the static constructor, so every instance of this provider uses the same
			// cache description and equality rule.
			Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupCrop, LookupCropFilter>(ObjectScope.Current);
			Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
		}
		#endregion

		#region Contructor
		/// <summary>
		/// Initializes an instance of the <see cref="LookupCropDataProvider"/> class.
		/// </summary>
		public LookupCropDataProvider()
		{
			// Each instance subscribes to crop change notifications, so all its cached queries
			// stay in step with edits.
			InstanceFor<UINotifier<CropDataChangedNotifierEventArgs>>(ListDataChangedNotifierDescriptions.CropDataNotifierChangedDescription).Notified += LookupCropDataProvider_Notified;
		}
		#endregion

		#region private event handlers


		/// <summary>
		/// Handles event on crop data changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Lanlavik.PV.Core.List.CropDataChangedNotifierEventArgs"/> instance containing the event data.</param>
		private void LookupCropDataProvider_Notified(object sender, CropDataChangedNotifierEventArgs e)
		{
			// Any crop change drops every cached query, so the next request reloads from the
			// service.
			InvalidateAllQueries();
		}
		#endregion

		#region private Methods
		/// <summary>
		/// Handles Filter cache equality.
		/// </summary>
		/// <param name="publicQuery">The public query.</param>
		/// <param name="cachedQuery">The cached query.</param>
		/// <returns><b>True</b> if data querried are the same, otherwise <b>False</b>.</returns>
		private static bool QueryCacheDescription_AreEqualsEvent(LookupCropFilter publicQuery, LookupCropFilter cachedQuery)
		{
			// Every filter field that changes what the service returns must be compared here. If
			// one is left out, two different queries share one cached result. DisplayAllOnList and
			// NotDisplayedCropIds are applied later in GetDisplayableEntities, on the loaded data.
			return
				publicQuery.CanCreateUserDataFromReferential == cachedQuery.CanCreateUserDataFromReferential &&
				publicQuery.DataKinds == cachedQuery.DataKinds &&
				EqualsHelper<Guid>.AreEquals(publicQuery.FarmIds, cachedQuery.FarmIds) &&
				EqualsHelper<Guid>.AreEquals(publicQuery.FarmGroupIds, cachedQuery.FarmGroupIds) &&
				publicQuery.FilterValue == cachedQuery.FilterValue &&
				publicQuery.FilterValueMinLength == cachedQuery.FilterValueMinLength &&
				publicQuery.HarvestYearId == cachedQuery.HarvestYearId &&
				EqualsHelper<Guid>.AreEquals(publicQuery.IdsToLoad, cachedQuery.IdsToLoad) &&
				publicQuery.LoadingLevel == cachedQuery.LoadingLevel &&
				publicQuery.IsUsedSorted == cachedQuery.IsUsedSorted &&
				publicQuery.IsUsedInPlotOnly == cachedQuery.IsUsedInPlotOnly &&
				publicQuery.IsUsedInFertiPlotOnly == cachedQuery.IsUsedInFertiPlotOnly &&
				publicQuery.AttachmentKind == cachedQuery.AttachmentKind &&
				publicQuery.CropInfoLevels == cachedQuery.CropInfoLevels;
		}
		#endregion

		#region Protected Method

		/// <summary>
		/// loads data from business class
		/// </summary>
		/// <param name="query">Parameter to search values</param>
		/// <param name="businessResult">filled if a check is return in business</param>
		/// <returns>Entity of data</returns>
		protected override IEnumerable<LookupCrop> LoadData(LookupCropFilter query, out BusinessResult businessResult)
		{
			// The service fills businessResult with any business check raised while loading.
			return ServiceProviderHelper<ILoadListService>.Instance.LoadCrops(query, null, out businessResult);
		}


		/// <summary>
		/// Applies detailed rules to crops list
		/// </summary>
		/// <param name="values">List of crop from loading query</param>
		/// <param name="parameters">filter on query </param>
		/// <returns>List of crops with specific rules</returns>
		protected override IEnumerable<LookupCrop> GetDisplayableEntities(IEnumerable<LookupCrop> values, LookupCropFilter parameters)
		{
			IEnumerable<LookupCrop> data;

			// Only crops with IsVisible equal to 1 are kept. Any other value hides the crop unless
			// DisplayAllOnList is set.
			if (!parameters.DisplayAllOnList)
			{
				data = values.Where(i => i.IsVisible == 1);
			}
			else
			{
				data = values;
			}

			//Filter the not displayed crop
			if (parameters.NotDisplayedCropIds != null && parameters.NotDisplayedCropIds.Count > 0)
			{
				data = data.Where(item => !parameters.NotDisplayedCropIds.Contains(item.Id));
			}

			//Sort the search result
			if (!string.IsNullOrEmpty(parameters.FilterValue))
			{
				var dataUsed = data.Where(item => item.IsUsed == 1).OrderBy(item => item.Name);
				var dataNotRef = data.Where(item => item.IsUsed == 0 && item.IsReferential == 0).OrderBy(item => item.Name);
				var dataRef = data.Where(item => item.IsUsed != 1 && item.IsReferential == 1).OrderBy(item => item.Name);
				CommonRule cr = new CommonRule();
				//Filter value without accent
				string filterValueWithoutAccent = cr.RemoveAccents(parameters.FilterValue);

				// Search results are ranked in blocks: used crops, then user-defined crops that
				// are not used, then reference crops. Within each block, names that start with the
				// search text come first, then names that contain it later on. Each block is
				// already sorted by name.
				var dataSearched = new List<LookupCrop>(dataUsed.Where(item => cr.RemoveAccents(item.Name).StartsWith(filterValueWithoutAccent, StringComparison.CurrentCultureIgnoreCase)));
				// IndexOf > 0 leaves out matches at position 0, which the StartsWith line above
				// already added. This keeps a name from being listed twice. For example, with the
				// search "ble", "Blé tendre" is a prefix match and "Orge blé" matches at index 5.
				dataSearched.AddRange(dataUsed.Where(item => cr.RemoveAccents(item.Name).IndexOf(filterValueWithoutAccent, StringComparison.CurrentCultureIgnoreCase) > 0));
				dataSearched.AddRange(dataNotRef.Where(item => cr.RemoveAccents(item.Name).StartsWith(filterValueWithoutAccent, StringComparison.CurrentCultureIgnoreCase)));
				dataSearched.AddRange(dataNotRef.Where(item => cr.RemoveAccents(item.Name).IndexOf(filterValueWithoutAccent, StringComparison.CurrentCultureIgnoreCase) > 0));
				dataSearched.AddRange(dataRef.Where(item => cr.RemoveAccents(item.Name).StartsWith(filterValueWithoutAccent, StringComparison.CurrentCultureIgnoreCase)));
				dataSearched.AddRange(dataRef.Where(item => cr.RemoveAccents(item.Name).IndexOf(filterValueWithoutAccent, StringComparison.CurrentCultureIgnoreCase) > 0));
				return dataSearched;
			}

			//Sort the result
			if (!parameters.DisplayAllOnList)
			{
				return data.Where(i => i.IsVisible == 1).Distinct()
					.OrderBy(item => item.IsReferential).ThenByDescending(item => item.IsUsed).ThenBy(item => item.Name);
			}

			// IsReferential sorts ascending, so user-defined crops come before reference ones.
			// Within each group, used crops come first, then crops are sorted by name.
			return data.Distinct().OrderBy(item => item.IsReferential).ThenByDescending(item => item.IsUsed).ThenBy(item => item.Name);
		}

		/// <summary>
		/// Get a special entity (depending on query) in the cache
		/// </summary>
		/// <param name="query"> querry received by method</param>
		/// <param name="cachedEntities">list of all entities in cache</param>
		/// <returns>Entity</returns>
		protected override LookupCrop GetEntityByQuery(LookupCropFilter query, IEnumerable<LookupCrop> cachedEntities)
		{
			// A crop is looked up in the cache only for WithParentLabel queries with a search
			// text. The name must match exactly and is case-sensitive. Returning null means no
			// cached entity is used.
			if (query.LoadingLevel == LoadingLevel.WithParentLabel && query.FilterValue != null)
			{
				return cachedEntities.FirstOrDefault(crop => crop.Name == query.FilterValue);
			}
			return null;
		}
		#endregion
	}
}
