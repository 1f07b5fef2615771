using Lanlavik.PV.Common.Parcels;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported farming-kind label and the farming kind it stands for (Unspecified: none chosen).</summary>
    public class FarmingKindRecognition : RecognitionBase
    {
        public FarmingKind? BusinessId { get; set; }

        public int CodeSIEX { get; set; }

        public string Name { get; set; }
    }
}
