namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Kinds of join written by the query builder.
    /// </summary>
    public enum QueryBuilderJoinTypes
    {
        Inner,
        LeftOuter,
        InnerJoin = Inner,
        LeftOuterJoin = LeftOuter,
        INNER_JOIN = Inner,
        LEFT_OUTER_JOIN = LeftOuter,
        EquijoinInner = Inner,
        Left = LeftOuter
    }
}
