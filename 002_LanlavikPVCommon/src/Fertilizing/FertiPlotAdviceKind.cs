namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Which advices the ferti plots are loaded with: none (no restriction), the closed or the open ones, the plots' last
    /// action, or the automatic advice. The first commit names the members and gives no numbers: they are chosen.
    /// </summary>
    public enum FertiPlotAdviceKind
    {
        None = 0,
        Closed = 1,
        Open = 2,
        LastAction = 3,
        Auto = 4
    }
}
