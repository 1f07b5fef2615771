using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>A target a phyto use names, as a lookup lists it: the user's targets and the referential's ones.</summary>
    public class LookupPhytoUseTarget
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public PhytoUseTargetKinds PhytoUseTargetKind { get; set; }

        public string PhytoUseTargetKindLabel { get; set; }

        public short IsVisible { get; set; }

        /// <summary>1 for a referential target shown to a user who manages the catalogue settings.</summary>
        public short IsReferential { get; set; }
    }
}
