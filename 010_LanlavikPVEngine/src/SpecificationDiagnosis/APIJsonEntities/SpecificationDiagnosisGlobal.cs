namespace Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities
{
    /// <summary>
    /// The part of a diagnosis request that all its plots share.
    /// </summary>
    public class SpecificationDiagnosisGlobal
    {
        /// <summary>Version of the application sending the request.</summary>
        public string AppVersion { get; set; }

        /// <summary>How the diagnosis was started (a SpecificationDiagnosisOriginKinds value).</summary>
        public int DiagOrigin { get; set; }
    }
}
