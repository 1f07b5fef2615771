namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>Page breaks of the farm-labour chronological and monthly reports (their iteration parameters' PageBreak): a page per farm. Number chosen past no break (0).</summary>
    public enum LaborReportPageBreakKind
    {
        ByFarm = 1
    }
}
