using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported OtherSupply label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class OtherSupplyRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public Guid FarmGroupId { get; set; }

        public bool IsReferential { get; set; }

        public string Name { get; set; }

        public Guid? OtherSupplyId { get; set; }
    }
}
