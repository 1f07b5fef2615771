namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The printings of harvests the harvest print screens choose among, carried from the printer to the module by the
    /// harvest selection printing parameters. The first commit names none of them.
    /// </summary>
    public enum HarvestPrintings
    {
    }
}
