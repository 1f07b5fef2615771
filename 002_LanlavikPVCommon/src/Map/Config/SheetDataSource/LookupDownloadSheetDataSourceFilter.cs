using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Map.Config.SheetDataSource
{
    /// <summary>Filter of the lookup of the layers a data source offers: the connection string of the source asked.</summary>
    public class LookupDownloadSheetDataSourceFilter : LookupFilterBase<string>
    {
        /// <summary>The connection string of the data source whose layers are listed (none listed while null).</summary>
        public string ConnectionString { get; set; }
    }
}
