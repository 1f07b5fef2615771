using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the FarmGroupEquipment iteration, set by the reporting request before the print.
    /// </summary>
    public class FarmGroupEquipmentIterationParameters : IterationParametersBase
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
        /// Only equipment with maintenance is printed.
        /// </summary>
        public bool OnlyWithEquiMaint { get; set; }

        /// <summary>
        /// Kind of period chosen for the print (harvest year or dates).
        /// </summary>
        public int PeriodKindId { get; set; }

        /// <summary>
        /// Ids selected for the print.
        /// </summary>
        public List<Guid> SelectedEquipmentIds { get; set; }

        /// <summary>
        /// Start of the printed period.
        /// </summary>
        public DateTime? StartingDate { get; set; }

        /// <summary>
        /// 1 when the company equipment is printed too.
        /// </summary>
        public short WithCompanyEquipment { get; set; }
    }
}
