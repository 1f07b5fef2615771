namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Where a fertilizing datum comes from.</summary>
    public enum FertiDataSourceKind
    {
        None,
        Unknown,
        Entered,
        Tool,
        Analysis,
        Calculation,
        Estimation
    }
}
