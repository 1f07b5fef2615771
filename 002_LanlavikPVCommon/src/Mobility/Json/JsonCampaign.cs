namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A campaign as the mobile synchronisation JSON carries it.</summary>
    public class JsonCampaign
    {
        public string Id { get; set; }
    }
}
