using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported ActiveSubstance label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class ActiveSubstanceRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public Guid? ActiveSubstanceId { get; set; }

        public string Code { get; set; }
    }
}
