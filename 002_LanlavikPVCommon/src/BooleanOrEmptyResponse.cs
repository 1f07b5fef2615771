namespace Lanlavik.PV.Common
{
    /// <summary>A yes/no criterion of a filter that may be left empty (no filtering on it).</summary>
    public enum BooleanOrEmptyResponse
    {
        Empty = 0,
        Yes = 1,
        No = 2
    }
}
