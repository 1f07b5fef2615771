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
    }
}
