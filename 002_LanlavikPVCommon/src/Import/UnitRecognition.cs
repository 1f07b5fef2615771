using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported unit label and the unit it stands for (Guid.Empty: none chosen).</summary>
    public class UnitRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }
    }
}
