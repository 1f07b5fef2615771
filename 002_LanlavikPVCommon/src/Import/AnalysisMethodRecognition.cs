using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported AnalysisMethod label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class AnalysisMethodRecognition : RecognitionBase
    {
        public int? BusinessId { get; set; }

        public Guid? AnalysisDataId { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}
