using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported SupplyBatchNumber label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class SupplyBatchNumberRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Code { get; set; }

        public Guid? FarmGroupId { get; set; }

        public Guid? SupplyId { get; set; }
    }
}
