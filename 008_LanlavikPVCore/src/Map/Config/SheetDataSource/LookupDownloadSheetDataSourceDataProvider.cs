using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.Map.Config.SheetDataSource;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Config.SheetDataSource
{
    /// <summary>
    /// Provider pour charger les features disponibles en fonction d'une connection
    /// </summary>
    public class LookupDownloadSheetDataSourceDataProvider : BusinessDataProviderBase
    {
        /// <summary>
        /// Description du provider
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupDownloadSheetDataSourceDataProvider> Description = new BusinessDataProviderDescription<LookupDownloadSheetDataSourceDataProvider>(Lanlavik.ComponentModel.ObjectScope.Global);

        /// <summary>
        /// Results are cached per connection string for the lifetime of the provider, which has
        /// global scope. Failed lookups are cached as null, so a failed connection is not tried
        /// again.
        /// </summary>
        private readonly Dictionary<ConnectionString, List<LookupDownloadSheetDataSource>> _cache;

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupDownloadSheetDataSourceDataProvider"/> class.
        /// </summary>
        public LookupDownloadSheetDataSourceDataProvider()
        {
            _cache = new Dictionary<ConnectionString, List<LookupDownloadSheetDataSource>>();
        }

        /// <summary>
        /// Get All Available Features or LayerNames WMS,WFS
        /// </summary>
        /// <param name="cs">KeyVal pairs</param>
        /// <param name="isConnectionSuccessfull">Is connectionSuccessfull</param>
        /// <returns>Liste of available features and layerNames</returns>
        public List<LookupDownloadSheetDataSource> Get(ConnectionString cs, out bool isConnectionSuccessfull)
        {
            //On conserve uniquement les clefs utiles au GetCapabilities du DataSource 
            cs = SheetDataSourceRule.KeepOnlyGetCapabilitiesNeededKeys(cs);


            // Without a BaseUrl no remote call is made, and the connection counts as failed.
            if (cs.TryGetValue("BaseUrl") == null)
            {
                isConnectionSuccessfull = false;
                return new List<LookupDownloadSheetDataSource>();
            }
            else
            {
                // The key is the reduced connection string, so settings that differ only in keys
                // not needed for GetCapabilities share one cache entry.
                if (!_cache.TryGetValue(cs, out List<LookupDownloadSheetDataSource> liste))
                {
                    liste = SheetDataSourceRule.GetAvailableFeaturesOrLayerNames(cs);
                    _cache.Add(cs, liste);
                }
                // A null list means the connection failed, and callers receive an empty list
                // instead of null.
                isConnectionSuccessfull = liste != null;
                if (!isConnectionSuccessfull)
                    return new List<LookupDownloadSheetDataSource>();
                return liste;
            }
        }

        /// <summary>
        /// Get Feature depending ConnectionString
        /// </summary>
        /// <param name="key">Name of Feature or Layer</param>
        /// <param name="cs">KeyVal pairs</param>
        /// <param name="isConnectionSuccessfull">Is connectionSuccessfullflag</param>
        /// <returns>One item or Null</returns>
        public LookupDownloadSheetDataSource Get(string key, ConnectionString cs, out bool isConnectionSuccessfull)
        {
            List<LookupDownloadSheetDataSource> listeFeatures = Get(cs, out isConnectionSuccessfull);
            if (!isConnectionSuccessfull)
            {
                return null;
            }
            // A name that is not found returns null even when the connection succeeded.
            return listeFeatures.FirstOrDefault(item => item.Name == key);
        }
    }
}
