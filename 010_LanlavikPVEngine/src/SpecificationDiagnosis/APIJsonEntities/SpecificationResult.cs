namespace Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities
{
    /// <summary>
    /// A specification (cahier des charges) as the specification web service lists it.
    /// </summary>
    public class SpecificationResult
    {
        /// <summary>The code the plots name the specification by.</summary>
        public string SpecificationCode { get; set; }
    }
}
