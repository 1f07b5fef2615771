using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported SafetyPhrase label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class SafetyPhraseRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Code { get; set; }

        public int SafetyPhraseId { get; set; }
    }
}
