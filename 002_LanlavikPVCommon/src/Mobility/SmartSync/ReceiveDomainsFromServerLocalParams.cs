namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>The domain asked for (both set) or none (all domains of the server).</summary>
    public class ReceiveDomainsFromServerLocalParams
    {
        public string DomainId { get; set; }

        /// <summary>Data-set label of the domain; "null" for none.</summary>
        public string DataSetLabel { get; set; }
    }
}
