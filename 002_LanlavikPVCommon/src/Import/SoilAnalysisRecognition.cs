using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported SoilAnalysis label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class SoilAnalysisRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public Guid? FarmGroupId { get; set; }

        public Guid? Id { get; set; }

        public Guid? LaboratoryId { get; set; }

        public string Number { get; set; }
    }
}
