namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported destruction-mode label and the destruction mode it stands for (0: none chosen).</summary>
    public class DestructionModeRecognition : RecognitionBase
    {
        public int? BusinessId { get; set; }

        public string Name { get; set; }
    }
}
