using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported HarvestYear label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class HarvestYearRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public Guid? HarvestYearId { get; set; }

        public int YearId { get; set; }
    }
}
