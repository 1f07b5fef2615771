/*
 * Supplies lookup fertilizer delivery notes by calling the fertilizing load service with a filter,
 * and keeps a query cache so that a repeated filter can reuse earlier results. The static
 * constructor registers the equality handler the cache uses to decide whether two filters count as
 * the same query.
 */
using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.ServiceModel;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote;

namespace Lanlavik.PV.Core.Fertilizing.FertilizerDeliveryNote
{
	/// <summary>
	///  Lookup DataProvider
	/// </summary>
	public class LookupFertilizerDeliveryNoteDataProvider : QueryPVDataProviderBase<LookupFertilizerDeliveryNoteDataProvider, System.Guid, LookupFertilizerDeliveryNote, LookupFertilizerDeliveryNoteFilter>
	{
		static LookupFertilizerDeliveryNoteDataProvider()
		{
			// The cache is scoped to ObjectScope.RootSessionOrAppDomain rather than to one
			// provider call.
			Description.QueryCacheDescription = new QueryCacheDescription<System.Guid, LookupFertilizerDeliveryNote, LookupFertilizerDeliveryNoteFilter>(Lanlavik.ComponentModel.ObjectScope.RootSessionOrAppDomain);
			// Cache hits are decided by QueryCacheDescription_AreEqualsEvent below.
			Description.QueryCacheDescription.AreEqualsEvent += new Lanlavik.Data.QueryEqualsDelegate<LookupFertilizerDeliveryNoteFilter>(QueryCacheDescription_AreEqualsEvent);
		}

		/// <summary>
		///  LoadData from business provider
		/// </summary>
		protected override IEnumerable<LookupFertilizerDeliveryNote> LoadData(LookupFertilizerDeliveryNoteFilter query, out BusinessResult businessResult)
		{
			// A fresh BusinessResult takes the service result's messages through Merge, so
			// warnings reach the caller while the collection itself is returned as the entity
			// list.
			BusinessResult<LookupFertilizerDeliveryNoteCollection> result = ServiceProviderHelper<ILoadFertilizingService>.Instance.LoadFertilizerDeliveryNotes(query);
			businessResult = new BusinessResult();
			businessResult.Merge(result); // Warnings and information
			return result.Value;
		}

		private static bool QueryCacheDescription_AreEqualsEvent(LookupFertilizerDeliveryNoteFilter publicQuery, LookupFertilizerDeliveryNoteFilter cachedQuery)
		{
			// Only an explicit false from the shared AreEqualsEvent check ends the comparison
			// early; null or true falls through, so the filter-specific fields decide.
			bool? isEqual = null;
			isEqual = AreEqualsEvent(publicQuery, cachedQuery);
			if (isEqual == false)
			{
				return false;
			}
			// All three must match: the same harvest year, FarmGroupIds equal by Equals, and the
			// delivery-note id lists equal by EqualsHelper.
			isEqual = publicQuery.HarvestYearId.Equals(cachedQuery.HarvestYearId)
				&& publicQuery.FarmGroupIds.Equals(cachedQuery.FarmGroupIds)
				&& EqualsHelper<System.Guid>.AreEquals(publicQuery.FertilizerDeliveryNoteIds, cachedQuery.FertilizerDeliveryNoteIds);
			return isEqual.Value;
		}

		protected override IEnumerable<LookupFertilizerDeliveryNote> GetDisplayableEntities(IEnumerable<LookupFertilizerDeliveryNote> values, LookupFertilizerDeliveryNoteFilter parameters)
		{
			// No further filtering: every loaded entity is displayable.
			return values;
		}
	}
}
