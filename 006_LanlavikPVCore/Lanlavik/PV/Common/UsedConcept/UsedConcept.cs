using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Supply;

namespace Lanlavik.PV.Common.UsedConcept
{
    /// <summary>The concepts used on a device (operations, crops, harvests, supplies), sent and received as one container.</summary>
    public class UsedConcept
    {
        public OperationCollection Operations { get; set; }

        public CropCollection Crops { get; set; }

        public HarvestCollection Harvests { get; set; }

        public SupplyCollection Supplies { get; set; }
    }
}
