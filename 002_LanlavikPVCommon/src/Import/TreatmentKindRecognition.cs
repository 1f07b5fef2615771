using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported TreatmentKind label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class TreatmentKindRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Code { get; set; }

        public Guid? TreatmentKindId { get; set; }
    }
}
