using System;

namespace Lanlavik.PV.APISoapAdapter
{
    /// <summary>A user linked to a partner, as the ACL API gives it, with the user's data consumption mode code.</summary>
    public class UserPartnerLinkDTO
    {
        public Guid PartnerId { get; set; }

        public Guid UserId { get; set; }

        public string DataConsumptionModeCode { get; set; }
    }
}
