using System;
using Lanlavik.PV.Common.Supply.Phyto;

namespace Lanlavik.PV.Common.List.Target
{
    /// <summary>What a target query of a supply is made for: the crop and phyto, and how the phyto use names its crops and
    /// targets (any crop, all targets...).</summary>
    public class LookupActionSupplyTargetQueryKey
    {
        public Guid CropId { get; set; }

        public Guid PhytoId { get; set; }

        public PhytoUseSupportKinds PhytoUseSupportKind { get; set; }

        public PhytoUseTargetKinds PhytoUseTargetKind { get; set; }
    }
}
