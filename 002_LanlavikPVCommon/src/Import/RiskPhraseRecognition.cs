using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported RiskPhrase label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class RiskPhraseRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Code { get; set; }

        public int RiskPhraseId { get; set; }
    }
}
