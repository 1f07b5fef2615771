/*
 * A List of AverageLivestock, created empty or filled from an existing sequence whose items are
 * shared, not cloned.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.AverageLivestock
{
    public class AverageLivestockCollection : List<AverageLivestock>
    {
        public AverageLivestockCollection()
        {
        }

        public AverageLivestockCollection(IEnumerable<AverageLivestock> averageLivestocks)
        : base(averageLivestocks)
        {
        }
    }
}
