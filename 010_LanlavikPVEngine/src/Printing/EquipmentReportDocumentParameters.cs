using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the equipment report.
    /// </summary>
    public class EquipmentReportDocumentParameters : EquipmentSelectionDocumentParameters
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
        /// 1 for a page break between equipments.
        /// </summary>
        public short PageBreak { get; set; }
    }
}
