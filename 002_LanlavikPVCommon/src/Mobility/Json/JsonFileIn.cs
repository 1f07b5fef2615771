namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A file in as the mobile synchronisation JSON carries it.</summary>
    public class JsonFileIn
    {
    }
}
