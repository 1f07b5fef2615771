using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Laboratory label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class LaboratoryRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public Guid? FarmGroupId { get; set; }

        public string Name { get; set; }

        public string Siret { get; set; }
    }
}
