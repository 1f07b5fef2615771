using System;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>Parameter of the smartphone calls that save or delete a device's Firebase id for a farm group.</summary>
    public class NotificationParams
    {
        public string FirebaseId { get; set; }

        /// <summary>Client id of the caller (set by the service from its context).</summary>
        public string ClientId { get; set; }

        public Guid FarmgroupId { get; set; }
    }
}
