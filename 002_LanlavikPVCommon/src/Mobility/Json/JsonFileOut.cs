namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A file out as the mobile synchronisation JSON carries it.</summary>
    public class JsonFileOut
    {
    }
}
