namespace Lanlavik.PV.Common.Printing
{
    /// <summary>Concepts a report is printed for; those grouped printing may print carry IsGroupPrintable.</summary>
    public enum ReportConceptKinds
    {
        None = 0,
        [IsGroupPrintable]
        Plot = 1,
        [IsGroupPrintable]
        Farm = 2,
        Equipment = 3,
        Harvest = 4,
        Action = 5,
        Supply = 6,
        HarvestYear = 7
    }
}
