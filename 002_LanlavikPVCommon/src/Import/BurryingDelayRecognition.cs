using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported BurryingDelay label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class BurryingDelayRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Name { get; set; }

        public Guid? NationalId { get; set; }
    }
}
