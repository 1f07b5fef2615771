using System;

namespace Lanlavik.PV.Common.Tfi
{
    /// <summary>The key of a treatment frequency index row (PV.ActionSupportSupplyTfi): its action, support and supply.</summary>
    public class TfiKey
    {
        public Guid ActionId { get; set; }

        public Guid SupportId { get; set; }

        public Guid SupplyId { get; set; }
    }
}
