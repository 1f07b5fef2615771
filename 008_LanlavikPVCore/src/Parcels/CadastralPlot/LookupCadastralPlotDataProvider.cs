/*
 * Supplies the lookup list of cadastral plots: the static constructor sets up a session-scoped
 * query cache, LoadData fetches plots through the parcels load service, and GetDisplayableEntities
 * narrows the loaded plots by farm group and by ids already affected. Each instance subscribes to
 * the cadastral plot business filter notifier, so a change in that filter drops cached queries and
 * the next request reloads from the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot.CadastralPlot;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    /// <summary>
    /// Fournisseur de données pour la liste de sélection des parcelles cadastrales
    /// </summary>
    public class LookupCadastralPlotDataProvider : QueryPVDataProviderBase<LookupCadastralPlotDataProvider, Guid, LookupCadastralPlot, LookupCadastralPlotFilter>
    {
        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public LookupCadastralPlotDataProvider()
        {
            // Abonnement à l'événement du notifier
            InstanceFor<UINotifier<CadastralPlotBusinessFilterNotifierEventArgs>>(ParcelsBusinessFilterNotifierDescriptions.CadastralPlotBusinessFilterNotifierDescription).Notified += LookupCadastralPlotDataProvider_Notified;
        }

        private void LookupCadastralPlotDataProvider_Notified(object sender, CadastralPlotBusinessFilterNotifierEventArgs e)
        {
            // A null argument or an action of None leaves the cache untouched.
            if (e != null && e.Action != StateContextInfoLevel.None)
            {
                // Invalidation targets the instance returned by InstanceFor, not necessarily this
                // object.
                InstanceFor<LookupCadastralPlotDataProvider>().InvalidateAllQueries();
            }
        }

        static LookupCadastralPlotDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupCadastralPlot, LookupCadastralPlotFilter>(ObjectScope.Session);

            // Two queries share a cache entry only if the base comparison, the farm group id lists
            // and the harvest year all match; for example, the same filter for another harvest
            // year triggers a fresh load.
            Description.QueryCacheDescription.AreEqualsEvent +=
                delegate (LookupCadastralPlotFilter publicQuery, LookupCadastralPlotFilter cachedQuery)
                {
                    return QueryPVDataProviderBase<LookupCadastralPlotDataProvider, Guid, LookupCadastralPlot, LookupCadastralPlotFilter>.AreEqualsEvent(publicQuery, cachedQuery) &&
                     EqualsHelper<Guid>.AreEquals(publicQuery.FarmGroupIds, cachedQuery.FarmGroupIds) &&
                    (publicQuery.HarvestYearId == cachedQuery.HarvestYearId);
                };
        }

        /// <summary>
        /// Chargement des parcelles cadastrales
        /// </summary>
        /// <param name="query">Filtre de chargement lié à la collection</param>
        /// <param name="businessResult">Résultat de la requête de chargement des données métier, en cas d'échec du chargement des données</param>
        /// <returns>Collection chargée</returns>
        protected override IEnumerable<LookupCadastralPlot> LoadData(LookupCadastralPlotFilter query, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Chargement des parcelles cadastrales
            BusinessResult<LookupCadastralPlotCollection> lookupCadastralPlotsResult = ServiceProviderHelper<ILoadParcelsService>.Instance.LoadCadastralPlots(query);
            // Merging copies the service outcome into the out result, which is how callers learn
            // of a failed load.
            businessResult.Merge(lookupCadastralPlotsResult);
            return lookupCadastralPlotsResult.Value;
        }

        protected override IEnumerable<LookupCadastralPlot> GetDisplayableEntities(IEnumerable<LookupCadastralPlot> values, LookupCadastralPlotFilter parameters)
        {
            IEnumerable<LookupCadastralPlot> result = null;
            // Null input yields null, not an empty sequence.
            if (values != null)
            {
                if (parameters.AffectedIds != null)
                {
                    // A plot is kept if it is in an allowed farm group and not yet affected, or if
                    // it is among the selected keys, so a current selection stays visible even
                    // when affected; a FarmGroupIds list with one null or empty entry allows every
                    // farm group.
                    result = values.Where(cadastralPlot =>
                        (((parameters.FarmGroupIds.Count == 1 && parameters.FarmGroupIds[0].IsNullOrEmpty()) || parameters.FarmGroupIds.Contains(cadastralPlot.FarmGroupId)) &&
                        !parameters.AffectedIds.Contains(cadastralPlot.Id))
                        || parameters.SelectedKeys.Contains(cadastralPlot.Id));
                }
                else
                {
                    // Without AffectedIds only the farm group rule applies, and SelectedKeys is
                    // not consulted.
                    result = values.Where(cadastralPlot => (parameters.FarmGroupIds.Count == 1 && parameters.FarmGroupIds[0].IsNullOrEmpty())
                        || parameters.FarmGroupIds.Contains(cadastralPlot.FarmGroupId));
                }
            }
            return result;
        }
    }
}
