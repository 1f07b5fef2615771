using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported RegionalOfficeKind label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class RegionalOfficeKindRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Name { get; set; }

        public int RegionalOfficeKindId { get; set; }
    }
}
