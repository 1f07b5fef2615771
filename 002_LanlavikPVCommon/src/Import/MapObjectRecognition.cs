using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported MapObject label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class MapObjectRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }
    }
}
