using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Country label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class CountryRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Code { get; set; }

        public Guid? LocationId { get; set; }
    }
}
