namespace Lanlavik.PV.Common.SqlParsing
{
    // Direction of an ORDER BY column; Undefined when neither ASC nor DESC is written
    public enum OrderWay
    {
        Undefined,
        Ascending,
        Descending
    }
}
