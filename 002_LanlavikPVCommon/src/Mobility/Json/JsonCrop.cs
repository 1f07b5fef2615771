namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A crop as the mobile synchronisation JSON carries it.</summary>
    public class JsonCrop
    {
        public string Id { get; set; }
    }
}
