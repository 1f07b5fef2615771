using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported NitrogenFertilizerKind label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class NitrogenFertilizerKindRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }
    }
}
