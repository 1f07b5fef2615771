using System;
using Lanlavik.PV.Common.Economic;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the EquipmentMaintenance iteration, set by the reporting request before the print.
    /// </summary>
    public class EquipmentMaintenanceIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Prints the depreciation.
        /// </summary>
        public bool DisplayDepreciation { get; set; }

        /// <summary>
        /// End of the printed period.
        /// </summary>
        public DateTime? EndingDate { get; set; }

        /// <summary>
        /// Harvest year the iteration is printed for.
        /// </summary>
        public Guid HarvestYearId { get; set; }

        /// <summary>
        /// Kind of period chosen for the print (harvest year or dates).
        /// </summary>
        public int PeriodKindId { get; set; }

        /// <summary>
        /// Start of the printed period.
        /// </summary>
        public DateTime? StartingDate { get; set; }

        public SupplyCostKind SupplyCostKind { get; set; }
    }
}
