using System;
using System.IO;

namespace Lanlavik.PV.Common.Printing.Report
{
    /// <summary>A report layout: its name, version, file and the kind of data it prints.</summary>
    public class Report
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>Resource key of the name, for the layouts the product ships.</summary>
        public string NameResourceId { get; set; }

        /// <summary>Position of the layout in the lists.</summary>
        public int Order { get; set; }

        /// <summary>The layout file's content.</summary>
        public MemoryStream IfmBinary { get; set; }

        public string Version { get; set; }

        public string FileName { get; set; }

        public PrintingDataKind PrintingDataKind { get; set; }

        /// <summary>Id of the computed right a user needs to print the report; null when it needs none.</summary>
        public int? ComputedRightId { get; set; }
    }
}
