using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported SpecificAreaKind label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class SpecificAreaKindRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Name { get; set; }

        public int SpecificAreaKindId { get; set; }
    }
}
