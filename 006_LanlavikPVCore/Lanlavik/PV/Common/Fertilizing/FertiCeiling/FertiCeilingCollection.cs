/*
 * A List of FertiCeiling that can be built empty, with a starting capacity that avoids regrowth
 * when the size is known, or from a sequence.
 */
namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    public class FertiCeilingCollection : System.Collections.Generic.List<FertiCeiling>
    {
        public FertiCeilingCollection()
        {
        }

        public FertiCeilingCollection(int capacity)
            : base(capacity)
        {
        }

        public FertiCeilingCollection(System.Collections.Generic.IEnumerable<FertiCeiling> fertiCeilings)
            : base(fertiCeilings)
        {
        }
    }
}
