namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Where a list entry comes from, as its IsReferential flag stores it (a short): an entry of the user's own, or one of
    /// the referential (the lookup views show the latter in italics, PVLookupHelper reading any non-zero flag as
    /// referential; No and Yes are the same values under the supply screens' words).
    /// </summary>
    public enum IsReferential : short
    {
        UserData = 0,
        Referential = 1,
        No = UserData,
        Yes = Referential
    }
}
