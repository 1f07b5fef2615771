using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>Share of a production factor (supply, third, equipment...) of an action on one of its plots (support).</summary>
    public class ActionSupportProdFact
    {
        /// <summary>Support (plot) the share applies to.</summary>
        public Guid SupportId { get; set; }

        /// <summary>Id of the production factor.</summary>
        public Guid ProdFactId { get; set; }

        /// <summary>Quantity on the support (for a third, its duration).</summary>
        public decimal Quantity { get; set; }

        /// <summary>Id of this share (of the production factor on the support), as the diagnoses name it.</summary>
        public Guid ActionSupportProdFactId { get; set; }
    }
}
