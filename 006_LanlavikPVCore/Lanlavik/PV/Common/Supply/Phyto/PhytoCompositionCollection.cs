using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>The composition of a phyto product.</summary>
    public class PhytoCompositionCollection : List<PhytoComposition>
    {
    }
}
