using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported IrrigationKind label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class IrrigationKindRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public int IrrigationKindId { get; set; }

        public string Name { get; set; }
    }
}
