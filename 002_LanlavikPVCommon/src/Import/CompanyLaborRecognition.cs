using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported CompanyLabor label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class CompanyLaborRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public Guid? CompanyLaborId { get; set; }

        public string Login { get; set; }
    }
}
