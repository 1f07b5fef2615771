namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>Page breaks of the farm-labour synthetic report (its iteration parameters' PageBreak): a page per farm labourer. Number chosen after no break (0) and a page per farm (1).</summary>
    public enum FarmLaborReportPageBreak
    {
        FarmLabor = 2
    }
}
