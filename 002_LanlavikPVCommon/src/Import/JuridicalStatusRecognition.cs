namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported juridical-status label and the juridical status it stands for (0: none chosen).</summary>
    public class JuridicalStatusRecognition : RecognitionBase
    {
        public int BusinessId { get; set; }

        public string Code { get; set; }
    }
}
