using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported DVP label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class DVPRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Code { get; set; }

        public int DVPId { get; set; }
    }
}
