using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Action label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class ActionRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }
    }
}
