using System;

namespace Lanlavik.PV.Common.Map.Config.SheetDataSource
{
    /// <summary>
    /// A user's map data source: a WMS, WMTS or WFS service, the layer or feature type taken from it, and the
    /// credentials it needs. Stored as a connection string (SheetDataSourceRule.GetConnectionString).
    /// </summary>
    public class SheetDataSource
    {
        public Guid Id { get; set; }

        public DataSourceFormat Format { get; set; }

        /// <summary>Base address of the service.</summary>
        public string Url { get; set; }

        /// <summary>The WMS layer names, the WMTS layer or the WFS feature type taken from the service.</summary>
        public string FeatureOrLayerName { get; set; }

        /// <summary>True when the service takes a login and password.</summary>
        public bool IsAuthenticated { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public string Name { get; set; }
    }
}
