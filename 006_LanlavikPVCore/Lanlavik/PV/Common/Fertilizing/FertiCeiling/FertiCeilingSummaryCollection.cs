using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    public class FertiCeilingSummaryCollection : List<FertiCeilingSummary>
    {
        public FertiCeilingSummaryCollection()
        {
        }

        /// <summary>A collection holding the given summaries, in their order.</summary>
        public FertiCeilingSummaryCollection(IEnumerable<FertiCeilingSummary> summaries)
            : base(summaries)
        {
        }
    }
}
