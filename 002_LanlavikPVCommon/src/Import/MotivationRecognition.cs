using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Motivation label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class MotivationRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Code { get; set; }

        public bool IsReferential { get; set; }

        public Guid? MotivationId { get; set; }

        public string Name { get; set; }
    }
}
