namespace Lanlavik.PV.Common
{
    /// <summary>The keyword a query builder's inner join is written with (the supply entry query builder names it).</summary>
    public enum JoinType
    {
        Join
    }
}
