namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>How the residues of a previous crop of a fertilizing plan are given (FertiPlotDescription's
    /// PreviousResiduesId and PenultimateResiduesId).</summary>
    public enum FertiPlotYieldResidueKind
    {
        /// <summary>The residues follow from the crop's yield: the crop's default residue yield (CropYieldResidues) is
        /// loaded; the number the fertilizing services compare the ids with.</summary>
        YieldBased = 3
    }
}
