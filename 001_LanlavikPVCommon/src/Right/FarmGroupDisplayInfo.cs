using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// How the farm group is shown for a concept: the label of its header, what it stands for and the right held on it.
    /// </summary>
    public class FarmGroupDisplayInfo
    {
        public string FarmGroupHeaderLabel { get; set; }

        public FarmGroupResourceKind FarmGroupResourceKind { get; set; }

        public RightType FarmGroupRightType { get; set; }
    }
}
