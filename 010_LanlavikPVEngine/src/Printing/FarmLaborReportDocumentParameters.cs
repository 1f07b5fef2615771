using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the farm labor report.
    /// </summary>
    public class FarmLaborReportDocumentParameters : FarmLaborSelectionDocumentParameters
    {
        /// <summary>
        /// Kind of period the document covers (the period kinds of the printing settings).
        /// </summary>
        public int PeriodKindId { get; set; }

        /// <summary>
        /// First day of the period; null when the period kind needs none.
        /// </summary>
        public DateTime? StartingDate { get; set; }

        /// <summary>
        /// Last day of the period; null when the period kind needs none.
        /// </summary>
        public DateTime? EndingDate { get; set; }

        /// <summary>
        /// 1 for a page break between farm labors.
        /// </summary>
        public short PageBreak { get; set; }

        /// <summary>
        /// Whether the plots worked are printed.
        /// </summary>
        public bool DisplayPlots { get; set; }
    }
}
