using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Phyto label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class PhytoRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string CodeAMM { get; set; }

        public string CodeII { get; set; }

        public bool IsReferential { get; set; }

        public string Name { get; set; }

        public Guid? PhytoId { get; set; }

        public Guid? UnitId { get; set; }
    }
}
