namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A mileos technician as the mobile synchronisation JSON carries it.</summary>
    public class JsonMileosTechnician
    {
        public string Id { get; set; }
    }
}
