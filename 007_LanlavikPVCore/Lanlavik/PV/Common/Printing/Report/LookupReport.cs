/*
 * Report lookup entry holding a Guid id, a name, a version string, a printing data kind and an
 * optional computed right id.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Printing.Report
{
    public class LookupReport
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public PrintingDataKind PrintingDataKind { get; set; }

        public int? ComputedRightId { get; set; }
    }
}
