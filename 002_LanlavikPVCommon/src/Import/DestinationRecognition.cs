using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Destination label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class DestinationRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Code { get; set; }

        public int DestinationId { get; set; }

        public string SIEXCode { get; set; }
    }
}
