namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A target family as the mobile synchronisation JSON carries it.</summary>
    public class JsonTargetFamily
    {
        public string Id { get; set; }
    }
}
