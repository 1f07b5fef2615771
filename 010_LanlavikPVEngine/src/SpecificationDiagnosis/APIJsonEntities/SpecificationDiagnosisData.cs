namespace Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities
{
    /// <summary>
    /// The farms, plots and actions sent to the specification web service to be diagnosed.
    /// </summary>
    public class SpecificationDiagnosisData
    {
    }
}
