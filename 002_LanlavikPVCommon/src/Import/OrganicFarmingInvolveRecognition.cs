using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported OrganicFarmingInvolve label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class OrganicFarmingInvolveRecognition : RecognitionBase
    {
        public int BusinessId { get; set; }

        public string Name { get; set; }
    }
}
