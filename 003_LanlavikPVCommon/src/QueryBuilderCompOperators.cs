namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Comparison operators of a WHERE condition written by the query builder.
    /// </summary>
    public enum QueryBuilderCompOperators
    {
        Equal,
        NotEqual,
        Less,
        LessOrEqual,
        Greater,
        GreaterOrEqual,
        LessThanOrEqual = LessOrEqual,
        GreaterThanOrEqual = GreaterOrEqual,
        GREATER_THAN = Greater,
        Superior = Greater
    }
}
