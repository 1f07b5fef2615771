using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported CropPAC label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class CropPACRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string CodePAC { get; set; }

        public Guid? CropPACId { get; set; }

        public string Name { get; set; }
    }
}
