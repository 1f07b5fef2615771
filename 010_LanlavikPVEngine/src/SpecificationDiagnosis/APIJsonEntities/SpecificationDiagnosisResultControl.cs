namespace Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities
{
    /// <summary>
    /// A control made by the specification web service (SPECIFICATION_CODE_NOT_EXIST when it does not know the
    /// specification).
    /// </summary>
    public class SpecificationDiagnosisResultControl
    {
        public string Code { get; set; }

        /// <summary>The message of the control.</summary>
        public string Message { get; set; }

        /// <summary>The details the service gives with the message, as it sends them; null when it gives none.</summary>
        public object Details { get; set; }
    }
}
