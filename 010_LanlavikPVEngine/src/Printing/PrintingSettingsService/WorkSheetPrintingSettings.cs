using System;
using Lanlavik.PV.Common.Printing;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the work sheet: the decision maker, the ETA, whether the annex is printed (0/1) and the sprayer work settings.
    /// </summary>
    public class WorkSheetPrintingSettings : PrintingSettingsBase
    {
        public Guid? DecisionMakerId { get; set; }

        public Guid? ETAId { get; set; }

        public EVPPDestination EVPPDestination { get; set; }

        public FillingPlace FillingPlace { get; set; }

        public GoodProgressWork GoodProgressWork { get; set; }

        public short IsAnnexPrinted { get; set; }

        public PulveRinsingPlace PulveRinsingPlace { get; set; }

        public SupplyProvider SupplyProvider { get; set; }

        public SupplyTakePlace SupplyTakePlace { get; set; }

        public UsingAntiDriftNozzles UsingAntiDriftNozzles { get; set; }
    }
}
