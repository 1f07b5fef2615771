using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported SupplyKind label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class SupplyKindRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public int CategoryId { get; set; }

        public int Id { get; set; }

        public string Name { get; set; }
    }
}
