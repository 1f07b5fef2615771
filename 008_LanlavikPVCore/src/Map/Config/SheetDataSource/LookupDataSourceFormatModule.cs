/*
 * Offers the data source formats allowed for the sheet kind taken from the lookup parameters.
 * Fields gets Shapefile, FileGeoDataBase and CSV, Buildings gets Shapefile and FileGeoDataBase,
 * and any other kind, Actions included, gets only CSV.
 */
using Lanlavik.PV.Common.Map;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Config.SheetDataSource
{
    /// <summary>
    /// Lookup pour le format de source de données
    /// </summary>
    public class LookupDataSourceFormatModule : Lanlavik.Windows.Lookups.EnumLookupModule<LookupDataSourceFormatModule, Lanlavik.PV.Common.Map.DataSourceFormat, LookupDataSourceFormatParams>
    {
        /// <inheritdoc/>
        protected override IEnumerable<DataSourceFormat> LoadValues()
        {
            // On affiche pas le format de fichier table distante
            switch (this.Params.Entity.OriginCall)
            {
                // A new list is built on every call, so a caller that changes the result does not
                // affect later loads.
                case SheetBusinessKindType.Fields:
                    return new List<DataSourceFormat>()
                        {
                            DataSourceFormat.Shapefile,
                            DataSourceFormat.FileGeoDataBase,
                            DataSourceFormat.CSV
                        };

                case SheetBusinessKindType.Buildings:
                    return new List<DataSourceFormat>()
                        {
                            DataSourceFormat.Shapefile,
                            DataSourceFormat.FileGeoDataBase,
                        };
                // Every kind without its own case lands here, so a kind that needs another format
                // needs its own case above.
                default:
                    return new List<DataSourceFormat>()
                    {
                        DataSourceFormat.CSV
                    };
            }
        }
    }
}
