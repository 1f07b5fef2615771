using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported OrganismClientKind label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class OrganismClientKindRecognition : RecognitionBase
    {
        public int? BusinessId { get; set; }

        public string Code { get; set; }
    }
}
