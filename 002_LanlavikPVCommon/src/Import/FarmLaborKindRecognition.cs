namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported farm-labor-kind label and the farm labor kind it stands for (0: none chosen).</summary>
    public class FarmLaborKindRecognition : RecognitionBase
    {
        public int BusinessId { get; set; }

        public string Code { get; set; }
    }
}
