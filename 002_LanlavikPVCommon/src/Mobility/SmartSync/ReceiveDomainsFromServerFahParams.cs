namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>The domains of a client, or the one asked for (both DomainId and DataSetLabel set).</summary>
    public class ReceiveDomainsFromServerFahParams : ReceiveDomainsFromServerLocalParams
    {
        public string ClientId { get; set; }
    }
}
