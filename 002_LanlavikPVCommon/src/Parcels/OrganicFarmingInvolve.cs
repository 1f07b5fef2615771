namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>
    /// Who is involved in the organic farming of a plot (PV.PlotPAC.OrganicFarmingInvolveId, null for None). A plot no
    /// longer farmed organically falls back to No, which the server's grouped plot update names Person.
    /// </summary>
    public enum OrganicFarmingInvolve
    {
        None = 0,
        MissingValue = None,
        No = 1,
        Person = No
    }
}
