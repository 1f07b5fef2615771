namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Result of the MG element on a fertilizing plot.</summary>
    public class FertiPlotMGResult : FertiPlotResult
    {
    }
}
