/*
 * Data provider for SRS lookups keyed by int, backed by a process-wide query cache. Cache hits
 * require the base filter match plus an equal ManagedCountry. Misses are loaded through
 * ILoadMapService. GetLookupSrs reads one SRS, loading it by id on demand, and GetSrsId turns it
 * into its text identifier.
 */
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Map.Config.SRS;
using Lanlavik.PV.Core.Map;
using Lanlavik.Reporting.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Config.SRS
{
	public class LookupSrsDataProvider : QueryPVDataProviderBase<LookupSrsDataProvider, int, LookupSrs, LookupSrsFilter>
	{
		static LookupSrsDataProvider()
		{
			// Process scope lets every caller in the process share one cache for this provider.
			Description.QueryCacheDescription = new QueryCacheDescription<int, LookupSrs, LookupSrsFilter>(ObjectScope.Process);
			Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
		}

		private static bool QueryCacheDescription_AreEqualsEvent(LookupSrsFilter publicQuery, LookupSrsFilter cachedQuery)
		{
			bool flag = false;
			flag = AreEqualsEvent(publicQuery, cachedQuery);
			if (flag)
			{
				// Filters equal in every base criterion but naming different countries count as
				// distinct, so one country's cached list is not served for another.
				flag = (publicQuery.ManagedCountry == cachedQuery.ManagedCountry);
			}
			return flag;
		}

		protected override IEnumerable<LookupSrs> LoadData(LookupSrsFilter query, out BusinessResult businessResult)
		{
			return ServiceProviderHelper<ILoadMapService>.Instance.LoadSrs(query, out businessResult);
		}

		/// <summary>
		/// Retourne le Srs donné en fonction de son identifiant
		/// </summary>
		/// <param name="srsId">Identifiant de la Srs</param>
		public LookupSrs GetLookupSrs(int srsId)
		{
			LookupSrs entity = base.InstanceFor(Description).GetEntity(srsId);
			if (entity == null)
			{
				LookupSrsDataProvider lookupSrsDataProvider = base.InstanceFor(Description);
				LookupSrsFilter lookupSrsFilter = new LookupSrsFilter();
				lookupSrsFilter.LoadingLevel = LoadingLevel.FullEntity;
				lookupSrsFilter.IdsToLoad = new HashSet<int>
				{
					srsId
				};
				BusinessResult businessResult;
				// The returned list and result are ignored; the GetEntity call that follows is
				// what gives the caller the entity after this load.
				lookupSrsDataProvider.GetEntities(lookupSrsFilter, out businessResult);
			}
			else
			{
				return entity;
			}
			// Can still yield null when no SRS has that id.
			return base.InstanceFor(Description).GetEntity(srsId);
		}
		/// <summary>
		/// Retourne l'identifiant textuel du Srs donné
		/// </summary>
		/// <param name="srsIdentifier">Identifiant du Srs</param>
		/// <returns>identifiant textuel</returns>
		internal string GetSrsId(int srsIdentifier)
		{
			LookupSrs lookupSrs = null;
			lookupSrs = GetLookupSrs(srsIdentifier);
			if (lookupSrs != null)
			{
				// Null is returned when GetLookupSrs finds nothing, so callers must handle a
				// missing identifier.
				return lookupSrs.SrsId;
			}
			return null;
		}
	}
}
