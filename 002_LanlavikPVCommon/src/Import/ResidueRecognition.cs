namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported residue label and the crop residue it stands for (0: none chosen).</summary>
    public class ResidueRecognition : RecognitionBase
    {
        public int? BusinessId { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}
