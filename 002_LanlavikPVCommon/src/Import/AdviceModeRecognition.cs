using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported AdviceMode label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class AdviceModeRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public int AdviceModeId { get; set; }

        public string Name { get; set; }
    }
}
