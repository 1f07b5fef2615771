using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported FarmstarCode label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class FarmstarCodeRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Code { get; set; }
    }
}
