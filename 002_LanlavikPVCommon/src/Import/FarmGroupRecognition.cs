using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported FarmGroup label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class FarmGroupRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Code { get; set; }

        public Guid? CompanyId { get; set; }

        public string FarmName { get; set; }

        public string Name { get; set; }

        public string Siret { get; set; }
    }
}
