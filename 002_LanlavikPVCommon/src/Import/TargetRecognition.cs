using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported target label and the target it stands for (Guid.Empty: none chosen).</summary>
    public class TargetRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Code { get; set; }

        public bool IsReferential { get; set; }

        public string Name { get; set; }
    }
}
