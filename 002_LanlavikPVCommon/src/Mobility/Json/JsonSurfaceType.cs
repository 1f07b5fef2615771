namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A surface type as the mobile synchronisation JSON carries it.</summary>
    public class JsonSurfaceType
    {
        public string Id { get; set; }
    }
}
