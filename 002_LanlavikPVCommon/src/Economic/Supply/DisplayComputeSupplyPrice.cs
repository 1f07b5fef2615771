namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>How the price of a supply is computed, to display: the outputs and the inputs they are taken from.</summary>
    public class DisplayComputeSupplyPrice
    {
        public ItemDisplayComputeSupplyPriceCollection Movements { get; set; }

        /// <summary>The supply has an entry (a purchase or an inventory).</summary>
        public bool HasEntry { get; set; }

        /// <summary>Every output is covered by the entries.</summary>
        public bool HasEnoughtEntriesToCompute { get; set; }

        /// <summary>One of the outputs is a return.</summary>
        public bool HasRecoveries { get; set; }
    }
}
