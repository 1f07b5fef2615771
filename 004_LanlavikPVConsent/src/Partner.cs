namespace Lanlavik.PV.Consent
{
    /// <summary>
    /// Partner as seen by the service layer: its short code, its extra e-mail addresses and the ids
    /// of the domains it owns.
    /// </summary>
    public class Partner
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Short code, the lowest free value given at creation.
        /// </summary>
        public short Code { get; set; }

        public string Name { get; set; }

        public List<string> EmailAddresses { get; set; }

        public List<int> DomainOwnerships { get; set; }
    }
}
