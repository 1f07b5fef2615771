/*
 * Adds to the leaf analysis description view a computed right that locks the laboratory override
 * once the description has a farm group.
 */
namespace Lanlavik.PV.Core.Analysis.Leaf.InputLeafAnalysis
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Analysis.Leaf;
    using Lanlavik.Windows.Data;

    public partial class LeafAnalysisView : EntityViewBase<LeafAnalysis>
    {
    }

    public partial class LeafAnalysisDescriptionView
    {
        [DependOn(nameof(FarmGroupId))]
        public Lanlavik.Rights.RightType LaboratoryOverrideRightType
        {
            get
            {
                // An empty FarmGroupId yields Write; any other Guid yields NoWrite.
                return this.FarmGroupId != System.Guid.Empty ? Lanlavik.Rights.RightType.NoWrite : Lanlavik.Rights.RightType.Write;
            }
        }
    }
}
