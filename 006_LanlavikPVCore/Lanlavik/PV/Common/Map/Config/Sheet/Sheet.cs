using System;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>A sheet of the map (PV.Sheet): its name, business kind, data source, scales, right level, whether it belongs to the publisher (system) and holds geometries.</summary>
    public class Sheet
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public SheetBusinessKind SheetBusinessKind { get; set; }

        /// <summary>Id of the data source of the sheet (the user's one when the sheet has none of its own).</summary>
        public Guid SheetDataSource { get; set; }

        public int? MinScale { get; set; }

        public int? MaxScale { get; set; }

        public short IsSystem { get; set; }

        public int RightLinkLevel { get; set; }

        public int? RightId { get; set; }

        public short HasGeometry { get; set; }
    }
}
