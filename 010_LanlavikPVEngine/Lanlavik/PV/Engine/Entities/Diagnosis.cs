using Lanlavik.PV.Engine.Diagnosis;

namespace Lanlavik.PV.Engine.Entities
{
    /// <summary>A diagnosis set up for the domain (PV.Diagnosis): its code, level and message, and the namespace
    /// of the stored procedure that runs it (named namespace_code).</summary>
    public class Diagnosis
    {
        public string Code { get; set; }

        public DiagnosisInfoLevel DiagnosisInfoLevel { get; set; }

        public DiagnosisKind DiagnosisKind { get; set; }

        public string Message { get; set; }

        public string SPNamespace { get; set; }

        /// <summary>The entity property the warning points at.</summary>
        public string WarningEntityProperty { get; set; }
    }
}
