using System;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the work plan: the ETA and the protective equipment printed.
    /// </summary>
    public class WorkPlanPrintingSettings : PrintingSettingsBase
    {
        public bool Apron { get; set; }

        public bool Boots { get; set; }

        public bool Coverall { get; set; }

        public Guid? ETAId { get; set; }

        public bool Gloves { get; set; }

        public bool Goggles { get; set; }

        public bool Hood { get; set; }

        public bool RespiratorMask { get; set; }
    }
}
