using System;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Common.Map.Config
{
    /// <summary>A sheet as placed in a category of a map (PV.MapCategorySheet): the sheet, its kind and data source, its scales, right level, order and the user's settings of it.</summary>
    public class MapCategorySheet
    {
        public Guid Id { get; set; }

        public Guid SheetId { get; set; }

        public string Name { get; set; }

        public Guid SheetBusinessKindId { get; set; }

        public SheetBusinessKindKind SheetBusinessKindKind { get; set; }

        public bool IsVirtualSheet { get; set; }

        public bool IsZoomable { get; set; }

        public bool IsMovable { get; set; }

        public int? MinScale { get; set; }

        public int? MaxScale { get; set; }

        public int Order { get; set; }

        public RightLinkLevel RightLinkLevel { get; set; }

        public Guid DataSourceId { get; set; }

        public DataSourceKind DataSourceKind { get; set; }

        /// <summary>Connection string of the data source (its password encrypted).</summary>
        public string ConnectionString { get; set; }

        public DataSourceFormat? UserDataSourceFormat { get; set; }

        public MapSheetSettings MapSheetSettings { get; set; }
    }
}
