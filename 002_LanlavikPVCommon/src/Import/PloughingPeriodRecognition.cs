using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported PloughingPeriod label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class PloughingPeriodRecognition : RecognitionBase
    {
        public short? BusinessId { get; set; }

        public string Code { get; set; }

        public int YearId { get; set; }
    }
}
