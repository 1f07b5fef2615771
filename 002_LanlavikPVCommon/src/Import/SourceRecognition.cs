using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Source label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class SourceRecognition : RecognitionBase
    {
        public short? BusinessId { get; set; }

        public string Code { get; set; }
    }
}
