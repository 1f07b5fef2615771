/*
 * Supplies the fodder kind lookup list. Rows are loaded through the fertilizing load service and
 * kept in an application-scoped query cache. They are then filtered so that kinds already assigned
 * elsewhere are hidden, while the kind currently held stays visible. The static constructor sets
 * up the cache and its filter-equality handler, which decides when a cached result can answer a
 * later query.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Fertilizing.Fodder;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// DataProvider chargé du fonctionnement de la liste des types de fourrage.
    /// </summary>
    public class LookupFodderKindDataProvider : QueryPVDataProviderBase<LookupFodderKindDataProvider, Guid, LookupFodderKind, LookupFodderKindFilter>
    {
        static LookupFodderKindDataProvider()
        {
            // Registers the cache description at application scope, which must exist before the
            // equality handler is attached on the next line.
            Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupFodderKind, LookupFodderKindFilter>(ComponentModel.ObjectScope.Application);
            Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupFodderKindFilter>(QueryCacheDescription_AreEqualsEvent);
        }

        #region Private Methods

        /// <summary>
        /// Surcharge de la fonction AreEqualsEvent pour gérer les champs particuliers de la requête
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupFodderKindFilter publicQuery, LookupFodderKindFilter cachedQuery)
        {
            // Defers to the base AreEqualsEvent comparison for the two filters; its result decides
            // whether cached rows are reused for the new query.
            return AreEqualsEvent(publicQuery, cachedQuery);
        }

        #endregion

        #region Protected Methods

        protected override IEnumerable<LookupFodderKind> LoadData(LookupFodderKindFilter query, out BusinessResult businessResult)
        {
            // The service fills businessResult, which is passed back unchanged so callers can
            // check its violations.
            return ServiceProviderHelper<ILoadFertilizingService>.Instance.LoadFodderKinds(query, out businessResult);
        }

        /// <summary>
        /// Keeps the current kind even when it appears in AffectedFodderKindIds, and drops every
        /// other affected kind; a null list keeps every row. Example: values A, B, C with current A
        /// and affected {A, B} yield A and C.
        /// </summary>
        protected override IEnumerable<LookupFodderKind> GetDisplayableEntities(IEnumerable<LookupFodderKind> values, LookupFodderKindFilter parameters)
        {
            LookupFodderKindCollection displayableEntities = new LookupFodderKindCollection();

            foreach (LookupFodderKind col in values)
            {
                if (col.Id == parameters.CurrentFodderKindId)
                {
                    displayableEntities.Add(col);
                }
                else if (parameters.AffectedFodderKindIds == null || !parameters.AffectedFodderKindIds.Contains(col.Id))
                {
                    displayableEntities.Add(col);
                }
            }

            return displayableEntities;
        }

        #endregion
    }
}
