using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported ActionStatus label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class ActionStatusRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Code { get; set; }

        public int Id { get; set; }
    }
}
