/*
 * Serves harvest finality entities keyed by a short value, loading them through ILoadActionService
 * and caching query results through a description set up once per type. The static constructor
 * builds that cache description before any instance is used. The equality handler decides when a
 * new filter can be answered from a cached query. LoadData is where the base class actually calls
 * the service.
 */
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Action.Cuaderno
{
	/// <summary>
	/// Provides an instance of <see cref="Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinality" /> object for a given key.
	/// </summary>
	public sealed class LookupHarvestFinalityDataProvider : Lanlavik.PV.Common.DataProvider.QueryPVDataProviderBase<LookupHarvestFinalityDataProvider, short, Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinality, Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinalityFilter>
	{
		#region Constructeurs

		/// <summary>
		/// Initialise une instance de la classe <see cref="LookupHarvestFinalityDataProvider" />.
		/// </summary>
		static LookupHarvestFinalityDataProvider()
		{
			// The cache description is created with application scope, and it must exist before
			// the next line attaches the equality handler to it.
			Description.QueryCacheDescription = new Lanlavik.Data.QueryCacheDescription<short, Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinality, Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinalityFilter>(Lanlavik.ComponentModel.ObjectScope.Application);
			Description.QueryCacheDescription.AreEqualsEvent += new Lanlavik.Data.QueryEqualsDelegate<Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinalityFilter>(QueryCacheDescription_AreEqualsEvent);
		}

		/// <summary>
		/// Initialise une nouvelle instance de la classe <see cref="LookupHarvestFinalityDataProvider" />.
		/// </summary>
		public LookupHarvestFinalityDataProvider()
		{
		}
		#endregion

		#region Méthodes

		private static bool QueryCacheDescription_AreEqualsEvent(Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinalityFilter publicQuery, Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinalityFilter cachedQuery)
		{
			// Filter equality is passed unchanged to the base class rule, so changing it here
			// changes which queries are served from the cache.
			return Lanlavik.PV.Common.DataProvider.QueryPVDataProviderBase<LookupHarvestFinalityDataProvider, short, Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinality, Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinalityFilter>.AreEqualsEvent(publicQuery, cachedQuery);
		}

		protected override System.Collections.Generic.IEnumerable<Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinality> LoadData(Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinalityFilter query, out Lanlavik.Data.BusinessResult businessResult)
		{
			Lanlavik.Data.BusinessResult<System.Collections.Generic.List<Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinality>> list = this.InstanceOf<ILoadActionService>().LoadHarvestFinalities(query);
			// The typed result is returned through the out BusinessResult, so the caller gets the
			// service's messages along with the list taken from Value.
			businessResult = list;
			return list.Value;
		}
		#endregion

	}
}
