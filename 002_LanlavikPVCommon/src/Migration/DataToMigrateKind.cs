namespace Lanlavik.PV.Common.Migration
{
    /// <summary>What a customer migration brings over: the plots alone, or the plots and their actions.</summary>
    public enum DataToMigrateKind
    {
        Plot = 0,
        PlotAndAction = 1
    }
}
