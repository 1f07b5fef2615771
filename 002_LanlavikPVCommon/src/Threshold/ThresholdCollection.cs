using System.Collections.Generic;

namespace Lanlavik.PV.Common.Threshold
{
    public class ThresholdCollection : List<Threshold>
    {
    }
}
