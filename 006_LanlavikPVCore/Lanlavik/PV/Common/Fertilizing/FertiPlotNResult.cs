namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Result of the N element on a fertilizing plot.</summary>
    public class FertiPlotNResult : FertiPlotResult
    {
        public bool IsInclusiveDoseModified { get; set; }
    }
}
