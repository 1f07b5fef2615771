using System;
using Lanlavik.PV.Common.Third;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported ExternalThird label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class ExternalThirdRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public Guid FarmGroupId { get; set; }

        public string FirstName { get; set; }

        public ThirdKinds Kinds { get; set; }

        public string Name { get; set; }
    }
}
