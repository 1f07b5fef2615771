using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported unit label and the unit it stands for (Guid.Empty: none chosen).</summary>
    public class UnitRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Symbol { get; set; }
    }
}
