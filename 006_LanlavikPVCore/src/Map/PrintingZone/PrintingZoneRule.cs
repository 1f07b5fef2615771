using System;

namespace Lanlavik.PV.Core.Map.PrintingZone
{
    /// <summary>
    /// Business rule for the printing zones.
    /// </summary>
    public static class PrintingZoneRule
    {
        /// <summary>
        /// Initializes a new printing zone: a new id, the farm of the default filter and the object business kind chosen for
        /// the addition.
        /// </summary>
        public static void InitializeDefaultValues(Common.Map.PrintingZone.PrintingZone printingZone, Guid farmId, Guid objectBusinessKindId)
        {
            printingZone.Id = Guid.NewGuid();
            printingZone.FarmId = farmId;
            printingZone.ObjectBusinessKindId = objectBusinessKindId;
            printingZone.Comment = string.Empty;
        }
    }
}
