using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>The residues a crop exports, one a crop residue.</summary>
    public class ResiduesCollection : List<Residues>
    {
        public ResiduesCollection()
        {
        }

        /// <summary>A collection holding the items given.</summary>
        public ResiduesCollection(IEnumerable<Residues> items) : base(items)
        {
        }
    }
}
