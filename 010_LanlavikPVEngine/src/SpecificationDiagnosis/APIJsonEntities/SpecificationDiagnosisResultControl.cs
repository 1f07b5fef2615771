namespace Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities
{
    /// <summary>
    /// A control made by the specification web service (SPECIFICATION_CODE_NOT_EXIST when it does not know the
    /// specification).
    /// </summary>
    public class SpecificationDiagnosisResultControl
    {
        public string Code { get; set; }
    }
}
