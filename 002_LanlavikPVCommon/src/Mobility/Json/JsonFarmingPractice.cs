namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A farming practice as the mobile synchronisation JSON carries it.</summary>
    public class JsonFarmingPractice
    {
        public int Id { get; set; }
    }
}
