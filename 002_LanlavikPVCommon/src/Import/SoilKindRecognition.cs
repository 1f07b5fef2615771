using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported SoilKind label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class SoilKindRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Code { get; set; }

        public bool IsReferential { get; set; }
    }
}
