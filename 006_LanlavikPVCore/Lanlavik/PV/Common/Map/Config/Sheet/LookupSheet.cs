using System;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>A sheet as the lookups list it: its kind, data source, scales, right level and icon.</summary>
    public class LookupSheet
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public SheetBusinessKind SheetBusinessKind { get; set; }

        public Guid SheetDataSourceId { get; set; }

        public int MinScale { get; set; }

        public int MaxScale { get; set; }

        public RightLinkLevel RightLinkLevel { get; set; }

        /// <summary>Resource key of the sheet's icon.</summary>
        public string ImageResourceId { get; set; }
    }
}
