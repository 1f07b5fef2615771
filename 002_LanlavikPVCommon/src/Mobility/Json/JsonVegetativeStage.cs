namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A vegetative stage as the mobile synchronisation JSON carries it.</summary>
    public class JsonVegetativeStage
    {
        public string Id { get; set; }
    }
}
