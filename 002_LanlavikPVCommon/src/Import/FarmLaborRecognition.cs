using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported FarmLabor label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class FarmLaborRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public Guid FarmGroupId { get; set; }

        public string FirstName { get; set; }

        public string Name { get; set; }
    }
}
