namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>Page breaks of the equipment report (its iteration parameters' PageBreak): a page per parent farm. Number chosen past no break (0).</summary>
    public enum EquipmentReportPageBreak
    {
        ParentFarms = 1
    }
}
