using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the equipment maintenance document.
    /// </summary>
    public class EquipmentMaintenanceDocumentParameters : EquipmentSelectionDocumentParameters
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
        /// 1 when the costs are printed.
        /// </summary>
        public short DisplayCost { get; set; }

        /// <summary>
        /// 1 when the depreciation is printed.
        /// </summary>
        public short DisplayDepreciation { get; set; }
    }
}
