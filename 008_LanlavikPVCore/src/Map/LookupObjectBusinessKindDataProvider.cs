using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Dp liste des objets.
    /// </summary>
    public class LookupObjectBusinessKindDataProvider : QueryPVDataProviderBase<LookupObjectBusinessKindDataProvider, Guid, LookupObjectBusinessKind, LookupObjectBusinessKindFilter>
    {
        /// <summary>
        /// The cache matches queries with the custom comparison below, instead of only the default
        /// one.
        /// </summary>
        static LookupObjectBusinessKindDataProvider()
        {
            // voir la classe dataprovider
            Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupObjectBusinessKind, LookupObjectBusinessKindFilter>(ObjectScope.Isolate);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// When the base comparison matches, a query for one map object matches a cached query only
        /// on MapObjectId. A query without an id must also match on sheet kind, geometry type,
        /// AllType and OnlyAssociated to reuse the cached result.
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupObjectBusinessKindFilter publicQuery, LookupObjectBusinessKindFilter cachedQuery)
        {
            bool equals = AreEqualsEvent(publicQuery, cachedQuery);

            if (equals)
            {
                if (GuidHelper.IsNullOrEmpty(publicQuery.MapObjectId))
                {
                    equals = (publicQuery.SheetBusinessKindId == cachedQuery.SheetBusinessKindId &&
                              publicQuery.GeometryType == cachedQuery.GeometryType &&
                              publicQuery.AllType == cachedQuery.AllType &&
                              publicQuery.OnlyAssociated == cachedQuery.OnlyAssociated);
                }
                else
                {
                    equals = publicQuery.MapObjectId == cachedQuery.MapObjectId;
                }
            }

            return equals;
        }

        /// <summary>
        /// Méthode permettant d'obtenir les objets à afficher, avec filtre sur le type si nécessaire.
        /// </summary>
        protected override IEnumerable<LookupObjectBusinessKind> GetDisplayableEntities(IEnumerable<LookupObjectBusinessKind> values, LookupObjectBusinessKindFilter parameters)
        {
            // Si le chargement est un chargement total l'id de l'entité doit être vide pour 
            // indiquer le filtrage du sheet bk. 
            if (GuidHelper.IsNullOrEmpty(parameters.MapObjectId)
                && parameters.LoadingLevel != LoadingLevel.Minimum
                && !parameters.OnlyAssociated)
            {
                if (parameters.AllType)
                {
                    values = values.Where(obj => obj.SheetBusinessKindId == parameters.SheetBusinessKindId);
                }
                else
                {
                    values = values.Where(obj => obj.SheetBusinessKindId == parameters.SheetBusinessKindId && obj.GeometryType == parameters.GeometryType);
                }
            }

            // Permet d'optimiser le chargement des objet bks pour le LookupIndicator
            if (parameters.ObjectKinds != null && parameters.ObjectKinds.Count > 0)
            {
                values = values.Where(obj => obj.SheetBusinessKindId == parameters.SheetBusinessKindId && parameters.ObjectKinds.Contains(obj.GeometryType));
            }

            // Filtre sur le libelle
            if (!string.IsNullOrEmpty(parameters.FilterValue))
            {
                CommonRule commonRule = new CommonRule();
                // Accents are removed from both the search text and Name, so accented and
                // unaccented spellings match the same prefix.
                string filterValueWithoutAccent = commonRule.RemoveAccents(parameters.FilterValue);
                values = values.Where(item => commonRule.RemoveAccents(item.Name).StartsWith(filterValueWithoutAccent, StringComparison.CurrentCultureIgnoreCase));
            }

            return values;
        }

        /// <summary>
        /// Méthode permettant d'obtenir les objets à afficher.
        /// </summary>
        protected override IEnumerable<LookupObjectBusinessKind> LoadData(LookupObjectBusinessKindFilter query, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Violations are merged into businessResult for the caller to check. res.Value is
            // returned even when violations exist.
            BusinessResult<LookupObjectBusinessKindCollection> res = ServiceProviderHelper<ILoadMapService>.Instance.LoadObjectBusinessKinds(query);
            businessResult.Merge(res);
            return res.Value;
        }
    }
}
