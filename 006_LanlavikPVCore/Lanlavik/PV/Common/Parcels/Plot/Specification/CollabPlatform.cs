using System;

namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    /// <summary>The collaboration platform settings of a specification.</summary>
    public class CollabPlatform
    {
        public Guid Id { get; set; }

        public Guid SpecificationId { get; set; }

        public Guid FarmGroupId { get; set; }

        public Guid SubscriptionId { get; set; }

        /// <summary>Code of the platform subscription the specification is linked to.</summary>
        public string SubscriptionCode { get; set; }

        /// <summary>Name of the platform subscription (given by the platform when the code is linked).</summary>
        public string SubscriptionName { get; set; }

        /// <summary>Name of the partner holding the subscription (given by the platform when the code is linked).</summary>
        public string PartnerName { get; set; }

        /// <summary>The farm group has consented to share its data with the platform.</summary>
        public bool Consent { get; set; }

        /// <summary>The AMP subscribers of the specification, as text.</summary>
        public string AMPSubscribed { get; set; }

        /// <summary>How many AMP subscribers have consented.</summary>
        public int? AMPConsentCount { get; set; }
    }
}
