using System.Collections.Generic;
using Lanlavik.PV.Engine.Diagnosis;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// The counts of one concept in an import or export run: the lines taken in full, in part, or not at all, and
    /// the diagnoses that kept its data out.
    /// </summary>
    public class IEData
    {
        /// <summary>The lines imported or exported in full.</summary>
        public int IECount { get; set; }

        /// <summary>The lines neither imported nor exported.</summary>
        public int NotIECount { get; set; }

        /// <summary>The numbers of the lines imported in part (null or empty: none).</summary>
        public List<int> PartialIECount { get; set; }

        /// <summary>The existing entities updated in part.</summary>
        public int PartialUpdatedCount { get; set; }

        /// <summary>The lines imported through the change tracking (those changed since the last run).</summary>
        public int IEChangeTrackingCount { get; set; }

        /// <summary>The diagnoses that found no data to export for the concept (null or empty: none).</summary>
        public List<DiagnosisKind> DiagnosisErrors { get; set; }
    }
}
