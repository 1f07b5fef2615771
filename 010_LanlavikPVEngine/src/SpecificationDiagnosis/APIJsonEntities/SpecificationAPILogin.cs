namespace Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities
{
    /// <summary>
    /// The body posted to the login of the specification web service.
    /// </summary>
    public class SpecificationAPILogin
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
