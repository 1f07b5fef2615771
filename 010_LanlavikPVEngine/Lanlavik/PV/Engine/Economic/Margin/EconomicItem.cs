using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Margin
{
    /// <summary>
    /// An item of the economic margin hierarchy: its kind (a CalculatedEconomicKind or MainEconomicItemKind member), its
    /// id, its parent and children, and whether its value adds into its parent's.
    /// </summary>
    public class EconomicItem
    {
        public EconomicItem(Enum economicItemKind, EconomicItem parent, Guid id, bool addToParent)
        {
            EconomicItemKind = economicItemKind;
            Parent = parent;
            Id = id;
            AddToParent = addToParent;
            Children = new List<EconomicItem>();
        }

        public Enum EconomicItemKind { get; private set; }

        public EconomicItem Parent { get; private set; }

        public Guid Id { get; private set; }

        /// <summary>False for the items whose value is not summed into their parent's (machine and labour, total cost).</summary>
        public bool AddToParent { get; private set; }

        public List<EconomicItem> Children { get; private set; }
    }
}
