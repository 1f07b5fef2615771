namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A used concept as the mobile synchronisation JSON carries it.</summary>
    public class JsonUsedConcept
    {
        public string Id { get; set; }
    }
}
