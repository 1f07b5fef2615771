using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported AverageLivestock label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class AverageLivestockRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public Guid? AnimalCategoryId { get; set; }

        public Guid? FarmId { get; set; }

        public Guid? HarvestYearId { get; set; }
    }
}
