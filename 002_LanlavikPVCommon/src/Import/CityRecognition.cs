using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported City label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class CityRecognition : RecognitionBase
    {
        public string BusinessId { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}
