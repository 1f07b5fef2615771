/*
 * Numbers the checks that can stop a Prophyl export from 1 to 10. They are const ints, which
 * callers compile into their own code, so renumbering one means rebuilding those callers.
 */
namespace Lanlavik.PV.Common.Prophyl
{
    /// <summary>Errors of the checks made before a Prophyl export (ProphylHelper.BuildCheckMessage).</summary>
    public static class ProphylCheck
    {
        public const int SameFarmError = 1;
        public const int PlotCountError = 2;
        public const int HarvestYearError = 3;
        public const int SiretPacageError = 4;
        public const int CropError = 5;
        public const int PlotKindError = 6;
        public const int UnexistingPlotError = 7;
        public const int FeedCornError = 8;
        public const int GrainCornError = 9;
        public const int WheatEthanolError = 10;
    }
}
