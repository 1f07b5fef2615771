using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Common.Threshold
{
    /// <summary>The view of a threshold (the input threshold a business filter loads with).</summary>
    public class ThresholdView : EntityViewBase<Threshold>
    {
    }
}
