using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Core.List;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.Target
{
	/// <summary>
	/// Provider de la liste de cibles.
	/// </summary>
	public class LookupTargetDataProvider : QueryPVDataProviderBase<LookupTargetDataProvider, Guid, LookupTarget, LookupTargetFilter>
	{
		#region Constructeurs

		/// <summary>
		/// Static registration: the cache description and its equality rule are set once per type,
		/// before any instance asks for cached queries.
		/// </summary>
		static LookupTargetDataProvider()
        {
			Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupTarget, LookupTargetFilter>(ObjectScope.EngineClient);
			Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupTargetFilter>(QueryCacheDescription_AreEqualsEvent);
		}

		/// <summary>
		/// Constructeur de <see cref="LookupTargetDataProvider"/>
		/// </summary>
		public LookupTargetDataProvider()
        {
			// Each instance subscribes to target-data change notifications so cached target lists
			// are dropped when targets change.
			this.InstanceFor<UINotifier<TargetDataChangedNotifierEventArgs>>(ListDataChangedNotifierDescriptions.TargetDataNotifierChangedDescription).Notified += new EventHandler<TargetDataChangedNotifierEventArgs>(LookupTargetDataProvider_Notified);
		}

		#endregion

		#region Méthodes sur les évènements

		/// <summary>
		/// Méthode de gestion de l'évènement Notified.
		/// </summary>
		private void LookupTargetDataProvider_Notified(object sender, TargetDataChangedNotifierEventArgs e)
        {
			// Drops every cached query, not just those touching the changed target, so the next
			// request reloads from the service.
			InvalidateAllQueries();
		}

        /// <summary>
        /// Méthode gérant le évènements de compraison de deux objets.
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupTargetFilter publicQuery, LookupTargetFilter cachedQuery)
        {
			// Two filters count as the same cached query only if every field listed here matches;
			// a filter field left out of this list would let different queries reuse one cached
			// result.
			return publicQuery.CanCreateUserDataFromReferential == cachedQuery.CanCreateUserDataFromReferential
				&& publicQuery.DataKinds == cachedQuery.DataKinds
				&& publicQuery.Families == cachedQuery.Families
				&& publicQuery.FilterValue == cachedQuery.FilterValue
				&& publicQuery.FilterValueMinLength == cachedQuery.FilterValueMinLength
				&& EqualsHelper<Guid>.AreEquals(publicQuery.IdsToLoad, cachedQuery.IdsToLoad)
				&& publicQuery.LoadingLevel == cachedQuery.LoadingLevel
				&& EqualsHelper<Guid>.AreEquals(publicQuery.SelectedKeys, cachedQuery.SelectedKeys)
				&& EqualsHelper<Guid>.AreEquals(publicQuery.SelectedLookupTargetIds, cachedQuery.SelectedLookupTargetIds);
		}

		#endregion

		#region Implémentation abstraite

		/// <summary>
		/// Charge les cibles.
		/// </summary>
		protected override IEnumerable<LookupTarget> LoadData(LookupTargetFilter query, out BusinessResult businessResult)
        {
			return ServiceProviderHelper<ILoadListService>.Instance.LoadTargets(query, out businessResult);
		}

        /// <summary>
        /// Méthode permettant de transformer une requête demandée par un client en une requête à utilisée pour l'interrogation du cache.
        /// </summary>
        /// <param name="publicQuery">Requête demandée par le client.</param>
        /// <returns>Requête à utilisée pour l'interrogation du cache.</returns>
        protected override LookupTargetFilter ConvertToCachedQuery(LookupTargetFilter publicQuery)
        {
			var cachedQuery = base.ConvertToCachedQuery(publicQuery);
			// Kind is cleared so queries differing only by current kind share one cached result;
			// GetEntityByQuery still sees the caller's kind and narrows within that shared set.
			cachedQuery.CurrentTargetKindId = 0;
			return cachedQuery;
		}

		/// <summary>
		/// Méthode permettant de filtrer les entités à retourner en fonction de la requête.
		/// </summary>
		protected override IEnumerable<LookupTarget> GetDisplayableEntities(IEnumerable<LookupTarget> values, LookupTargetFilter parameters)
        {
			var allTargets = values.ToList();
			var orderedTargets = new List<LookupTarget>();

			// With no family flag set, every loaded target is kept unfiltered.
			if (parameters.Families != TargetKinds.None)
            {
				if (parameters.Families.HasFlag(TargetKinds.Diseases))
                {
					// Kinds are matched by comparing the invariant-culture text of TargetKindId
					// with the enum's data value, so the comparison does not depend on the user's
					// culture.
					var diseases = allTargets.FindAll(item => item.TargetKindId.ToString(CultureInfo.InvariantCulture) == EnumHelper.GetDataValue(TargetKinds.Diseases));
					if (diseases != null && diseases.Count > 0)
                    {
						orderedTargets.AddRange(diseases);
					}
				}

				if (parameters.Families.HasFlag(TargetKinds.Others))
                {
					var others = allTargets.FindAll(item => item.TargetKindId.ToString(CultureInfo.InvariantCulture) == EnumHelper.GetDataValue(TargetKinds.Others));
					if (others != null && others.Count > 0)
                    {
						orderedTargets.AddRange(others);
					}
				}

				if (parameters.Families.HasFlag(TargetKinds.Pests))
                {
					var pests = allTargets.FindAll(item => item.TargetKindId.ToString(CultureInfo.InvariantCulture) == EnumHelper.GetDataValue(TargetKinds.Pests));
					if (pests != null && pests.Count > 0)
                    {
						orderedTargets.AddRange(pests);
					}
				}

				if (parameters.Families.HasFlag(TargetKinds.Weeds))
                {
					var weeds = allTargets.FindAll(item => item.TargetKindId.ToString(CultureInfo.InvariantCulture) == EnumHelper.GetDataValue(TargetKinds.Weeds));
					if (weeds != null && weeds.Count > 0)
                    {
						orderedTargets.AddRange(weeds);
					}
				}
			}
			else
            {
				// Assigned by reference, not copied; the sort below builds a new sequence, so the
				// list is not modified.
				orderedTargets = allTargets;
			}

			// The append order by family is discarded here: results are ordered by IsReferential
			// (false before true), then kind id, then name.
			return orderedTargets
				.OrderBy(item => item.IsReferential)
				.ThenBy(item => item.TargetKindId)
				.ThenBy(item => item.Name);
		}

        /// <summary>
        /// Méthode gérant le chargement d'une entité particulière.
        /// </summary>
        /// <param name="query">Requête de l'entité.</param>
        /// <param name="cachedEntities">Entités issues du chargement de la requête en cache.</param>
        /// <returns>Cible issue d'un changement de requête de la cible. [Null] Si le test ci-dessus échoue.</returns>
        protected override LookupTarget GetEntityByQuery(LookupTargetFilter query, IEnumerable<LookupTarget> cachedEntities)
        {
			// Single-entity lookup applies only to key-level loads carrying a name; any other
			// query returns null.
			if (query.LoadingLevel == LoadingLevel.Key && query.FilterValue != null)
            {
				if (query.CurrentTargetKindId != 0)
                {
					// When a kind is given, the name must match within that kind, since the same
					// name may exist under several kinds.
					return cachedEntities.FirstOrDefault(target => target.TargetKindId == query.CurrentTargetKindId && target.Name == query.FilterValue);
				}
				else
                {
					// Without a kind, the first name match in cache order wins.
					return cachedEntities.FirstOrDefault(target => target.Name == query.FilterValue);
				}
			}
			return null;
		}
        #endregion
    }
}
