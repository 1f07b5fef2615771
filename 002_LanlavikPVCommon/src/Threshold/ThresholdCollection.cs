/*
 * A List of Threshold that starts empty, presized to a capacity, or copied from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Threshold
{
    public class ThresholdCollection : List<Threshold>
    {
        public ThresholdCollection() { }

        public ThresholdCollection(int capacity) : base(capacity) { }

        public ThresholdCollection(IEnumerable<Threshold> thresholds) : base(thresholds) { }
    }
}
