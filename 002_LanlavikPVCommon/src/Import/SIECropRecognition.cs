using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported SIECrop label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class SIECropRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Name { get; set; }
    }
}
