namespace Lanlavik.PV.Common.Printing.Report
{
    /// <summary>Kind of data a report prints.</summary>
    public enum PrintingDataKind
    {
        None = 0,
        STANDARD = 1,
        CUSTOMIZED = 2
    }
}
