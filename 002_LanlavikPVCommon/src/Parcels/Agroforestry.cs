namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>The agroforestry answer of a plot's PAC declaration (PV.PlotPAC.AgroforestryId, null for None).</summary>
    public enum Agroforestry
    {
        None = 0,
        MissingValue = None,
        No = 1
    }
}
