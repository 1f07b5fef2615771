namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Rights written in the Right nodes of the PC format (the Right attribute holds the member's name).</summary>
    public enum PCFormatMobilityRight
    {
        Activity,
        BonCommandFarm,
        BonCommandFarmEdit,
        EditActivity,
        EditPlot,
        EditSupply,
        ImplementationHarvests,
        ImplementationImprovements,
        ImplementationMarkers,
        Plot,
        Supply,
        SupplyOtherSutableEntries
    }
}
