namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>Page breaks of the farm-labour chronological and monthly reports (their iteration parameters' PageBreak): a page per farm. Number chosen past no break (0).</summary>
    public enum LaborReportPageBreakKind
    {
        ByFarm = 1,
        /// <summary>The names the farm-labour report's print screen gives: no break, a page per farm.</summary>
        NoBreak = 0,
        BreakEachFarm = ByFarm
    }
}
