namespace Lanlavik.PV.Common.Printing.Report
{
    /// <summary>Kind of data a report prints.</summary>
    public enum PrintingDataKind
    {
        None = 0
    }
}
