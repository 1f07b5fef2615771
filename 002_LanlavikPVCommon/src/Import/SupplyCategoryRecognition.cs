using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported SupplyCategory label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class SupplyCategoryRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public int Id { get; set; }

        public int SupplyKindId { get; set; }
    }
}
