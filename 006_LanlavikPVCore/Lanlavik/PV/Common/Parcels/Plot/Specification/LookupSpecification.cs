using System;

namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    /// <summary>A specification (cahier des charges) as lookup lists show it: its company, whether it is visible, holds a
    /// fertilisation ceiling, and the code of the subscription it comes with.</summary>
    public class LookupSpecification
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool IsVisible { get; set; }

        public Guid? CompanyId { get; set; }

        public bool HasFertiCeiling { get; set; }

        public string SubscriptionCode { get; set; }

        /// <summary>Key of the icon telling whether the subscribed specification is consented on the collaborative
        /// platform; null when not subscribed.</summary>
        public string Icon { get; set; }

        /// <summary>Text telling whether the subscribed specification is consented on the collaborative platform.</summary>
        public string ToolTip { get; set; }
    }
}
