using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported ZNT label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class ZNTRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Code { get; set; }

        public Guid? ZNTId { get; set; }
    }
}
