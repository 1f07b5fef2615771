using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported target label and the target it stands for (Guid.Empty: none chosen).</summary>
    public class TargetRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }
    }
}
