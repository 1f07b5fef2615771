using System;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>An active substance a phyto product holds.</summary>
    public class PhytoComposition
    {
        public Guid Id { get; set; }
    }
}
