using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Company label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class CompanyRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string CompanyLaborLogin { get; set; }

        public string Name { get; set; }

        public string Siret { get; set; }
    }
}
