using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported CuadernoCropKind label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class CuadernoCropKindRecognition : RecognitionBase
    {
        public short? BusinessId { get; set; }

        public string Code { get; set; }

        public Guid? LocalId { get; set; }
    }
}
