namespace Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities
{
    /// <summary>
    /// The answer of the specification web service to a diagnosis.
    /// </summary>
    public class SpecificationDiagnosisResult
    {
    }
}
