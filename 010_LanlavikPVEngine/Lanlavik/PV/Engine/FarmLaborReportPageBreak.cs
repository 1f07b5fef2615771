namespace Lanlavik.PV.Engine
{
    /// <summary>
    /// Page breaks of the farm-labour reports (their parameters' PageBreak): a page per farm or a page per farm labourer;
    /// 0 is no break. In the engine's root namespace, where both the printing requests and the farm-labour DAL see it.
    /// </summary>
    public enum FarmLaborReportPageBreak
    {
        ByFarm = 1,
        FarmLabor = 2
    }
}
