namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Result of the K element on a fertilizing plot.</summary>
    public class FertiPlotKResult : FertiPlotResult
    {
    }
}
