namespace Lanlavik.PV.Common
{
    /// <summary>Kinds of third (tiers); 003 passes the company kind when it looks for the first admin of a retail domain.</summary>
    public enum TierKind
    {
        Company = 1
    }
}
