using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported ProtectionKind label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class ProtectionKindRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Name { get; set; }

        public int ProtectionKindId { get; set; }
    }
}
