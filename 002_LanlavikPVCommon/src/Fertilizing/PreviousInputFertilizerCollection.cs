/*
 * A list of PreviousInputFertilizer items; the capacity constructor reserves room ahead when the
 * count is known.
 */
namespace Lanlavik.PV.Common.Fertilizing
{
    public class PreviousInputFertilizerCollection : System.Collections.Generic.List<PreviousInputFertilizer>
    {
        public PreviousInputFertilizerCollection()
        {
        }

        public PreviousInputFertilizerCollection(int capacity) : base(capacity)
        {
        }
    }
}
