using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported NitrogenFertilizerKind label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class NitrogenFertilizerKindRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        /// <summary>The nitrogen fertilizer kind recognised (PV_System.NitrogenFertilizerKind.Id; 0: none).</summary>
        public int Id { get; set; }
    }
}
