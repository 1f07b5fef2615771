using System.Collections.Generic;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Compares fertilizing plans by their identifier: two loads of the same plan are one plan.
    /// </summary>
    public class FertiPlotComparer : IEqualityComparer<FertiPlot>
    {
        public bool Equals(FertiPlot x, FertiPlot y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return x.Id == y.Id;
        }

        public int GetHashCode(FertiPlot obj)
        {
            return obj == null ? 0 : obj.Id.GetHashCode();
        }
    }
}
