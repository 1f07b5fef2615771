using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported AgriculturalActivityDetail label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class AgriculturalActivityDetailRecognition : RecognitionBase
    {
        public short? BusinessId { get; set; }

        public string SiexCode { get; set; }
    }
}
