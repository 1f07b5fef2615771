using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Farm label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class FarmRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Code { get; set; }

        public Guid? CompanyId { get; set; }

        public int DomainId { get; set; }

        public Guid? FarmGroupId { get; set; }

        public string Name { get; set; }

        public string NationalIdentification { get; set; }

        public string PacIdentification { get; set; }

        public string ProvincialRegisterNumber { get; set; }
    }
}
