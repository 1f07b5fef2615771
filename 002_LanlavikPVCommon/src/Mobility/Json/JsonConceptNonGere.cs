namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A concept non gere as the mobile synchronisation JSON carries it.</summary>
    public class JsonConceptNonGere
    {
    }
}
