using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported OADFertilizing label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class OADFertilizingRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Name { get; set; }
    }
}
