namespace Lanlavik.PV.Common.Map.Config.SheetDataSource
{
    /// <summary>A layer or feature type a map service offers, as listed from its capabilities.</summary>
    public class LookupDownloadSheetDataSource
    {
        /// <summary>The name (or WMTS identifier) to request it by.</summary>
        public string Name { get; set; }

        /// <summary>Its title; empty when the service gives none.</summary>
        public string Description { get; set; }

        /// <summary>Its abstract; empty when the service gives none.</summary>
        public string LongDescription { get; set; }
    }
}
