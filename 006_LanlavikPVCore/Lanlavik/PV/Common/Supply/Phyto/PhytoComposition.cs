using System;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>One active substance in the composition of a phytosanitary product.</summary>
    public class PhytoComposition
    {
        public Guid Id { get; set; }
    }
}
