using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Harvest label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class HarvestRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }
    }
}
