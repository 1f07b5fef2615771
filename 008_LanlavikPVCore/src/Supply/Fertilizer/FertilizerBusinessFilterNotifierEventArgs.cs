using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// Filter notification of the fertilizers that also reports whether the supply kind list was changed.
    /// </summary>
    public class FertilizerBusinessFilterNotifierEventArgs : BusinessFilterNotifierEventArgs
    {
        /// <summary>
        /// Whether the supply kinds were changed (the list was modified).
        /// </summary>
        public bool IsSupplyKindChanged { get; set; }
    }
}
