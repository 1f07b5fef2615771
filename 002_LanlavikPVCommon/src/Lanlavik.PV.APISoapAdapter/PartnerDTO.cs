using System.Collections.Generic;

namespace Lanlavik.PV.APISoapAdapter
{
    /// <summary>A partner as the consent API gives it (GET {Urls:Consent:PartnersV2}/{partnerId}).</summary>
    public class PartnerDTO
    {
        /// <summary>The addresses the partner's API secrets and technical information are sent to.</summary>
        public List<string> SecretEmailAddresses { get; set; }
    }
}
