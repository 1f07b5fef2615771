namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// The sources of data (PV_System.Source ids, as PV.Action.SourceId holds them) the import names: PlotView, the
    /// software itself, whose actions the import's follow-up (tracker notifications) loads. The code gives no number:
    /// 1 is chosen.
    /// </summary>
    public enum Source : short
    {
        PlotView = 1
    }
}
