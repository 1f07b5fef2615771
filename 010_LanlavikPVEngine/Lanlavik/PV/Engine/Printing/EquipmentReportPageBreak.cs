namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>Page breaks of the equipment report (its iteration parameters' PageBreak): a page per parent farm. Number chosen past no break (0).</summary>
    public enum EquipmentReportPageBreak
    {
        ParentFarms = 1,
        /// <summary>The names the equipment report's print screen gives: no break, a page per site (parent farm).</summary>
        None = 0,
        EachSite = ParentFarms
    }
}
