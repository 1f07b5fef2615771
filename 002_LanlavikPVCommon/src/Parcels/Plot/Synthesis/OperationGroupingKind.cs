namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>How the operations of the synthesis are grouped (column OperationGroupingKindId of PV.PlotSynthesisSettings).</summary>
    public enum OperationGroupingKind
    {
        OperationKind = 0,
        Crop = 1,
        Variety = 2,

        /// <summary>The synthesis module's name of <see cref="Crop"/> (its default grouping).</summary>
        ByCrop = Crop,

        /// <summary>The crop view's name of <see cref="Crop"/>: the operations shown by crop, each crop dividing its
        /// amounts by its own surface or quantity.</summary>
        ByOperation = Crop,

        /// <summary>The variety view's name of <see cref="Variety"/>: the operations shown by variety, each variety
        /// dividing its amounts by its own surface or quantity.</summary>
        Amount = Variety,
    }
}
