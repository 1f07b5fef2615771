namespace Lanlavik.PV.Common.Printing
{
    /// <summary>Kinds of printed document; those grouped printing may print carry IsGroupPrintable.</summary>
    public enum DocumentKinds
    {
        Unknown = 0,
        [IsGroupPrintable]
        FieldSelection = 1,
        [IsGroupPrintable]
        FarmSelection = 2,
        ExportMapA = 3,
        Report = 4
    }
}
