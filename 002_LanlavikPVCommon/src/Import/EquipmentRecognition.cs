using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Equipment label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class EquipmentRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public Guid FarmGroupId { get; set; }

        public string Name { get; set; }
    }
}
