namespace Lanlavik.PV.Core.Analysis.Leaf.InputLeafAnalysis
{
    using Lanlavik.PV.Common.Analysis.Leaf;
    using Lanlavik.Windows.Data;

    /// <summary>Vue des données de <see cref="LeafAnalysisDescription"/>.</summary>
    public partial class LeafAnalysisDescriptionView : EntityViewBase<LeafAnalysisDescription>
    {
    }
}
