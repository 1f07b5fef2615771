using System;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the equipment maintenance report: costs and depreciation shown, and the period.
    /// </summary>
    public class EquipmentMaintenancePrintingSettings : PrintingSettingsBase
    {
        public bool DisplayCost { get; set; }

        public bool DisplayDepreciation { get; set; }

        public DateTime? EndingDate { get; set; }

        public int PeriodKindId { get; set; }

        public DateTime? StartingDate { get; set; }
    }
}
