using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Config.SheetDataSource;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Config.SheetDataSource
{
    /// <summary>
    /// Lookup des features disponibles pour une connexion
    /// </summary>
    public class LookupDownloadSheetDataSourceModule : UICustomLookupModule<LookupDownloadSheetDataSourceModule, LookupDownloadSheetDataSource, string, LookupDownloadSheetDataSourceFilter>
    {
        /// <summary>
        /// Gets the entity.
        /// </summary>
        /// <param name="key">The key.</param>
        protected override LookupDownloadSheetDataSource KeyToEntity(string key)
        {
            // An empty key or a missing connection string returns no entity, without asking the
            // provider.
            if (key.IsNullOrEmpty()) { return null; }
            if (Params.Entity.ConnectionString == null) return null;

            // The connection result is discarded here, so a failed connection also returns null.
            return InstanceFor<LookupDownloadSheetDataSourceDataProvider>(LookupDownloadSheetDataSourceDataProvider.Description).Get(key, new Lanlavik.IC.Common.ConnectionString(Params.Entity.ConnectionString), out bool _);

        }

        /// <summary>
        /// Charge les entitées correspondantes aux filtres saisie
        /// </summary>
        protected override IEnumerable<LookupDownloadSheetDataSource> LoadEntities()
        {
            // A failed connection gives an empty list, so the lookup cannot tell it apart from a
            // source that has no layers.
            return InstanceFor<LookupDownloadSheetDataSourceDataProvider>(LookupDownloadSheetDataSourceDataProvider.Description).Get(new Lanlavik.IC.Common.ConnectionString(Params.Entity.ConnectionString), out bool _);
        }

        /// <summary>
        /// Convertit une vue en texte
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        protected override string ViewToText(Windows.Data.EntityViewBase<LookupDownloadSheetDataSource> view)
        {
            // The layer is displayed by its name, which is also the key used to find it again.
            return view.Entity.Name;
        }

    }
}
