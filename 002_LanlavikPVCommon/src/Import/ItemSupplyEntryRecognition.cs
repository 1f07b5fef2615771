using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported ItemSupplyEntry label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class ItemSupplyEntryRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public Guid? Id { get; set; }
    }
}
