using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported AnimalCategory label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class AnimalCategoryRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string Name { get; set; }
    }
}
