using Lanlavik.PV.Common.Threshold;

namespace Lanlavik.PV.Common.Assistance
{
    /// <summary>The threshold concepts an assistance action may change; each is the <see cref="ThresholdConcept"/> of the
    /// same name (the screen turns one into the other through its string value).</summary>
    public enum AssistanceThresholdConcept
    {
        /// <summary>The concept with no licence or domain value shown.</summary>
        SD = (int)ThresholdConcept.SD
    }
}
