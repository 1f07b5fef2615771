using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Action.Cuaderno
{
	/// <summary>
	/// Provides an instance of <see cref="Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStage" /> object for a given key.
	/// </summary>
	public sealed class LookupPhenologicalStageDataProvider : Lanlavik.PV.Common.DataProvider.QueryPVDataProviderBase<LookupPhenologicalStageDataProvider, short, Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStage, Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStageFilter>
	{
		#region Constructeurs

		/// <summary>
		/// Initialise une instance de la classe <see cref="LookupPhenologicalStageDataProvider" />.
		/// </summary>
		static LookupPhenologicalStageDataProvider()
		{
			// The cache is application-scoped, so one loaded list serves every form for the life
			// of the application rather than being reloaded per window.
			Description.QueryCacheDescription = new Lanlavik.Data.QueryCacheDescription<short, Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStage, Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStageFilter>(Lanlavik.ComponentModel.ObjectScope.Application);
			// Without this handler the cache could not tell whether a new filter matches the one
			// that filled it; comparison is delegated to the shared base rule.
			Description.QueryCacheDescription.AreEqualsEvent += new Lanlavik.Data.QueryEqualsDelegate<Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStageFilter>(QueryCacheDescription_AreEqualsEvent);
		}

		/// <summary>
		/// Initialise une nouvelle instance de la classe <see cref="LookupPhenologicalStageDataProvider" />.
		/// </summary>
		public LookupPhenologicalStageDataProvider()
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
		private static bool QueryCacheDescription_AreEqualsEvent(Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStageFilter publicQuery, Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStageFilter cachedQuery)
		{
			// Forwards to the base comparison so this lookup reuses the same equality rule as
			// other PV providers; returning true lets the cached result answer the new query.
			return Lanlavik.PV.Common.DataProvider.QueryPVDataProviderBase<LookupPhenologicalStageDataProvider, short, Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStage, Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStageFilter>.AreEqualsEvent(publicQuery, cachedQuery);
		}

		/// <summary>
		/// Called when the cache has no matching result; the service result is handed back through
		/// the out parameter so the caller can check errors even when Value is empty.
		/// </summary>
		protected override System.Collections.Generic.IEnumerable<Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStage> LoadData(Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStageFilter query, out Lanlavik.Data.BusinessResult businessResult)
		{
			// The whole result is assigned to businessResult before Value is read, so messages and
			// failures reach the caller.
			Lanlavik.Data.BusinessResult<System.Collections.Generic.List<Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStage>> list = this.InstanceOf<ILoadActionService>().LoadLookupPhenologicalStages(query);
			businessResult = list;
			return list.Value;
		}
		#endregion

	}
}
