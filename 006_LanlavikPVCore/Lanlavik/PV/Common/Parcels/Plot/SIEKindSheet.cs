namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The sheet an SIE kind is drawn on (PV_System.SIEKind.SIEKindSheetId; the ids are chosen).</summary>
    public enum SIEKindSheet
    {
        Undefined = 0,
        SIE = 1,
        Plot = 2,
        SieToPlot = 3,
        SIEKind = 4,
        // The grouped plot input's names (008 src/Parcels): numbers past the last.
        GroupeParcelle = 5,
        /// <summary>The crop sheet (the plot screen's SIE kind lookup).</summary>
        Crop = 6
    }
}
