using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Action.Cuaderno
{
	/// <summary>
	/// Provides an instance of <see cref="Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOrigin" /> object for a given key.
	/// </summary>
	public sealed class LookupTreatmentOriginDataProvider : Lanlavik.PV.Common.DataProvider.QueryPVDataProviderBase<LookupTreatmentOriginDataProvider, short, Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOrigin, Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOriginFilter>
	{
		#region Constructeurs

		/// <summary>
		/// Initialise une instance de la classe <see cref="LookupTreatmentOriginDataProvider" />.
		/// </summary>
		static LookupTreatmentOriginDataProvider()
		{
			// Application scope means the origin list is loaded once and shared by all forms for
			// the application's lifetime.
			Description.QueryCacheDescription = new Lanlavik.Data.QueryCacheDescription<short, Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOrigin, Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOriginFilter>(Lanlavik.ComponentModel.ObjectScope.Application);
			// Registers how a new filter is matched against the filter that populated the cache;
			// without it cache hits cannot be decided.
			Description.QueryCacheDescription.AreEqualsEvent += new Lanlavik.Data.QueryEqualsDelegate<Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOriginFilter>(QueryCacheDescription_AreEqualsEvent);
		}

		/// <summary>
		/// Initialise une nouvelle instance de la classe <see cref="LookupTreatmentOriginDataProvider" />.
		/// </summary>
		public LookupTreatmentOriginDataProvider()
		{
		}
		#endregion

		#region Méthodes

		/// <summary>
		/// Retourne une valeur indiquant si le résultat d'une requête peut-être stocké en cache pour les futures requêtes.
		/// </summary>
		/// <param name="publicQuery">Paramètres de la nouvelle requête de recherche d'un élément en cache.</param>
		/// <param name="cachedQuery">Paramètres de la requête utilisée pour initialiser le contenu du cache.</param>
		/// <returns>La valeur <see langword="true" /> si le résultat peut-être mis en cache; sinon la valeur <see langword="false" />.</returns>
		private static bool QueryCacheDescription_AreEqualsEvent(Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOriginFilter publicQuery, Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOriginFilter cachedQuery)
		{
			// Delegates to the base class rule so all PV lookups compare filters the same way.
			return Lanlavik.PV.Common.DataProvider.QueryPVDataProviderBase<LookupTreatmentOriginDataProvider, short, Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOrigin, Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOriginFilter>.AreEqualsEvent(publicQuery, cachedQuery);
		}

		/// <summary>
		/// Runs only on a cache miss; the service result is exposed as the business result so
		/// failures are not lost.
		/// </summary>
		protected override System.Collections.Generic.IEnumerable<Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOrigin> LoadData(Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOriginFilter query, out Lanlavik.Data.BusinessResult businessResult)
		{
			Lanlavik.Data.BusinessResult<System.Collections.Generic.List<Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOrigin>> list = this.InstanceOf<ILoadActionService>().LoadLookupTreatmentOrigins(query);
			businessResult = list;
			return list.Value;
		}
		#endregion

	}
}
