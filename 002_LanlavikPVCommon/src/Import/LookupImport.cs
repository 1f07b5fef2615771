using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An import as a lookup list shows it (PV.IE of kind 1), with its format and the file path its settings give.</summary>
    public class LookupImport
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int FormatId { get; set; }

        public string FormatName { get; set; }

        public string Extension { get; set; }

        public int? ComputedRightId { get; set; }

        /// <summary>Path of the file the import's settings read from; null when they name none.</summary>
        public string PathFile { get; set; }
    }
}
