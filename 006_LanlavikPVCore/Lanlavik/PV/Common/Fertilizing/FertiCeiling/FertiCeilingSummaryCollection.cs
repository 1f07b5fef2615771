using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    public class FertiCeilingSummaryCollection : List<FertiCeilingSummary>
    {
    }
}
