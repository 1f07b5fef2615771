using Lanlavik.Data;

namespace Lanlavik.PV.Core.Supply.Phyto.InputPhyto
{
    /// <summary>
    /// The E-Phy consultation of the phyto product of the phyto input.
    /// </summary>
    public partial class PhytoView
    {
        /// <summary>
        /// The address of the E-Phy consultation of the product: the default address of its supply kind; null while the
        /// kind is unknown.
        /// </summary>
        [DependOn("SupplyDescription.SupplyKindId")]
        public string EPhyUrl
        {
            get
            {
                if (Module == null || SupplyDescription?.SupplyKindId == null)
                {
                    return null;
                }
                return Module.InstanceFor<LookupSupplyKindDataProvider>(LookupSupplyKindDataProvider.ContextDescription).GetEntity(SupplyDescription.SupplyKindId.Value)?.DefaultUrl;
            }
        }
    }
}
