using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Variety label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class VarietyRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public int BotanicalSpeciesId { get; set; }

        public string Code { get; set; }

        public bool IsReferential { get; set; }

        public string Name { get; set; }

        public string SIEXCode { get; set; }

        public string SIEXCropCode { get; set; }

        public Guid? VarietyId { get; set; }
    }
}
