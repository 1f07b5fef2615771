using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// The intra-plot options an import's wizard shows: the kind of data the file brings, the fertilizer (its N, P and K
    /// contents and unit, as shown and as typed), the file's column holding the advised dose and the file's column of each
    /// element the kind reads.
    /// </summary>
    public class VisualImportOption
    {
        public IntraPlotDataKinds IntraPlotDataKind { get; set; }

        public Guid FertilizerId { get; set; }

        /// <summary>The N content typed (text in the current culture).</summary>
        public string NContent { get; set; }

        /// <summary>The P content typed (text in the current culture).</summary>
        public string PContent { get; set; }

        /// <summary>The K content typed (text in the current culture).</summary>
        public string KContent { get; set; }

        /// <summary>The N content of the chosen fertilizer, as shown.</summary>
        public string VisualNContent { get; set; }

        /// <summary>The P content of the chosen fertilizer, as shown.</summary>
        public string VisualPContent { get; set; }

        /// <summary>The K content of the chosen fertilizer, as shown.</summary>
        public string VisualKContent { get; set; }

        /// <summary>The unit symbol of the chosen fertilizer.</summary>
        public string FertiUnit { get; set; }

        /// <summary>The file's column holding the advised dose.</summary>
        public string DataFileColumnNameForPrecoContent { get; set; }

        /// <summary>The file's column of each element the data kind reads, in the kind's order.</summary>
        public List<ColumnHeaderFertiElement> ColumnHeaderFertiElement { get; set; }
    }
}
