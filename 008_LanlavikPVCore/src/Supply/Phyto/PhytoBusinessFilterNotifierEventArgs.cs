using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.BusinessFilter;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>
    /// Filter notification that also reports whether the supply kind list was changed.
    /// </summary>
    public class PhytoBusinessFilterNotifierEventArgs : BusinessFilterNotifierEventArgs
    {
        /// <summary>
        /// Si les kinds sont changée (modification de la liste).
        /// </summary>
        public bool IsSupplyKindChanged { get; set; }

    }
}
