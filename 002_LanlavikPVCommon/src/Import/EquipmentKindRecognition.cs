using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported EquipmentKind label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class EquipmentKindRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public int EquipmentKindId { get; set; }
    }
}
