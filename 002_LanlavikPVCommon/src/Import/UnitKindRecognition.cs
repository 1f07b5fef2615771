using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported UnitKind label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class UnitKindRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string UnitCode { get; set; }

        public int UnitKindId { get; set; }

        public string UnitName { get; set; }

        public string UnitSymbol { get; set; }
    }
}
