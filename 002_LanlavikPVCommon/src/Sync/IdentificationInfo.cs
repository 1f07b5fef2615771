using System;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>Who a synchronisation or an upgrade runs for: the client, the user and the domain (and the data set the
    /// domain's data lives in, when the client names it).</summary>
    public class IdentificationInfo
    {
        public string ClientId { get; set; }

        public Guid UserId { get; set; }

        public int DomainId { get; set; }

        public string DatasetLabel { get; set; }
    }
}
