namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Result of the S element on a fertilizing plot.</summary>
    public class FertiPlotSResult : FertiPlotResult
    {
    }
}
