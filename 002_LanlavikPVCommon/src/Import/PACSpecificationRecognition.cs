using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported PACSpecification label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class PACSpecificationRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string CodePAC { get; set; }

        public Guid? CropPACId { get; set; }

        public Guid? PACSpecificationId { get; set; }
    }
}
