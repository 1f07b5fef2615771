using System.Collections.Generic;

namespace Lanlavik.PV.Common.Assistance
{
    /// <summary>The assistance action moving the domain's products from replaced publisher's phyto products to the new ones.</summary>
    public class UpdateOldRefPhyto
    {
        public List<LanlavikPhytoToUpdate> LanlavikPhytoToUpdate { get; set; } = new List<LanlavikPhytoToUpdate>();
    }
}
