using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported crop label and the crop it stands for (Guid.Empty: none chosen).</summary>
    public class CropRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }
    }
}
