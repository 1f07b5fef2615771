namespace Lanlavik.PV.Common
{
    /// <summary>The values of an IsReferential flag stored as a short: an item of the referential, or one the user made.</summary>
    public enum LookupReferentialKind : short
    {
        User = 0,
        Referential = 1
    }
}
