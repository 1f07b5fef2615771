using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.ServiceModel;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;


namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Fournisseur de données Format d'échange.
    /// </summary>
    public class LookupIEFormatDataProvider : DataProviderBase<int, LookupIEFormat, LookupIEFormatFilter>
    {
        #region Private Fields

        /// <summary> Descriptif du cache des formats d'échange. </summary>
        private static CacheDescription<int, LookupIEFormat> _lookupIEFormatCacheDescription = new CacheDescription<int, LookupIEFormat>(ObjectScope.Client);

        #endregion // Private Fields

        #region Properties

        /// <summary> Formats d'échange en cache. </summary>
        private Cache<int, LookupIEFormat> CacheLookupIEFormat
        {
            get
            {
                // Client-scoped cache, shared by every instance of this provider in the client.
                return InstanceFor(_lookupIEFormatCacheDescription);
            }
        }

        #endregion // Properties

        #region Constructor

        /// <summary> Descriptif du fournisseur de données. </summary>
        public static readonly BusinessDataProviderDescription<LookupIEFormatDataProvider> ContextDescription =
            new BusinessDataProviderDescription<LookupIEFormatDataProvider>(ObjectScope.Client);

        #endregion // Constructor

        #region Protected Methods

        /// <inheritdoc/>
        protected override BusinessResult<IEnumerable<LookupIEFormat>> LoadEntities(LookupIEFormatFilter parameters, LoadingKind loadingKind)
        {
            // The returned result never carries the service's success or errors, only the values.
            BusinessResult<IEnumerable<LookupIEFormat>> businessResult = new BusinessResult<IEnumerable<LookupIEFormat>>();

            BusinessResult<LookupIEFormatCollection> load = new BusinessResult<LookupIEFormatCollection>();
            // Starts empty, so with a partial cache and no ids requested, an empty list is
            // returned.
            load.Value = new LookupIEFormatCollection();

            // Si pas de tous en cache ou si faut charger que des ids spécifiques, on complète en base.
            if ((parameters.IdsToLoad != null && parameters.IdsToLoad.Any()) || CacheLookupIEFormat.State == CacheState.Default)
            {
                // Runs when specific ids are asked for or the cache is still in its default state.
                load = ServiceProviderHelper<ILoadIEService>.Instance.LoadIEFormat(parameters);
                // Maj du cache
                if (load.IsSuccess)
                {
                    // Only successful loads are cached.
                    CacheLookupIEFormat.Add(load.Value);

                    // Si pas de demande de chargement de valeurs spécifiques, c'est à dire charge tout.
                    if (parameters.IdsToLoad == null && CacheLookupIEFormat.State == CacheState.Default)
                    {
                        CacheLookupIEFormat.State = CacheState.All;
                    }
                }
            }
            // Si tous en cache.
            else if (CacheLookupIEFormat.State == CacheState.All)
            {
                // Ajout des valeurs du cache
                load.Value.AddRange(CacheLookupIEFormat.Values);
            }

            // After a failed service call this value is whatever the service returned.
            businessResult.Value = load.Value;
            return businessResult;
        }

        /// <inheritdoc/>
        protected override IEnumerable<LookupIEFormat> GetDisplayableEntities(IEnumerable<LookupIEFormat> values, LookupIEFormatFilter parameters)
        {
            List<LookupIEFormat> result = new List<LookupIEFormat>();
            foreach (LookupIEFormat lookupIEFormat in values)
            {
                // Specific formats are loaded and cached but never offered in the list.
                if (!lookupIEFormat.IsSpecific)
                {
                    result.Add(lookupIEFormat);
                }
            }
            return result;
        }

        #endregion // Protected Methods
    }
}
