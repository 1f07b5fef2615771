using System;
using Lanlavik.Data;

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

        /// <summary>
        /// Checks a printing zone before it is kept: it needs a name, and its scale and page number, when given, must be
        /// above zero.
        /// </summary>
        public static void CheckPrintingZone(Common.Map.PrintingZone.PrintingZone printingZone, BusinessResult businessResult)
        {
            if (string.IsNullOrWhiteSpace(printingZone.Name))
            {
                businessResult.AddError(() => printingZone.Name, BusinessErrorKinds.FieldRef.Required, "Core.Map.PrintingZone.Message.NameRequired");
            }
            if (printingZone.Scale.HasValue && printingZone.Scale.Value <= 0)
            {
                businessResult.AddError(() => printingZone.Scale, BusinessErrorKinds.FieldRef.InputFormat, "Core.Map.PrintingZone.Message.ScaleNotPositive");
            }
            if (printingZone.PageNumber.HasValue && printingZone.PageNumber.Value <= 0)
            {
                businessResult.AddError(() => printingZone.PageNumber, BusinessErrorKinds.FieldRef.InputFormat, "Core.Map.PrintingZone.Message.PageNumberNotPositive");
            }
        }
    }
}
