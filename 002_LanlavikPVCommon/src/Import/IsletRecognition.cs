using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Islet label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class IsletRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public Guid? FarmId { get; set; }

        public Guid? HarvestYearId { get; set; }

        public string IsletCode { get; set; }

        public string IsletCodeAlpha { get; set; }

        public int PVIsletKind { get; set; }
    }
}
