namespace Lanlavik.PV.Common
{
    /// <summary>
    /// How the query builder passes values: always as parameters, or as scalar literals where it can.
    /// </summary>
    public enum QueryBuilderParamsHandling
    {
        Default,
        ScalarIfPossible
    }
}
