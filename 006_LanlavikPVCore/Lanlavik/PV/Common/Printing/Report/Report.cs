using System;

namespace Lanlavik.PV.Common.Printing.Report
{
    /// <summary>A report layout: its name, version, file and the kind of data it prints.</summary>
    public class Report
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public string FileName { get; set; }

        public PrintingDataKind PrintingDataKind { get; set; }
    }
}
