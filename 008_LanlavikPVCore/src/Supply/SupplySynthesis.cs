namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// Summary of a supply, shown in its synthesis tab and tooltip: the view of the supply it sums up, which the
    /// synthesis of each kind (seed, fertilizer, phyto, other supply) reads.
    /// </summary>
    /// <typeparam name="T">type of supply</typeparam>
    public class SupplySynthesis<T> where T : Common.Supply.Supply
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SupplySynthesis{T}"/> class.
        /// </summary>
        /// <param name="supplyView">The view of the supply summed up.</param>
        public SupplySynthesis(SupplyView<T> supplyView)
        {
            SupplyView = supplyView;
        }

        /// <summary>
        /// Gets the view of the supply summed up.
        /// </summary>
        public SupplyView<T> SupplyView { get; }
    }
}
