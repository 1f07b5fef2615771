using System;

namespace Lanlavik.PV.APISoapAdapter.Adapter.ACLAdapter.Entities
{
    /// <summary>A partner's API secret as the ACL API gives it (GET {Urls:ACL:Partners}/{partnerId}/client-settings).</summary>
    public class PartnerSecret
    {
        /// <summary>When the secret was last generated (UTC); null when none ever was.</summary>
        public DateTime? LastGenerationDate { get; set; }
    }
}
