namespace Lanlavik.PV.Common
{
    /// <summary>The values of the smallint flags that tell a referential (publisher's) row from a user's one
    /// (IsReferential).</summary>
    public enum BooleanReferential : short
    {
        False = 0,
        True = 1
    }
}
