namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Kinds of join written by the query builder.
    /// </summary>
    public enum QueryBuilderJoinTypes
    {
        Inner,
        LeftOuter
    }
}
