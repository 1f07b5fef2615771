using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>A support (crop) a phyto use names, as a lookup lists it: the user's crops and the referential's supports.</summary>
    public class LookupPhytoUseSupport
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public PhytoUseSupportKinds PhytoUseSupportKind { get; set; }

        public short IsVisible { get; set; }

        /// <summary>1 for a referential support shown to a user who manages the catalogue settings.</summary>
        public short IsReferential { get; set; }

        public Guid? AspectId { get; set; }
    }
}
